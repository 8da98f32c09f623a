// Stand-in for Unity UI (UnityEngine.UI): Text and Button. Nothing is drawn; the host clicks a button
// with button.onClick.Invoke().
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);
            public void Invoke() { foreach (Action call in listeners.ToArray()) call(); }
        }

        // Listeners added at run time are not copied by Instantiate, as in Unity.
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}
