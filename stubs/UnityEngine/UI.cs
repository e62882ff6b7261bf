// Stand-in for Unity's UnityEngine.UI (Graphic, Text, Image, RawImage, Selectable, Button, Toggle, Slider),
// UnityEngine.Events (UnityAction, UnityEvent) and UnityEngine.EventSystems (EventSystem, ExecuteEvents,
// event data and handler interfaces): plain classes that keep their values, track the selection and fire
// their events. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners;

        public void AddListener(UnityAction call)
        {
            if (listeners == null) listeners = new List<UnityAction>();
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            if (listeners != null) listeners.Remove(call);
        }

        public void Invoke()
        {
            if (listeners == null) return;
            // A copy, so listeners may add or remove listeners while being called.
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> listeners;

        public void AddListener(UnityAction<T0> call)
        {
            if (listeners == null) listeners = new List<UnityAction<T0>>();
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            if (listeners != null) listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            if (listeners == null) return;
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ICancelHandler : IEventSystemHandler
    {
        void OnCancel(BaseEventData eventData);
    }

    public class BaseEventData
    {
        readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        // The event system's selection at the time it is read; null without an event system.
        public GameObject selectedObject
        {
            get { return eventSystem != null ? eventSystem.currentSelectedGameObject : null; }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        static EventSystem()
        {
            Host.Resetting += () => current = null;
        }

        [NonSerialized] GameObject selected;

        public GameObject currentSelectedGameObject
        {
            get { return selected; }
        }

        /// <summary>
        /// Only stores the object. Unlike Unity, no deselect or select events are sent to the old
        /// or new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            this.selected = selected;
        }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            if (current == this) current = null;
        }

        void Update()
        {
            if (current != this) return;
            // Escape is the cancel button: the selected object, if active, gets OnCancel.
            if (Input.GetKeyDown(KeyCode.Escape) && selected != null && selected.activeInHierarchy)
            {
                ExecuteEvents.Execute(selected, new BaseEventData(this), ExecuteEvents.cancelHandler);
            }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler
        {
            get { return PointerClick; }
        }

        public static EventFunction<ICancelHandler> cancelHandler
        {
            get { return Cancel; }
        }

        static void PointerClick(IPointerClickHandler handler, BaseEventData eventData)
        {
            PointerEventData pointerData = eventData as PointerEventData;
            if (eventData != null && pointerData == null)
                throw new ArgumentException("pointerClickHandler needs a PointerEventData, got " + eventData.GetType().Name);
            handler.OnPointerClick(pointerData);
        }

        static void Cancel(ICancelHandler handler, BaseEventData eventData)
        {
            handler.OnCancel(eventData);
        }

        // Calls functor on every component of target that implements T and is enabled on an active
        // object (an exception from one is logged and the others still run); returns whether any did.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null) return false;
            List<T> handlers = new List<T>();
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!(c is T)) continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                handlers.Add((T)(object)c);
            }
            foreach (T handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Sprite overrideSprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;

        // Makes this object the current event system's selection (nothing happens without one).
        public void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        // Listeners are added at run time, so a copy made by Instantiate starts with an empty event.
        [NonSerialized] ButtonClickedEvent clicked;

        public ButtonClickedEvent onClick
        {
            get { return clicked ?? (clicked = new ButtonClickedEvent()); }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Any click counts here, since PointerEventData carries no button. Unity's Button
            // ignores clicks that are not from the left button.
            if (!isActiveAndEnabled || !interactable) return;
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [NonSerialized] ToggleEvent changed;
        [SerializeField] bool on;

        public ToggleEvent onValueChanged
        {
            get { return changed ?? (changed = new ToggleEvent()); }
        }

        // Setting a different value fires onValueChanged with the new value.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !interactable) return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [NonSerialized] SliderEvent changed;
        [SerializeField] float min = 0f;
        [SerializeField] float max = 1f;
        [SerializeField] float current;

        public SliderEvent onValueChanged
        {
            get { return changed ?? (changed = new SliderEvent()); }
        }

        public float minValue
        {
            get { return min; }
            set { min = value; this.value = current; }
        }

        public float maxValue
        {
            get { return max; }
            set { max = value; this.value = current; }
        }

        // Clamped into [minValue, maxValue]; a different value fires onValueChanged.
        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, min, max);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(current);
            }
        }
    }
}
