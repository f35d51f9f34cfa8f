/*
 * Shows one key binding as readable text and starts its rebinding. The component reads the key
 * bound to a named map, or to one side of a named axis, converts the key name to English and sends
 * it through a string event. It refreshes whenever the input system reports any mapping or axis
 * change. ChangeThisBinding passes the same name, index, axis flag and side to the input system's
 * key listener.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CustomBindings : MonoBehaviour
{
    /// <summary>
    /// Picks one of several entries with the same name, counting only entries whose name equals
    /// MappingName exactly.
    /// </summary>
    public int Index;
    public bool IsAxis;

    public string MappingName;
    public bool PositiveAxis;

    public TextEvent OnTextUpdate;

    [Serializable]
    public class TextEvent : UnityEvent<string> { }


    private void Awake()
    {
        if (IsAxis)
            RInput.OnAxisUpdated += HandleOnAxisUpdated;
        else
            RInput.OnMappingUpdated += HandleOnMappingUpdated;
        // Awake may run before the input system loads saved bindings, so the label can start with
        // inspector values until that load's change events refresh it.
        UpdateLabel();
    }

    private void OnDestroy()
    {
        RInput.OnAxisUpdated -= HandleOnAxisUpdated;
        RInput.OnMappingUpdated -= HandleOnMappingUpdated;
    }

    private void UpdateLabel()
    {
        KeyCode Label = KeyCode.None;
        if (IsAxis)
            Label = RInput.GetAxisLabel(MappingName, PositiveAxis, Index);
        else
            Label = RInput.GetMappingLabel(MappingName, Index);
        OnTextUpdate.Invoke(ConvertCodeToEnglish(Label.ToString()));
    }

    public string ConvertCodeToEnglish(string code)
    {
        // Examples: Alpha1 gives 1, Keypad5 gives Keypad 5 and LeftArrow gives Left Arrow. A name
        // ending in Apple gives Left Windows Key on Windows, Left Apple Key on macOS and Left OS
        // Key elsewhere. Any other name is returned unchanged.
        if (code.ToLower().StartsWith("alpha"))
            return code.Substring(5);
        if (code.ToLower().StartsWith("keypad"))
            return "Keypad " + code.Substring(6);
        if (code.ToLower().EndsWith("arrow"))
            return code.Substring(0, code.ToLower().IndexOf("arrow")) + " Arrow";
        if (code.ToLower().EndsWith("apple"))
        {
            string OS = "OS";
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsWebPlayer:
                case RuntimePlatform.WindowsEditor:
                    OS = "Windows";
                    break;

                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXWebPlayer:
                case RuntimePlatform.OSXDashboardPlayer:
                    OS = "Apple";
                    break;
            }
            return code.Substring(0, code.ToLower().IndexOf("apple")) + " " + OS + " Key";
        }
        return code;
    }

    public void ChangeThisBinding()
    {
        RInput.Instance.BeginListenForKeyPress(MappingName, Index, IsAxis, PositiveAxis);
    }

    private void HandleOnMappingUpdated(UnityEngine.Object sender, string e)
    {
        UpdateLabel();
    }
    private void HandleOnAxisUpdated(UnityEngine.Object sender, string e)
    {
        UpdateLabel();
    }
}
