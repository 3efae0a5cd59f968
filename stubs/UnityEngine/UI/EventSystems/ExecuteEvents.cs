// Stand-in for the engine (UnityEngine.EventSystems): the event handler interfaces and ExecuteEvents.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    // Sends an event to the components of a GameObject that implement a handler interface (only
    // active and enabled behaviours of an active object receive it).
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if ((data as T) == null)
                throw new System.ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data.GetType(), typeof(T)));
            return data as T;
        }

        private static readonly EventFunction<IPointerEnterHandler> s_PointerEnterHandler = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerExitHandler> s_PointerExitHandler = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerUpHandler> s_PointerUpHandler = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IInitializePotentialDragHandler> s_InitializePotentialDragHandler = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IBeginDragHandler> s_BeginDragHandler = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IDragHandler> s_DragHandler = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IEndDragHandler> s_EndDragHandler = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IDropHandler> s_DropHandler = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IScrollHandler> s_ScrollHandler = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        private static readonly EventFunction<IUpdateSelectedHandler> s_UpdateSelectedHandler = (h, d) => h.OnUpdateSelected(d);
        private static readonly EventFunction<ISelectHandler> s_SelectHandler = (h, d) => h.OnSelect(d);
        private static readonly EventFunction<IDeselectHandler> s_DeselectHandler = (h, d) => h.OnDeselect(d);
        private static readonly EventFunction<IMoveHandler> s_MoveHandler = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        private static readonly EventFunction<ISubmitHandler> s_SubmitHandler = (h, d) => h.OnSubmit(d);
        private static readonly EventFunction<ICancelHandler> s_CancelHandler = (h, d) => h.OnCancel(d);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return s_PointerEnterHandler; } }
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return s_PointerExitHandler; } }
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return s_PointerDownHandler; } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return s_PointerUpHandler; } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return s_PointerClickHandler; } }
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get { return s_InitializePotentialDragHandler; } }
        public static EventFunction<IBeginDragHandler> beginDragHandler { get { return s_BeginDragHandler; } }
        public static EventFunction<IDragHandler> dragHandler { get { return s_DragHandler; } }
        public static EventFunction<IEndDragHandler> endDragHandler { get { return s_EndDragHandler; } }
        public static EventFunction<IDropHandler> dropHandler { get { return s_DropHandler; } }
        public static EventFunction<IScrollHandler> scrollHandler { get { return s_ScrollHandler; } }
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get { return s_UpdateSelectedHandler; } }
        public static EventFunction<ISelectHandler> selectHandler { get { return s_SelectHandler; } }
        public static EventFunction<IDeselectHandler> deselectHandler { get { return s_DeselectHandler; } }
        public static EventFunction<IMoveHandler> moveHandler { get { return s_MoveHandler; } }
        public static EventFunction<ISubmitHandler> submitHandler { get { return s_SubmitHandler; } }
        public static EventFunction<ICancelHandler> cancelHandler { get { return s_CancelHandler; } }

        private static bool ShouldSendToComponent<T>(Component component) where T : IEventSystemHandler
        {
            if (!(component is T)) return false;
            var behaviour = component as Behaviour;
            return behaviour == null || behaviour.isActiveAndEnabled;
        }

        private static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
        {
            // A new list is allocated on every lookup, where the engine fills lists taken from a
            // shared pool; which components pass the checks below is the same.
            var results = new List<T>();
            if (go == null || !go.activeInHierarchy) return results;
            foreach (var component in go.GetComponents<Component>())
                if (component != null && ShouldSendToComponent<T>(component)) results.Add((T)(object)component);
            return results;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = GetEventList<T>(target);
            foreach (var handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return GetEventList<T>(go).Count != 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}
