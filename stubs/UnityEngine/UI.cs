// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): buttons with onClick,
// selectables, graphics that keep what is set on them, and the EventSystem's selected object with OnSelect/OnDeselect.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }

    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped. In Unity, BaseEventData keeps it, and its
        /// currentInputModule and selectedObject read through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void Start() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        [NonSerialized] GameObject selected;
        [NonSerialized] bool selecting;

        static EventSystem() { Engine.reset += () => systems.Clear(); }

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set
            {
                systems.Remove(value);
                if (value != null) systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return selected; } }

        public bool alreadySelecting { get { return selecting; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == this.selected) return;
            selecting = true;
            var data = new BaseEventData(this);
            try
            {
                foreach (IDeselectHandler h in Handlers<IDeselectHandler>(this.selected)) Run(() => h.OnDeselect(data));
                this.selected = selected;
                foreach (ISelectHandler h in Handlers<ISelectHandler>(selected)) Run(() => h.OnSelect(data));
            }
            finally { selecting = false; }
        }

        // As Unity's ExecuteEvents: every component of the object that implements the handler and is active and enabled.
        static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            if (go == null) return list;
            foreach (T h in go.GetComponents<T>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled) list.Add(h);
            return list;
        }

        static void Run(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }

        public Selectable selectOnLeft { get; set; }

        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool interactableValue = true;
        [SerializeField] Navigation navigationValue = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] Image imageValue;

        public bool interactable
        {
            get { return interactableValue; }
            set
            {
                if (interactableValue == value) return;
                interactableValue = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        public Navigation navigation { get { return navigationValue; } set { navigationValue = value; } }

        public Image image
        {
            // Unity's image returns the target graphic cast to Image, or null. This stub falls
            // back to the object's own Image component when none is set.
            get { return imageValue != null ? imageValue : GetComponent<Image>(); }
            set { imageValue = value; }
        }

        /// <summary>
        /// Unity also returns false while an enclosing CanvasGroup blocks interaction; this stub
        /// checks only the interactable flag.
        /// </summary>
        public virtual bool IsInteractable() { return interactableValue; }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Unity's Selectable updates its selection state and transition visuals here; in this
        /// stub, OnSelect and OnDeselect do nothing.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }

        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        // Each copy of a button gets its own event (listeners are added by code, never copied from a prefab).
        [NonSerialized] ButtonClickedEvent onClickValue = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return onClickValue; } set { onClickValue = value; } }

        // A submit or a pointer click: onClick runs only while the button is active, enabled and interactable.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            onClickValue.Invoke();
        }
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        [SerializeField] Material materialValue;

        /// <summary>
        /// An unset material gives null here, unlike Unity, where Graphic.material then returns the
        /// graphic's default material.
        /// </summary>
        public virtual Material material { get { return materialValue; } set { materialValue = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] string textValue = "";

        public virtual string text { get { return textValue; } set { textValue = value; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// Unity's normalizedPosition is a property that scrolls the content. Here it is a plain
        /// field, and setting it moves nothing.
        /// </summary>
        public Vector2 normalizedPosition;
    }
}
