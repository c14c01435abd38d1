// Stand-in for UnityEngine.EventSystems: the pointer and selection handler interfaces, the event data, ExecuteEvents,
// UIBehaviour and the EventSystem. Nothing is raycast: the host says which UI object the pointer is over (MovePointerTo)
// and clicks objects (Click); the handlers on them hear enter and exit, down, up, click, select and deselect.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
    }

    /// <summary>What RaycastAll reports: the object under the pointer.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    /// <summary>Base of the UI components, whose enable and disable messages they override.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public bool IsActive() => isActiveAndEnabled;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        /// <summary>The components of go that hear T: those of type T, leaving out disabled behaviours.</summary>
        static List<T> Listeners<T>(GameObject go)
        {
            var found = new List<T>();
            if (go == null) return found;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T listener && (!(c is Behaviour b) || b.isActiveAndEnabled)) found.Add(listener);
            return found;
        }

        /// <summary>Calls the function on each listener of the target (an exception is logged, the others still hear it); true when there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> listeners = Listeners<T>(target);
            foreach (T listener in listeners)
            {
                try { functor(listener, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return listeners.Count > 0;
        }

        /// <summary>The nearest object from go up through its parents that has a listener of T (null: none).</summary>
        internal static GameObject Nearest<T>(GameObject go)
            => EventSystem.SelfAndParents(go).FirstOrDefault(g => Listeners<T>(g).Count > 0);
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        GameObject selected;
        bool selecting;

        /// <summary>The first enabled EventSystem.</summary>
        public static EventSystem current => enabledSystems.FirstOrDefault(s => s);

        public GameObject currentSelectedGameObject => selected;

        protected override void OnEnable() => enabledSystems.Add(this);
        protected override void OnDisable() => enabledSystems.Remove(this);

        /// <summary>Moves the selection: the old object hears deselect, the new one select (a change asked for meanwhile is ignored).</summary>
        public void SetSelectedGameObject(GameObject target)
        {
            if (selecting || target == selected) return;
            selecting = true;
            try
            {
                var data = new BaseEventData(this);
                GameObject old = selected;
                selected = target;
                ExecuteEvents.Execute(old, data, ExecuteEvents.deselectHandler);
                ExecuteEvents.Execute(target, data, ExecuteEvents.selectHandler);
            }
            finally { selecting = false; }
        }

        // ---- the pointer, driven by the host ----
        GameObject pointerOver;

        /// <summary>Whether the pointer is over an active UI object (the one the host last moved it onto).</summary>
        public bool IsPointerOverGameObject() => pointerOver != null && pointerOver.activeInHierarchy;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (IsPointerOverGameObject()) raycastResults.Add(new RaycastResult { gameObject = pointerOver });
        }

        internal static IEnumerable<GameObject> SelfAndParents(GameObject go)
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) yield return t.gameObject;
        }

        /// <summary>Host: puts the pointer over target (null: over no UI object). The objects it leaves hear exit, those it
        /// enters hear enter; the parents the old and new objects share hear neither.</summary>
        public void MovePointerTo(GameObject target)
        {
            if (target == pointerOver) return;
            List<GameObject> left = SelfAndParents(pointerOver).ToList(), entered = SelfAndParents(target).ToList();
            var shared = left.Intersect(entered).ToList();
            pointerOver = target;
            var data = new PointerEventData(this);
            foreach (GameObject g in left.Except(shared)) ExecuteEvents.Execute(g, data, ExecuteEvents.pointerExitHandler);
            foreach (GameObject g in entered.Except(shared)) ExecuteEvents.Execute(g, data, ExecuteEvents.pointerEnterHandler);
        }

        /// <summary>Host: a left click on target. The pointer moves onto it; a selection elsewhere is dropped; the nearest
        /// object (target or a parent) that hears pointer down is pressed (else the nearest that hears clicks), hears down and
        /// up, and is clicked when it is also the nearest that hears clicks.</summary>
        public void Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return;
            MovePointerTo(target);
            if (ExecuteEvents.Nearest<ISelectHandler>(target) != selected) SetSelectedGameObject(null);
            var data = new PointerEventData(this);
            GameObject pressed = ExecuteEvents.Nearest<IPointerDownHandler>(target);
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerDownHandler);
            pressed ??= ExecuteEvents.Nearest<IPointerClickHandler>(target);
            data.pointerPress = pressed;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            if (pressed != null && pressed == ExecuteEvents.Nearest<IPointerClickHandler>(target))
                ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
        }
    }
}
