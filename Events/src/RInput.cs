/*
 * Holds the rebindable input tables: named key maps and named axes, each combining keys with an
 * optional Unity axis or button, alongside lists of defaults. Static queries look entries up by
 * name without regard to case and combine every entry sharing that name, so several keys can drive
 * one action. A rebind runs a coroutine that shows a popup and waits for a key press or the cancel
 * button. It then writes the key into the chosen entry and raises a change event, and a short
 * cooldown follows before the next rebind. Bindings are saved in PlayerPrefs under keys built from
 * list positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



/// <summary>
/// Contains all Mappings and values
/// </summary>
public class RInput : MonoBehaviour
{
    public Transform Popup;

    public List<InputMap> DefaultMaps;
    public List<InputAxis> DefaultAxes;

    /// <summary>
    /// These are the live bindings: every lookup and rebind uses these lists, and their order
    /// decides the PlayerPrefs keys.
    /// </summary>
    public List<InputMap> _InputMaps;
    public List<InputAxis> _InputAxes;
    
    public KeyCode[] ValidKeyCodes;
    private static RInput _instance;
    /// <summary>
    /// Found in the scene once and then cached. The static lists and queries below go through it,
    /// so they require an RInput in the scene.
    /// </summary>
    public static RInput Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(RInput)) as RInput;
            }
            return _instance;
        }
    }

    /// <summary>
    /// False while a key listen runs and for 0.2 s after it ends; during that time
    /// BeginListenForKeyPress returns without effect.
    /// </summary>
    private bool canRebind = true;
    private Coroutine listener;
    /// <summary>
    /// Triggers when mapping has been changed
    /// </summary>
    public static event EventHandler<string> OnMappingUpdated;
    /// <summary>
    /// Triggers when axis has been changed
    /// </summary>
    public static event EventHandler<string> OnAxisUpdated;

    //############################## PROPERTIES ###########################################

    public static List<InputMap> InputMaps { get { return Instance._InputMaps; } }

    public static List<InputAxis> InputAxes { get { return Instance._InputAxes; } }

    private void Awake()
    {
        if (Instance != this)
            DestroyImmediate(gameObject);
        canRebind = true;

        // Enum.GetValues returns codes in ascending numeric order, so when several keys go down
        // together the listener takes the lowest code.
        ValidKeyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));
        // Saved bindings replace inspector values at startup, and the events it raises let labels
        // that have already subscribed refresh.
        LoadFromSettings();
        if (Popup != null)
            Popup.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        canRebind = true;
    }

    [ContextMenu("Set Defaults")]
    void SetDefaults()
    {
        // The new lists hold the same entry objects as the live lists, whereas
        // TransferCurrentToDefault builds new objects.
        DefaultMaps = _InputMaps.ToList();
        DefaultAxes = _InputAxes.ToList();
    }

    private void GetAxisSaved(InputAxis Existing, int index)
    {
        // Each read falls back to the current value, so only entries with saved keys change. For
        // example, axis 0 reads 0_AxisName, 0_PositiveAxis, 0_NegativeAxis and 0_UnityAxis.
        Existing.Name = PlayerPrefs.GetString($"{index}_AxisName", Existing.Name);
        Existing.Positive = (KeyCode)PlayerPrefs.GetInt($"{index}_PositiveAxis", (int)Existing.Positive);
        Existing.Negative = (KeyCode)PlayerPrefs.GetInt($"{index}_NegativeAxis", (int)Existing.Negative);
        Existing.UnityAxis = PlayerPrefs.GetString($"{index}_UnityAxis", Existing.UnityAxis);
    }
    
    private void GetMapSaved(InputMap Existing, int index)
    {
        Existing.Name = PlayerPrefs.GetString($"{index}_MapName", Existing.Name);
     
        // Map keys use different suffixes from axis keys, so map 0 and axis 0 never share a
        // PlayerPrefs entry.
        Existing.keyCode = (KeyCode)PlayerPrefs.GetInt($"{index}_mapKeyCode", (int)Existing.keyCode);
        Existing.UnityAxis = PlayerPrefs.GetString($"{index}_mapUnityButton", Existing.UnityAxis);
    }

    private void SetAxisSaved(InputAxis Existing, int index)
    {
        // These keys must match the ones read in GetAxisSaved; renaming either side leaves saved
        // data unread.
        PlayerPrefs.SetString($"{index}_AxisName", Existing.Name);
        PlayerPrefs.SetInt($"{index}_PositiveAxis", (int)Existing.Positive);
        PlayerPrefs.SetInt($"{index}_NegativeAxis", (int)Existing.Negative);
        PlayerPrefs.SetString($"{index}_UnityAxis", Existing.UnityAxis);
    }

    private void SetMapSaved(InputMap Existing, int index)
    {
        PlayerPrefs.SetString($"{index}_MapName", Existing.Name);
        PlayerPrefs.SetInt($"{index}_mapKeyCode", (int)Existing.keyCode);
        PlayerPrefs.SetString($"{index}_mapUnityButton", Existing.UnityAxis);
    }

    private IEnumerator KeybindingCooldown()
    {
        canRebind = false;
        // WaitForSeconds uses scaled time, so the cooldown stalls while timeScale is 0.
        yield return new WaitForSeconds(0.2f);
        Debug.Log("Keybinding Cooldown finished");
        canRebind = true;
    }


    /// <summary>
    /// Waits for any keypress and applies it to the mapping/axis
    /// </summary>
    /// <param name="Mapping">axis/mapping name</param>
    /// <param name="index">index inside duplicate mappings</param>
    /// <param name="isAxis">is this an axis?</param>
    /// <param name="Positive">keycode assigned to positive axis?</param>
    public void BeginListenForKeyPress(string Mapping, int index, bool isAxis, bool Positive)
    {
        // Only KeybindingCooldown sets canRebind back to true. Both StopListening and the end of
        // ListeningForKey start it.
        if (!canRebind)
            return;
        canRebind = false;
        // Stopping any earlier listener means only one coroutine can write a binding.
        if (listener != null)
            StopCoroutine(listener);

        listener = StartCoroutine(ListeningForKey(Mapping, index, isAxis, Positive));
    }

    public void StopListening()
    {
        if (listener != null)
            StopCoroutine(listener);
        // Starting the cooldown is what restores canRebind; without it no further rebind could
        // begin.
        StartCoroutine(KeybindingCooldown());
        if (Popup != null)
            Popup.gameObject.SetActive(false);
    }

    private IEnumerator ListeningForKey(string Mapping, int index, bool isAxis, bool Positive)
    {
        if (Popup != null)
            Popup.gameObject.SetActive(true);
        // Together with the yield at the start of the loop, key checks begin two frames later,
        // after the key-down frame of the press that made the request.
        yield return null;
        Debug.Log("Waiting for Key Press, " + Mapping + "," + index + ", " + isAxis + ", " + Positive);
        bool running = true;
        while (running)
        {
            yield return null;
            // Cancel is checked first, so a key bound to the UI cancel button ends listening
            // instead of being assigned.
            if (GetButton(RInputEventsSystem.Instance.cancelButton))
            {
                running = false;
            }
            else if (Input.anyKeyDown)
            {
                KeyCode Code = KeyCode.None;
                // If no listed code reports a key-down, Code stays None and None is assigned.
                for (int i = 0; i < ValidKeyCodes.Length; i++)
                {
                    if (Input.GetKeyDown(ValidKeyCodes[i]))
                    {
                        Code = ValidKeyCodes[i];
                        break;
                    }
                }
                Debug.Log("CODE PRESSED:" + Code);
                if (isAxis)
                    SetAxis(Mapping, Positive, Code, index);
                else
                    SetMapping(Mapping, Code, index);
                running = false;
            }
        }
        this.StartCoroutine(KeybindingCooldown());
        if (Popup != null)
            Popup.gameObject.SetActive(false);
    }

    private void SetMapping(string Mapping, KeyCode Key, int index)
    {
        // index counts only maps whose name equals Mapping exactly, and here case matters, unlike
        // GetButton. With maps Jump, Fire, Jump, index 1 picks the third list entry; an index past
        // the matches throws at the array access.
        InputMap InputMap = InputMaps.Where(x => x.Name == Mapping).ToArray()[index];
        if (InputMap == null)
            return;
        InputMap.keyCode = Key;
        OnMappingUpdated?.Invoke(this, Mapping);
    }

    private void SetAxis(string AxisName, bool Positive, KeyCode Key, int index)
    {
        InputAxis InputAxis = InputAxes.Where(x => x.Name == AxisName).ToArray()[index];
        if (InputAxis == null)
            return;
        // Only the chosen side of the axis is replaced; the other key stays.
        if (Positive)
            InputAxis.Positive = Key;
        else
            InputAxis.Negative = Key;
        OnAxisUpdated?.Invoke(this, AxisName);
    }

    /// <summary>
    /// Restores the input maps and axes to their default settings
    /// </summary>
    public void RestoreDefaults()
    {
        // New entry objects are built, so later rebinds leave the defaults untouched. Handlers
        // receive All as the name, and CustomBindings refreshes on any name.
        _InputAxes = DefaultAxes.Select((x) => new InputAxis() { UnityAxis = x.UnityAxis, Name = x.Name, Positive = x.Positive, Negative = x.Negative }).ToList();
        _InputMaps = DefaultMaps.Select((x) => new InputMap() { UnityAxis = x.UnityAxis, Name = x.Name, keyCode = x.keyCode }).ToList();
        OnMappingUpdated?.Invoke(this, "All");
        OnAxisUpdated?.Invoke(this, "All");
    }

    [ContextMenu("Transfer current to defaults")]
    public void TransferCurrentToDefault()
    {
        DefaultAxes = _InputAxes.Select((x) => new InputAxis() { Name = x.Name, Negative = x.Negative, Positive = x.Positive, UnityAxis = x.UnityAxis }).ToList();
        DefaultMaps = _InputMaps.Select((x) => new InputMap() { Name = x.Name, keyCode = x.keyCode, UnityAxis = x.UnityAxis }).ToList();
    }

    /// <summary>
    /// Sets custom bindings from player prefs
    /// </summary>
    [ContextMenu("Load from Player Prefs")]
    public void LoadFromSettings()
    {
        // Position i ties each entry to its saved keys, so reordering or inserting entries makes
        // an entry load another entry's saved data.
        for (int i = 0; i < InputAxes.Count; i++)
        {
            GetAxisSaved(InputAxes[i], i);
        }
        for (int i = 0; i < InputMaps.Count; i++)
        {
            GetMapSaved(InputMaps[i], i);
        }
        OnMappingUpdated?.Invoke(this, "All");
        OnAxisUpdated?.Invoke(this, "All");
    }
    /// <summary>
    /// Sets player prefs to current bindings (customized or default)
    /// </summary>
    [ContextMenu("Save to Player Prefs")]
    public void SaveToSettings()
    {
        // One key set is written per list position; keys for positions beyond the current counts
        // stay in PlayerPrefs.
        for (int i = 0; i < InputAxes.Count; i++)
        {
            SetAxisSaved(InputAxes[i], i);
        }
        for (int i = 0; i < InputMaps.Count; i++)
        {
            SetMapSaved(InputMaps[i], i);
        }
        OnMappingUpdated?.Invoke(this, "All");
        OnAxisUpdated?.Invoke(this, "All");
    }

    /// <summary>
    /// Get binding key from an axis
    /// </summary>
    /// <param name="Mapping">Mapping name</param>
    /// <param name="Positive">Get Positive key binding?</param>
    /// <param name="Index">Which of the duplicates are we checking?</param>
    /// <returns></returns>
    public static KeyCode GetAxisLabel(string Mapping, bool Positive, int Index)
    {
        // This uses the same exact-name, per-duplicate indexing as SetAxis; an Index with no match
        // throws.
        InputAxis InputAxis = InputAxes.Where(x => x.Name == Mapping).ToArray()[Index];
        if (Positive)
            return InputAxis.Positive;
        else
            return InputAxis.Negative;
    }

    /// <summary>
    /// Get binding key from a map
    /// </summary>
    public static KeyCode GetMappingLabel(string Mapping, int Index)
    {
        InputMap InputMap = InputMaps.Where(x => x.Name == Mapping).ToArray()[Index];
        return InputMap.keyCode;
    }

    /// <summary>
    /// Gets an axis and returns a value between -1 and 1
    /// </summary>
    /// <param name="Mapping"></param>
    /// <returns></returns>
    public static float GetAxis(string Mapping)
    {
        float Output = 0;
        foreach (InputAxis Axis in InputAxes)
        {
            // Returns the first non-zero value among axes with that name, else 0. For example,
            // with two Horizontal axes where only the second is held, the second one's value is
            // returned.
            if (Axis.Name.ToLower() == Mapping.ToLower())
            {
                Output = Axis.Value;
                if (Output != 0)
                    break;
            }
        }
        return Output;
    }

    /// <summary>
    /// Is this action being pressed? Similar to Input.GetKey
    /// </summary>
    public static bool GetButton(string Mapping)
    {
        bool Output = false;
        foreach (InputMap map in InputMaps)
        {
            // ORs every map with that name, so any of several bindings for one action counts as
            // pressed.
            if (map.Name.ToLower() == Mapping.ToLower())
                Output = Output || map.IsPressed;
        }
        return Output;
    }

    /// <summary>
    /// Was the action just pressed? Similar to Input.GetKeyDown
    /// </summary>
    public static bool GetButtonDown(string Mapping)
    {
        bool Output = false;
        foreach (InputMap map in InputMaps)
        {
            // This is the same OR over maps with that name, using each map's key-down state.
            if (map.Name.ToLower() == Mapping.ToLower())
                Output = Output || map.IsDown;
        }
        return Output;
    }
    /// <summary>
    /// Is the action being released right now? Similar to Input.GetKeyUp
    /// </summary>
    public static bool GetButtonUp(string Mapping)
    {
        bool Output = false;
        foreach (InputMap map in InputMaps)
        {
            // This is the same OR over maps with that name, using each map's key-up state.
            if (map.Name.ToLower() == Mapping.ToLower())
                Output = Output || map.IsReleased;
        }
        return Output;
    }
    
    [Serializable]
    public class InputAxis
    {
        public string Name;
        public KeyCode Positive;
        public KeyCode Negative;
        public string UnityAxis;

        /// <summary>
        /// returns the Unity axis value, or -1 or 1 based on key pressed
        /// </summary>
        public float Value
        {
            get
            {
                // A non-zero Unity axis wins. Otherwise the keys give 1 or -1, and when both keys
                // are held Positive wins.
                if (!string.IsNullOrEmpty(UnityAxis))
                {
                    float value = Input.GetAxis(UnityAxis);
                    if (value != 0)
                        return value;
                }
                if (Input.GetKey(Positive))
                    return 1;
                else if (Input.GetKey(Negative))
                    return -1;
                return 0;
            }
        }
    }
    [Serializable]
    public class InputMap
    {
        public string Name;
        public KeyCode keyCode;
        public string UnityAxis;

        /// <summary>
        /// Is this action being pressed? Similar to Input.GetKey
        /// </summary>
        public bool IsPressed
        {
            get
            {
                bool Out = false;
                // KeyCode.None and an empty UnityAxis are skipped, so a map with neither set
                // reports false.
                if (keyCode != KeyCode.None)
                    Out |= Input.GetKey(keyCode);
                if (!string.IsNullOrEmpty(UnityAxis))
                    Out |= Input.GetButton(UnityAxis);
                return Out;
            }
        }
        /// <summary>
        /// Was the action just pressed? Similar to Input.GetKeyDown
        /// </summary>
        public bool IsDown
        {
            get
            {
                bool Out = false;
                if (keyCode != KeyCode.None)
                    Out |= Input.GetKeyDown(keyCode);                    
                if (!string.IsNullOrEmpty(UnityAxis))
                    Out |= Input.GetButtonDown(UnityAxis);
                return Out;
            }
        }
        /// <summary>
        /// Is the action being released right now? Similar to Input.GetKeyUp
        /// </summary>
        public bool IsReleased
        {
            get
            {
                bool Out = false;
                if (keyCode != KeyCode.None)
                    Out |= Input.GetKeyUp(keyCode);
                if (!string.IsNullOrEmpty(UnityAxis))
                    Out |= Input.GetButtonUp(UnityAxis);
                return Out;
            }
        }
    }

    /// <summary>
    /// Inside RInput this nested delegate hides System.EventHandler&lt;T&gt;, so both events pass a
    /// UnityEngine.Object sender.
    /// </summary>
    public delegate void EventHandler<TEventArgs>(UnityEngine.Object sender, TEventArgs e);
    
}
