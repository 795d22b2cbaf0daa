// Stand-in for UnityEngine.UI's graphics and controls: each keeps the state the game sets and reads (colour,
// text, interactable, isOn, value); nothing is drawn. A Graphic is a raycast target for the EventSystem
// (EventSystem.cs), which sends a tap on it to its IPointerClickHandler: a Button's click calls its onClick
// listeners when it is interactable, as Unity's does (a scene's wiring of onClick: Placeholders.Clicks). An InputField's
// onEndEdit hands the text on to its listeners when the user finishes an edit (the player's `type` step).
// UnityEvent (UnityEngine.Events): the listeners a scene wires to a control.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        protected Graphic() { EventSystem.Ensure(); }

        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic { }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) m_OnClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
    }

    public class Toggle : Selectable
    {
        [SerializeField] bool m_IsOn;
        public bool isOn { get { return m_IsOn; } set { m_IsOn = value; } }
    }

    public class Dropdown : Selectable
    {
        [SerializeField] int m_Value;
        public int value { get { return m_Value; } set { m_Value = value; } }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    public abstract class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}
