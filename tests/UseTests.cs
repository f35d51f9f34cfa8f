/*
 * Checks the use-interaction components: a toggle lever, a cooldown switch and a trigger that only
 * the player fires, all reached by moving the player with held keys. xUnit makes a new instance
 * for each test, so the constructor lays out a fresh scene every time. The lever sits at x 0.5,
 * the switch at x 5 and the doorway at x 8, and their events update the fields the tests assert
 * on.
 */
using UnityEngine;
using Xunit;

public class UseTests : GameScene
{
    Simple2dPlatformController player;
    UseToggle lever;
    UseCooldown button;
    /// <summary>
    /// Stays null until the lever first raises OnToggle, then holds the last value it sent.
    /// </summary>
    bool? lava;
    int opened, closed, reached;

    public UseTests()
    {
        EngineLoop.LoadScene(() =>
        {
            Controls();
            Ground();
            lever = Add<UseToggle>(Make("Lever", 0.5f, 0.5f, Useable));
            Box(lever.gameObject, 0.5f, 1);
            Add<Animator>(lever.gameObject);
            lever.OnToggle.AddListener(on => lava = on);
            button = Add<UseCooldown>(Make("Switch", 5, 0.5f, Useable), c => c.CooldownTime = 1);
            Box(button.gameObject, 0.5f, 1);
            Add<Animator>(button.gameObject);
            button.OnUse.AddListener(() => opened++);
            button.OnCooldownExpired.AddListener(() => closed++);
            var doorway = Add<OnPlayerTrigger>(Make("Doorway", 8, 0.5f, 2));
            Box(doorway.gameObject, 1, 1, true);
            doorway.OnTriggerEnter.AddListener(() => reached++);
            player = Player();
            Add<PlayerUse>(player.gameObject, u => u.UseableLayers = 1 << Useable);
        });
        Run(0.1f);
    }

    [Fact]
    public void UseTogglesWhatIsInReach()
    {
        Hold(KeyCode.E, 0.04f);
        Assert.True(lever.IsOn);
        Assert.True(lever.GetComponent<Animator>().GetBool("On"));
        Assert.True(lava);
        Run(0.04f);
        Hold(KeyCode.E, 0.04f);
        Assert.False(lava);
        Hold(KeyCode.RightArrow, 0.6f);
        // After 0.6 seconds of running right, the player is past x 2: out of the lever's reach and
        // short of the switch, so this press changes nothing.
        Hold(KeyCode.E, 0.04f);
        Assert.True(player.transform.position.x > 2, player.transform.position.ToString());
        Assert.False(lever.IsOn);
        Assert.Equal(0, opened);
    }

    [Fact]
    public void CooldownSwitchIgnoresUseUntilItExpires()
    {
        Hold(KeyCode.RightArrow, 1);
        Assert.InRange(player.transform.position.x, 4.2f, 5.8f);
        Hold(KeyCode.E, 0.04f);
        Assert.False(button.GetComponent<Animator>().GetBool("On"));
        Run(0.5f);
        // This press comes half-way through the one-second cooldown and is ignored, so after
        // another half second one use and one expiry have fired.
        Hold(KeyCode.E, 0.04f);
        Run(0.5f);
        Assert.Equal((1, 1), (opened, closed));
        Assert.True(button.GetComponent<Animator>().GetBool("On"));
        // Disabling and re-enabling the switch must not raise OnCooldownExpired again.
        button.enabled = false;
        button.enabled = true;
        Assert.Equal(1, closed);
    }

    [Fact]
    public void TriggerFiresForThePlayerOnly()
    {
        var crate = Make("Crate", 8, 3);
        Box(crate, 1, 1);
        // A crate falling onto the doorway must not fire it; only the player walking in does.
        Add<Rigidbody2D>(crate).velocity = new Vector2(0, -5);
        Run(0.5f);
        Assert.Equal(0, reached);
        Hold(KeyCode.RightArrow, 2);
        Assert.Equal(1, reached);
    }
}
