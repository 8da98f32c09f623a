// Stand-in for the Unity engine (UnityEngine): MonoBehaviour (messages found by reflection, private too) and coroutines.
// A coroutine resumes, after the Update of a later frame: on yield null (or any other value), when a WaitForSeconds is due,
// when a nested Coroutine has finished or been stopped, when an IPendingYield (WWW, AsyncOperation) is done;
// WaitForEndOfFrame resumes after LateUpdate. Coroutines end when their behaviour is destroyed or its object deactivated.
// An exception in a message or coroutine is logged (Debug.LogError) and ends only that call or coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // Anything a coroutine can wait on until it is done: WWW (render part) and AsyncOperation implement it.
    internal interface IPendingYield
    {
        bool IsDone { get; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction, IPendingYield
    {
        public bool isDone { get; internal set; }
        bool IPendingYield.IsDone { get { return isDone; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string methodName;
        internal bool done;
        internal object waitFor;
        internal int frame;
        internal double resumeAt;

        internal void Step()
        {
            while (true)
            {
                try
                {
                    if (!routine.MoveNext()) { Finish(); return; }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    Finish();
                    return;
                }
                waitFor = routine.Current;
                frame = Time.frameCount;
                if (waitFor is WaitForSeconds w) resumeAt = Time.exactTime + w.seconds - 1e-6;
                if (!(waitFor is Coroutine nested && nested.done)) return;
            }
        }

        internal bool Ready
        {
            get
            {
                if (done || frame >= Time.frameCount) return false;
                switch (waitFor)
                {
                    case WaitForEndOfFrame _: return false;
                    case WaitForSeconds _: return Time.exactTime >= resumeAt;
                    case Coroutine nested: return nested.done;
                    case IPendingYield pending: return pending.IsDone;
                    default: return true;
                }
            }
        }

        internal void Stop()
        {
            done = true;
            MonoBehaviour.running.Remove(this);
        }

        // A finished coroutine resumes the ones waiting on it at once.
        void Finish()
        {
            Stop();
            foreach (Coroutine parent in MonoBehaviour.running.Where(c => c.waitFor == this).ToArray())
                if (!parent.done) parent.Step();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // The most derived method of that name with at most one parameter, any access.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        // Calls a message if the behaviour has it (the argument goes to a one-parameter method); false when absent.
        internal bool Call(string name, object arg = null) { return Call(name, arg, out _); }

        internal bool Call(string name, object arg, out object result)
        {
            result = null;
            MethodInfo m = FindMethod(GetType(), name);
            if (m == null) return false;
            try
            {
                result = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (Exception e)
            {
                Debug.LogError((e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).ToString());
            }
            return true;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (awoken) Call("OnDestroy");
            base.DestroyNow();
            EngineHost.behaviours.Remove(this);
            PruneCoroutines();
        }

        // Runs the coroutine up to its first yield at once.
        public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = FindMethod(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Begin((IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null), methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (destroyed || !gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { routine = routine, owner = this, methodName = methodName };
            running.Add(c);
            c.Step();
            return c;
        }

        // Stops the coroutines of this behaviour started by that method name.
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in running.Where(c => ReferenceEquals(c.owner, this) && c.methodName == methodName).ToArray()) c.Stop();
        }

        internal static void PruneCoroutines()
        {
            foreach (Coroutine c in running.Where(c => c.owner.destroyed || !c.owner.gameObject.IsLive).ToArray()) c.Stop();
        }

        internal static void RunCoroutines()
        {
            foreach (Coroutine c in running.ToArray()) if (c.Ready) c.Step();
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine c in running.Where(c => c.waitFor is WaitForEndOfFrame).ToArray()) if (!c.done) c.Step();
        }
    }
}
