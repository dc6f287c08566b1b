// Stand-in for the Unity engine's UI, which cannot be had here: a button whose click the host
// makes, and a text. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call)
            {
                listeners.Add(call);
            }

            public void Invoke()
            {
                foreach (Action call in listeners)
                {
                    call();
                }
            }
        }
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}
