// Stand-in for the Unity engine's UI controls: a text label, and selectables that pass the
// selection on a move and a button that fires on submit.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Selectable : MonoBehaviour, IMoveHandler
    {
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;

        public void OnMove(AxisEventData eventData)
        {
            var next = eventData.moveDir == MoveDirection.Up ? selectOnUp : eventData.moveDir == MoveDirection.Down ? selectOnDown
                : eventData.moveDir == MoveDirection.Left ? selectOnLeft : selectOnRight;
            if (next != null) EventSystem.current.SetSelectedGameObject(next.gameObject);
        }
    }

    public class Button : Selectable, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnSubmit(BaseEventData eventData) => onClick.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Unloads the scene; the host then builds the named one.</summary>
        public static void LoadScene(string sceneName) => EngineLoop.UnloadScene();
    }
}
