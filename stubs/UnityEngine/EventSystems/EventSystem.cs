// Stand-in for the Unity engine's UI event system: a selected object, an input module that the
// event system runs each frame when it asks to be, and the submit, cancel and move handlers.
using System.Linq;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        public bool used;
        public GameObject selectedObject;
        public void Use() { used = true; }
    }

    public class AxisEventData : BaseEventData
    {
        public Vector2 moveVector;
        public MoveDirection moveDir;
    }

    public interface IEventSystemHandler { }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, e) => h.OnSubmit(e);
        public static readonly EventFunction<ICancelHandler> cancelHandler = (h, e) => h.OnCancel(e);
        public static readonly EventFunction<IMoveHandler> moveHandler = (h, e) => h.OnMove((AxisEventData)e);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.enabled).ToList();
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject firstSelectedGameObject;
        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the object; Unity also sends deselect and select events to the old and new
        /// selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        void OnEnable()
        {
            current = this;
            if (currentSelectedGameObject == null) currentSelectedGameObject = firstSelectedGameObject;
        }

        void Update()
        {
            var module = gameObject.GetComponents<BaseInputModule>().FirstOrDefault(m => m.enabled);
            if (module != null && module.ShouldActivateModule()) module.Process();
        }
    }

    public abstract class BaseInputModule : MonoBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public abstract void Process();

        protected virtual BaseEventData GetBaseEventData() => new BaseEventData { selectedObject = eventSystem.currentSelectedGameObject };

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            var data = new AxisEventData { moveVector = new Vector2(x, y), moveDir = MoveDirection.None, selectedObject = eventSystem.currentSelectedGameObject };
            if (Mathf.Abs(x) > Mathf.Abs(y)) { if (Mathf.Abs(x) > moveDeadZone) data.moveDir = x > 0 ? MoveDirection.Right : MoveDirection.Left; }
            else if (Mathf.Abs(y) > moveDeadZone) data.moveDir = y > 0 ? MoveDirection.Up : MoveDirection.Down;
            return data;
        }
    }

    public class StandaloneInputModule : BaseInputModule
    {
        public string horizontalAxis = "Horizontal";
        public string verticalAxis = "Vertical";
        public string submitButton = "Submit";
        public string cancelButton = "Cancel";
        MoveDirection lastMove = MoveDirection.None;
        float lastProcessTime = -1;

        /// <summary>Sends a move to the selected object when a direction is first pushed.</summary>
        public override void Process()
        {
            if (lastProcessTime < Time.time - Time.deltaTime - 1e-5f) lastMove = MoveDirection.None;
            lastProcessTime = Time.time;
            var data = GetAxisEventData(Input.GetAxis(horizontalAxis), Input.GetAxis(verticalAxis), 0.6f);
            var selected = eventSystem.currentSelectedGameObject;
            // Submit and cancel buttons are never read here, and a held direction never repeats;
            // Unity's module sends submit and cancel on button press and repeats moves after a
            // delay.
            if (data.moveDir != MoveDirection.None && data.moveDir != lastMove && selected != null)
                ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
            lastMove = data.moveDir;
        }
    }
}
