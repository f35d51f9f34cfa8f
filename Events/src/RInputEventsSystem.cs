/*
 * A UI input module that reads navigation, submit and cancel through the rebindable input system
 * instead of Unity's own axes and buttons. Move events use the mapped horizontal and vertical
 * axes. The module activates only on a mapped submit or cancel button or a non-zero mapped axis.
 * After each normal processing pass it also sends submit and cancel to the selected object from
 * the mapped buttons.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class RInputEventsSystem : StandaloneInputModule
{
    public static RInputEventsSystem Instance
    {
        get
        {
            // The scene is searched on every access; nothing is cached.
            return GameObject.FindObjectOfType<RInputEventsSystem>();
        }
    }

    /// <summary>
    /// Time of the last input; submit and cancel are ignored for half a second after it
    /// </summary>
    public float lastInputTime = 0f;

    protected override AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
    {
        // The x and y passed in by the base module are replaced by the mapped axis values.
        return base.GetAxisEventData(RInput.GetAxis(horizontalAxis), RInput.GetAxis(verticalAxis), moveDeadZone);
    }

    public override bool ShouldActivateModule()
    {
        if (!base.ShouldActivateModule())
            return false;
        
        var shouldActivate = RInput.GetButton(submitButton);
        shouldActivate |= RInput.GetButton(cancelButton);
        shouldActivate |= !Mathf.Approximately(RInput.GetAxis(horizontalAxis), 0.0f);
        shouldActivate |= !Mathf.Approximately(RInput.GetAxis(verticalAxis), 0.0f);
        return shouldActivate;
    }

    public override void Process()
    {
        base.Process();
        SendSubmitEventToSelectedObject();
    }

    /// <summary>
    /// Execute the handlers when selecting a Selectable UI option
    /// </summary>
    /// <returns></returns>
    bool SendSubmitEventToSelectedObject()
    {
        if (eventSystem.currentSelectedGameObject == null)
            return false;
        if(lastInputTime > (Time.time - 0.5f))
            return false;

        var data = GetBaseEventData();
        // GetButton is true on every frame the button is held, so submit is sent on each of those
        // frames once half a second has passed after lastInputTime.
        if (RInput.GetButton(submitButton))
        {
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
        }
        if (RInput.GetButton(cancelButton))
        {
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
        }
        return data.used;
    }
        
    public BaseEventData OverrideGetBaseEventData()
    {
        return base.GetBaseEventData();
    }
}
