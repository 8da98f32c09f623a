using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// String states with allowed transitions. Entering a state calls the subclass's
/// Enter&lt;State&gt;(string oldState), and StateUpdate calls Update&lt;State&gt;(), where they exist.
/// </summary>
public class StateMachine : MonoBehaviour
{
	private Dictionary<string, string[]> transitions = new Dictionary<string, string[]>();
	private string currentState;
	private bool debugStates;

	public string CurrentState { get { return currentState; } }

	protected void InitializeStateMachine(bool debug)
	{
		debugStates = debug;
	}

	protected void AddStateWithTransitions(string state, string[] nextStates)
	{
		transitions[state] = nextStates;
	}

	/// <summary>
	/// The first request sets any known state; after that only the listed transitions are taken.
	/// </summary>
	protected void RequestState(string newState)
	{
		if (!transitions.ContainsKey(newState) ||
			(currentState != null && Array.IndexOf(transitions[currentState], newState) < 0))
		{
			if (debugStates)
			{
				Debug.Log("StateMachine: " + currentState + " -> " + newState + " refused");
			}
			return;
		}

		string oldState = currentState;
		currentState = newState;
		if (debugStates)
		{
			Debug.Log("StateMachine: " + oldState + " -> " + newState);
		}
		CallStateMethod("Enter" + newState, new object[] { oldState });
	}

	protected void StateUpdate()
	{
		if (currentState != null)
		{
			CallStateMethod("Update" + currentState, null);
		}
	}

	private void CallStateMethod(string methodName, object[] arguments)
	{
		MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (method != null)
		{
			method.Invoke(this, arguments);
		}
	}
}
