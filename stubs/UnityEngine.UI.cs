// A plain stand-in for Unity's UI and events: the members the plug-in calls.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        /// <summary>
        /// Runs only AddListener listeners; Unity's UnityEvent also runs persistent, editor-set
        /// ones.
        /// </summary>
        public void Invoke() => listeners.ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();
    }

    public class Graphic : MonoBehaviour { }
    public class Text : Graphic { public string text { get; set; } }
    public abstract class LayoutGroup : MonoBehaviour { }
}
