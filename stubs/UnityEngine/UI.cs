// Stand-in for Unity's engine (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): UI components and events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal static void Run(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToArray()) Run(() => c()); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) Run(() => c(arg0)); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }
    public struct RaycastResult { }
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        static EventSystem fallback;
        /// <summary>
        /// Gives a shared EventSystem created on first use when the scene has none. In Unity,
        /// current is null when there is no EventSystem.
        /// </summary>
        public static EventSystem current => Object.FindObjectOfType<EventSystem>() ?? (fallback ?? (fallback = new EventSystem()));
        /// <summary>
        /// Always leaves the list empty. Unity fills it with the UI objects under the pointer.
        /// </summary>
        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, BeginDrag, EndDrag }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        List<Entry> _triggers = new List<Entry>();
        public List<Entry> triggers { get => _triggers; set => _triggers = value; }
        internal override void OnCloned() => _triggers = _triggers.Select(e => new Entry { eventID = e.eventID }).ToList();
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        internal Color col = Color.white;
        internal Material mat;
        public Color color { get => col; set => col = value; }
        public Material material { get => mat ?? (mat = new Material { name = "Default UI Material" }); set => mat = value; }
    }

    public class Text : Graphic
    {
        internal string txt = "";
        internal int size = 14;
        public string text { get => txt; set => txt = value ?? ""; }
        public int fontSize { get => size; set => size = value; }
    }

    public class Image : Graphic
    {
        internal Sprite spr;
        public Sprite sprite { get => spr; set => spr = value; }
    }

    public class RawImage : Graphic
    {
        internal Texture tex;
        public Texture texture { get => tex; set => tex = value; }
    }

    public class Selectable : UIBehaviour
    {
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent click = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => click; set => click = value; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        internal bool on;
        ToggleEvent changed = new ToggleEvent();
        public ToggleEvent onValueChanged { get => changed; set => changed = value; }

        /// <summary>
        /// Found by walking up the parents to the first one that holds a ToggleGroup. In Unity, a
        /// toggle's group is a property that is set explicitly.
        /// </summary>
        internal ToggleGroup group
        {
            get
            {
                for (var t = go?.tr.par; t != null; t = t.par) if (t.go.Find(typeof(ToggleGroup)) is ToggleGroup g) return g;
                return null;
            }
        }

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (value) foreach (var other in group?.Members().Where(t => t != this && t.on).ToList() ?? new List<Toggle>()) other.isOn = false;
                changed.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal IEnumerable<Toggle> Members() => go.Collect<Toggle>(true).Where(t => t.group == this);
        public IEnumerable<Toggle> ActiveToggles() => Members().Where(t => t.on).ToList();
        public void SetAllTogglesOff() { foreach (var t in Members().ToList()) t.isOn = false; }
    }

    public class InputField : Selectable
    {
        internal string txt = "";
        public string text { get => txt; set => txt = value ?? ""; }
    }

    public class Slider : Selectable
    {
        internal float val;
        /// <summary>
        /// Neither clamps the value nor raises an event. Unity's Slider clamps between minValue and
        /// maxValue and invokes onValueChanged.
        /// </summary>
        public float value { get => val; set => val = value; }
    }

    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }
        internal List<string> options = new List<string>();
        internal int val;
        DropdownEvent changed = new DropdownEvent();
        public DropdownEvent onValueChanged { get => changed; set => changed = value; }
        public void ClearOptions() { options.Clear(); val = 0; }
        public void AddOptions(List<string> options) => this.options.AddRange(options);
        public int value
        {
            get => val;
            set
            {
                int v = options.Count == 0 ? 0 : Math.Max(0, Math.Min(value, options.Count - 1));
                if (v == val) return;
                val = v;
                changed.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        internal float hpos;
        public float horizontalNormalizedPosition { get => hpos; set => hpos = value; }
    }

    public class VertexHelper
    {
        /// <summary>
        /// Always gives an empty stream, and SetUIVertex ignores its arguments, so mesh effects see
        /// no vertices. Unity fills the stream with the graphic's vertices.
        /// </summary>
        public void GetUIVertexStream(List<UIVertex> stream) => stream.Clear();
        public void SetUIVertex(UIVertex vertex, int i) { }
    }

    public class BaseMeshEffect : UIBehaviour
    {
        public virtual void ModifyMesh(VertexHelper vh) { }
    }
}
