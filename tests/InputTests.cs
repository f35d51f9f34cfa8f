/*
 * Checks RInput through a small UI menu and through direct calls. Menu builds an event system with
 * RInputEventsSystem and two binding rows: Jump, and the positive Horizontal key. Jump is selected
 * first, and down moves the selection to Horizontal. Each row's CustomBindings writes its label
 * text and starts rebinding when its button is clicked. The tests cover rebinding by keypress,
 * plain-word key labels per platform, how several entries with one name combine, cancelling and
 * stopping a listen, and saving, loading and restoring bindings.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InputTests : GameScene
{
    RInput input;
    Text jump, right;
    EventSystem events;

    void Menu()
    {
        EngineLoop.LoadScene(() =>
        {
            input = Controls();
            var system = Make("EventSystem");
            events = Add<EventSystem>(system);
            Add<RInputEventsSystem>(system);
            jump = Row("Jump", false, true, out var jumpButton);
            right = Row("Horizontal", true, true, out var rightButton);
            jumpButton.selectOnDown = rightButton;
            events.firstSelectedGameObject = jumpButton.gameObject;
        });
        Run(0.6f);
    }

    Text Row(string mapping, bool axis, bool positive, out Button button)
    {
        var g = Make(mapping);
        button = Add<Button>(g);
        var text = Add<Text>(g);
        var binding = Add<CustomBindings>(g, b => { b.MappingName = mapping; b.IsAxis = axis; b.PositiveAxis = positive; });
        // The label shows whatever CustomBindings reports, so the Text is how the tests read the
        // current binding.
        binding.OnTextUpdate.AddListener(s => text.text = s);
        button.onClick.AddListener(binding.ChangeThisBinding);
        return text;
    }

    [Fact]
    public void MenuRebindsTheSelectedBindingToTheNextKey()
    {
        Menu();
        Assert.Equal("Space", jump.text);
        // Two frames of down arrow move the selection from Jump to Horizontal.
        Hold(KeyCode.DownArrow, 0.04f);
        Assert.Equal("Horizontal", events.currentSelectedGameObject.name);
        // Return is the Submit key from Controls, so pressing it clicks the selected row, which
        // starts listening for its new key.
        Hold(KeyCode.Return, 0.04f);
        Run(0.1f);
        // The next key pressed becomes the positive Horizontal key, and its label gains a space:
        // Keypad5 becomes Keypad 5.
        Hold(KeyCode.Keypad5, 0.04f);
        Assert.Equal("Keypad 5", right.text);
        Assert.Equal(KeyCode.Keypad5, RInput.GetAxisLabel("Horizontal", true, 0));
    }

    [Theory]
    [InlineData("Alpha1", RuntimePlatform.LinuxEditor, "1")]
    [InlineData("UpArrow", RuntimePlatform.LinuxEditor, "Up Arrow")]
    [InlineData("LeftApple", RuntimePlatform.OSXEditor, "Left Apple Key")]
    [InlineData("LeftApple", RuntimePlatform.WindowsEditor, "Left Windows Key")]
    [InlineData("RightApple", RuntimePlatform.LinuxEditor, "Right OS Key")]
    [InlineData("Space", RuntimePlatform.LinuxEditor, "Space")]
    public void LabelsAreInPlainWords(string code, RuntimePlatform platform, string label)
    {
        var saved = Application.platform;
        // Labels depend on the platform: LeftApple reads as Left Apple Key on macOS and as Left
        // Windows Key on Windows. The saved platform is put back afterwards for later cases.
        Application.platform = platform;
        Assert.Equal(label, new GameObject().AddComponent<CustomBindings>().ConvertCodeToEnglish(code));
        Application.platform = saved;
    }

    [Fact]
    public void MapsOfOneNameAddUpAndUnityAxesComeBeforeKeys()
    {
        EngineLoop.LoadScene(() => input = Controls());
        // A second Jump map on W and a second Horizontal axis on D and A join the entries from
        // Controls.
        input._InputMaps.Add(new RInput.InputMap { Name = "Jump", keyCode = KeyCode.W });
        input._InputAxes.Add(new RInput.InputAxis { Name = "Horizontal", Positive = KeyCode.D, Negative = KeyCode.A });
        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.A, true);
        Run(0.02f);
        // The lookup ignores case, so jump finds Jump. One frame has run, so the W press also
        // counts as just pressed.
        Assert.True(RInput.GetButton("jump"));
        Assert.True(RInput.GetButtonDown("Jump"));
        Assert.Equal(-1, RInput.GetAxis("Horizontal"));
        // With the engine axis at 0.5, that value is returned even though RightArrow and A are
        // both held.
        Input.SetAxis("Horizontal", 0.5f);
        Input.SetKey(KeyCode.RightArrow, true);
        Assert.Equal(0.5f, RInput.GetAxis("Horizontal"));
        Input.SetAxis("Horizontal", 0);
        // With the engine axis at 0, the first entry's RightArrow gives 1. A is still held on the
        // second entry, yet the result is 1, not a sum of 0.
        Assert.Equal(1, RInput.GetAxis("Horizontal"));
    }

    [Fact]
    public void CancelCooldownAndStopEndListeningWithoutRebinding()
    {
        EngineLoop.LoadScene(() => { input = Controls(); Add<RInputEventsSystem>(Make("Events")); });
        // Escape cancels this listen. The K pressed right after a new listen starts is not taken,
        // so Jump stays on Space.
        input.BeginListenForKeyPress("Jump", 0, false, false);
        Run(0.1f);
        Hold(KeyCode.Escape, 0.04f);
        input.BeginListenForKeyPress("Jump", 0, false, false);
        Hold(KeyCode.K, 0.04f);
        Assert.Equal(KeyCode.Space, RInput.GetMappingLabel("Jump", 0));
        // After 0.3 s a listen starts again, and StopListening ends it, so K again changes
        // nothing.
        Run(0.3f);
        input.BeginListenForKeyPress("Jump", 0, false, false);
        Run(0.1f);
        input.StopListening();
        Hold(KeyCode.K, 0.04f);
        Assert.Equal(KeyCode.Space, RInput.GetMappingLabel("Jump", 0));
        Assert.Contains("Keybinding Cooldown finished", Support.Logs);
    }

    [Fact]
    public void BindingsAreSavedLoadedAndRestored()
    {
        Menu();
        jump.transform.GetComponent<CustomBindings>().ChangeThisBinding();
        Run(0.1f);
        Hold(KeyCode.J, 0.04f);
        // The saved prefs survive RestoreDefaults, which brings back Space until LoadFromSettings
        // reapplies J.
        input.SaveToSettings();
        input.RestoreDefaults();
        Assert.Equal("Space", jump.text);
        input.LoadFromSettings();
        Assert.Equal("J", jump.text);
        // Once J is made the default, RestoreDefaults keeps it.
        input.TransferCurrentToDefault();
        input.RestoreDefaults();
        Assert.Equal(KeyCode.J, RInput.GetMappingLabel("Jump", 0));
    }
}
