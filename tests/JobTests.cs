/*
 * Plays the game through the Scene helper, which turns text commands such as type, click, connect,
 * hold, look, key, slide and frames into input and frames, then checks players, networking,
 * health, UI, sounds and saved settings. Most combat tests use Round, where Alice hosts, Bob
 * connects and the round starts, so Alice is the local player shooting at Bob. xUnit makes a new
 * JobTests for each test, so each test starts with its own Scene. Player and Me find players by
 * name or through the client manager's local player.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FishNet;
using FishNet.Transporting.UTP;
using TMPro;
using UnityEngine;
using Xunit;

// The engine stand-in and the game hold their state in statics, as Unity does: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job run from the example's scene with its own commands.
public class JobTests
{
    Scene scene = new Scene();

    /// <summary>
    /// Scene.Run returns an empty string when a command succeeds and a message when it does not,
    /// such as "host is not shown", so a bad command fails the test at that command and shows its
    /// message in the assertion.
    /// </summary>
    void Run(params string[] commands)
    {
        foreach (var c in commands) Assert.Equal("", scene.Run(c));
    }
    /// <summary>
    /// Single throws when no player or more than one player has the name, so each lookup also
    /// checks that the name was spawned exactly once.
    /// </summary>
    static PLAYER_PlayerScript Player(string name) => Scene.Players().Single(p => p.Name.Value == name);
    PLAYER_PlayerScript Me => CLIENT_ClientManager.Instance.pls;
    float BobHealth => Player("Bob").escr.health.Value;
    /// <summary>
    /// Lobby commands go between Bob connecting and the start click, so Round("click weapon 0 1")
    /// runs: type name Alice, click host, connect Bob, click weapon 0 1, click start.
    /// </summary>
    void Round(params string[] lobby) => Run(new[] { "type name Alice", "click host", "connect Bob" }.Concat(lobby).Append("click start").ToArray());

    [Fact]
    public void PanelSignsInAndOffersAGuestName()
    {
        Assert.False(scene.cover.activeSelf);
        Assert.Matches("^guest-[0-9]+$", scene.fields["name"].text);
    }

    [Fact]
    public void HostShowsTheJoinCodeAndSpawnsThePlayerOnce()
    {
        Run("type name Alice", "click host");
        Assert.Matches("^[A-Z0-9]{6}$", scene.codeDisplay.text);
        Assert.True(scene.codeDisplayParent.activeSelf);
        Assert.False(scene.networkPanel.activeSelf);
        Assert.True(Player("Alice").IsOwner);

        // Invoking the listener directly gets past Scene.Run's visibility check; Single then shows
        // that a second host click spawned no second player, while Run refuses the click because
        // the network panel is now hidden.
        scene.buttons["host"].onClick.Invoke();
        Scene.Players().Single();
        Assert.Equal("host is not shown", scene.Run("click host"));
    }

    [Fact]
    public void JoinStartsTheClientOnlyWithAHostsCode()
    {
        // All three commands return an empty string even though neither join succeeds; the failure
        // shows only in the client not having started and the panel still showing.
        Run("click join", "type code NOPE42", "click join"); // no code, then one that no host gave: the buttons come back
        Assert.False(InstanceFinder.NetworkManager.ClientManager.Started);
        Assert.True(scene.networkPanel.activeSelf);

        Run("click host");
        // A second Scene joins with the code shown in the first, and the assertion checks the
        // connection type that the transport's relay data holds once the client has started.
        var again = new Scene();
        again.Run("type code " + scene.codeDisplay.text);
        again.Run("click join");
        Assert.True(InstanceFinder.NetworkManager.ClientManager.Started);
        Assert.Equal("dtls", InstanceFinder.NetworkManager.GetComponent<FishyUnityTransport>().relayServerData.ConnectionType);
    }

    [Fact]
    public void CodeButtonTogglesTheObfuscator()
    {
        Run("click host", "click code");
        Assert.False(scene.codeObfuscator.activeSelf);
        Run("click code");
        Assert.True(scene.codeObfuscator.activeSelf);
    }

    [Fact]
    public void LobbyRegistersPlayersWithTheirGuns()
    {
        Assert.False(scene.clientManager.weaponSelectScreen.activeSelf);
        Run("type name Alice", "click host", "connect Bob");
        Assert.Equal(2, SERVER_GameManagementScript.Instance.N_Players.Count);
        Assert.Equal("Bob", Player("Bob").nametag.text);
        Assert.Equal("Rifle(Clone)", Player("Bob").weapon0.name);
        Assert.Equal("Pistol(Clone)", Player("Bob").weapon1.name);
        Assert.Equal(Me.UI_physObjs, Me.weapon0.transform.parent);
        Assert.Same(Me, Me.weapon1.source);
        Assert.True(scene.clientManager.weaponSelectScreen.activeSelf);
    }

    [Fact]
    public void WeaponSelectSwapsTheSlotsGunAndIgnoresUnknownIDs()
    {
        Run("click host", "click weapon 0 3");
        Assert.Equal("Shotgun(Clone)", Me.weapon0.name);
        Me.setWeapon_RPC(1, 4);
        Me.setWeapon_RPC(1, -1);
        Assert.Equal(1, Me.weapon1ID.Value);
        Me.setWeapon_RPC(1, 2);
        Assert.Equal("BurstGun(Clone)", Me.weapon1.name);
    }

    [Fact]
    public void StartPlaysTheRound()
    {
        // ServerManager.StartConnection is called directly without a host, so the round starts
        // with Bob and Carol and no local player.
        var server = new Scene(); // a dedicated server has no local player
        InstanceFinder.ServerManager.StartConnection();
        server.Run("connect Bob");
        server.Run("connect Carol");
        // Debug.LogError writes to Console.Error, and PlayerLoop.Send catches exceptions thrown by
        // messages and logs them there, so capturing stderr for two frames catches any exception
        // from Start, FixedUpdate, Update or LateUpdate.
        var (errors, stderr) = (new StringWriter(), Console.Error);
        Console.SetError(errors);
        server.gameManager.S_StartGame();
        server.Frames(2);
        // Stderr is put back before the assertion, so a failure here does not leave later tests
        // writing into this buffer.
        Console.SetError(stderr);
        Assert.Equal("", errors.ToString());

        scene = new Scene();
        Round();
        Assert.Equal(SERVER_GameManagementScript.GameState.PLAY, SERVER_GameManagementScript.Instance.currentGameState.Value);
        Assert.True(Me.isGameStarted && Player("Bob").isGameStarted);
        Assert.True(Me._camera.gameObject.activeSelf);
        Assert.False(Player("Bob")._camera.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(scene.clientManager.weaponSelectScreen.activeSelf);
        Assert.Equal(1f, Me.UIhealthBar.value);
    }

    [Fact]
    public void WalkingAndJumping()
    {
        Round();
        Run("hold w 20");
        Assert.InRange(Me.transform.position.z, 1f, 3f);
        Assert.InRange(Me.transform.position.x, -0.01f, 0.01f);
        // Turning the view by 30 first makes the next forward walk gain x, where the first walk
        // kept x near 0.
        Run("look 30 0", "hold w 20");
        Assert.True(Me.transform.position.x > 0.5f);
        Run("hold space 5");
        Assert.True(Me.transform.position.y > 1.5f);
        // With CharacterController's default height of 2, a fall stops where a downward ray from
        // the centre meets a box one unit below, so the player settles just above the floor's top
        // and counts as grounded.
        Run("frames 60");
        Assert.InRange(Me.transform.position.y, 1f, 1.2f);
        Assert.True(Me.isGrounded());
    }

    [Fact]
    public void LookingTurnsAndClampsThePitch()
    {
        Round();
        Run("look 10 -5");
        // Rotation holds pitch in x and yaw in y; vectors are compared through ToString, so they
        // need only match as far as that formatting shows.
        Assert.Equal(new Vector2(15, 30).ToString(), Me.rotation.ToString());
        Assert.Equal(Quaternion.Euler(new Vector3(15, 0, 0)) * Vector3.forward + "", Me._camera.localRotation * Vector3.forward + "");
        // Looking by -100 raises pitch and by 100 lowers it, and in both cases the pitch stops at
        // 85 degrees either way.
        Run("look 0 -100");
        Assert.Equal(85f, Me.rotation.x);
        Run("look 0 100");
        Assert.Equal(-85f, Me.rotation.x);
    }

    [Fact]
    public void KeysOneAndTwoSwitchTheHeldGun()
    {
        Round();
        // A spread is set on the first gun before switching, to check that the gun now held keeps
        // most of it instead of starting from zero.
        Me.weapon0.spread = new Vector2(1, 2);
        Run("key 2");
        Assert.Same(Me.weapon1, Me.weapon());
        Assert.False(Me.weapon0.gameObject.activeSelf);
        Assert.True(Me.weapon1.spread.x > 0.9f && Me.weapon1.spread.y > 1.8f); // kept, then easing back
        Run("key 1");
        Assert.Same(Me.weapon0, Me.weapon());
    }

    [Fact]
    public void FullAutoFiresWhileHeldAndTracersFade()
    {
        Round();
        Run("hold mouse0 30");
        // Shots five ticks apart give six in 30 held frames; at 15 each, Bob's 100 health drops by
        // 90 to 10.
        Assert.Equal(10f, BobHealth); // six headshots, five ticks apart
        Assert.Equal(1f, scene.hitMarker.currentOpacity);
        // Six shots, each with one shot sound and one hit sound, make 12 clips.
        Assert.Equal(12, Me.PlayerAudioSource.played.Count); // a shot and a hit sound each
        Assert.NotEmpty(UnityEngine.Object.FindObjectsByType<CLIENT_PRJ_Bullet>(FindObjectsSortMode.None));
        // Spread drifts negative while firing and returns above -0.1 after 30 idle frames.
        Assert.True(((WEAPON_BasicGun)Me.weapon0).spreadLerp.x < 0);
        Run("frames 30");
        Assert.Empty(UnityEngine.Object.FindObjectsByType<CLIENT_PRJ_Bullet>(FindObjectsSortMode.None));
        Assert.True(((WEAPON_BasicGun)Me.weapon0).spreadLerp.x > -0.1f);
    }

    [Fact]
    public void SemiAutoFiresOncePerPressBehindTheCooldown()
    {
        Round("click weapon 0 1");
        Run("hold mouse0 30");
        // Holding fires only once: 100 - 15 = 85. The second press inside the cooldown is dropped,
        // so two presses add one hit, giving 70.
        Assert.Equal(85f, BobHealth);
        Run("key mouse0", "key mouse0");
        Assert.Equal(70f, BobHealth); // the second press came inside the cooldown
    }

    [Fact]
    public void HeadAndBodyDamageDiffer()
    {
        Round("click weapon 0 1");
        Run("key mouse0");
        Assert.Equal(85f, BobHealth);
        Assert.Equal(1, Player("Bob").escr.headshotParticles.plays);
        // Looking down by 1 moves the aim from the head to the body, which takes 10 instead of 15
        // (85 to 75), and the headshot particles stay at one play.
        Run("look 0 -1", "frames 10", "key mouse0");
        Assert.Equal(75f, BobHealth);
        Assert.Equal(1, Player("Bob").escr.headshotParticles.plays);

        // The crate sits on the hitbox layer with the default size of 1, so its box spans z 4.5 to
        // 5.5 and y 1 to 2; Bob still loses 10 to another body shot.
        var crate = new GameObject("Crate") { layer = Scene.HitboxLayer }; // at the scene root, with no parent
        crate.AddComponent<Collider>().transform.position = new Vector3(0, 1.5f, 5);
        Run("frames 10", "key mouse0");
        Assert.Equal(65f, BobHealth);
    }

    [Fact]
    public void BurstFiresItsLengthFourTicksApart()
    {
        Round("click weapon 0 2");
        Assert.Empty(Me.PlayerAudioSource.played); // not fired before a press
        // A burst's first shot lands within one frame (85), the second four ticks later (70), and
        // after the burst Bob is at 55, so one burst is three shots of 15.
        Run("key mouse0", "frames 1");
        Assert.Equal(85f, BobHealth);
        Run("frames 3");
        Assert.Equal(85f, BobHealth);
        Run("frames 1");
        Assert.Equal(70f, BobHealth);
        Run("frames 30");
        Assert.Equal(55f, BobHealth);
    }

    [Fact]
    public void ShotgunFiresItsPelletsWithOneSound()
    {
        Round("click weapon 0 3");
        Run("key mouse0");
        // Eight pellet bullets exist after one press, but the sound list holds exactly one clip
        // named Shotgun shot.
        Assert.Equal(8, UnityEngine.Object.FindObjectsByType<CLIENT_PRJ_Bullet>(FindObjectsSortMode.None).Length);
        Assert.Equal(1, Me.PlayerAudioSource.played.Count(c => c.name == "Shotgun shot"));
    }

    [Fact]
    public void DamageShowsAndDeathRespawnsAtFullHealth()
    {
        Round();
        // Moved to z 12, Bob still takes 15 from one shot, and his damage indicator falls by 0.05
        // across five frames, from 0.15 to 0.10.
        Player("Bob").transform.position = new Vector3(0, 1, 12);
        Run("key mouse0");
        Assert.Equal(85f, BobHealth);
        Assert.Equal(0.15f, Player("Bob").currentDamageIndicatorStrength, 2);
        Run("frames 5");
        Assert.Equal(0.10f, Player("Bob").currentDamageIndicatorStrength, 2);

        // 50 damage applied directly to Alice shows on her health bar after one frame as 0.5, half
        // of 100.
        Me.escr.S_Damage(50, Player("Bob").escr);
        Run("frames 1");
        Assert.Equal(0.5f, Me.UIhealthBar.value);
        Assert.True(scene.clientManager.currentDamageIndicatorImage.color.a > 0.4f);

        // At 15 health, one 15-damage shot kills Bob, who comes back at (0, 1, 10) with full
        // health of 100.
        Player("Bob").escr.SetHealth(15);
        Run("frames 5", "key mouse0");
        Assert.Equal(new Vector3(0, 1, 10).ToString(), Player("Bob").transform.position.ToString());
        Assert.Equal(100f, BobHealth);
    }

    [Fact]
    public void NametagHidesBehindTheWall()
    {
        Round();
        // The nametag turns to match the local camera's rotation; strafing right for a while puts
        // the wall between them, which hides both the nametag and the health bar.
        Run("frames 1");
        Assert.True(Player("Bob").nametag.gameObject.activeSelf);
        Assert.Equal(Me._camera.rotation.ToString(), Player("Bob").nametag.transform.rotation.ToString());
        Run("hold d 40");
        Assert.False(Player("Bob").nametag.gameObject.activeSelf);
        Assert.False(Player("Bob").healthBar.activeSelf);
    }

    [Fact]
    public void SettingsMenuLoadsSavesAndFreesTheCursor()
    {
        // The stub's GetFloat gives 0 for a missing key, so reading 1 means the scene's setup has
        // already saved a default sensitivity.
        Assert.Equal(1f, PlayerPrefs.GetFloat("xSens")); // first launch
        Round();
        Run("key escape");
        Assert.True(scene.clientManager.settingsMenu.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // The points shown, where slider 0 gives 0.1, 0.5 gives 1 and 1 gives 10, fit a scale on
        // which each half of the slider multiplies sensitivity by ten.
        Assert.Equal(0.5f, scene.sliders["xsens"]._slider.value);
        Run("slide xsens 1", "key escape");
        Assert.False(scene.clientManager.settingsMenu.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(10f, PlayerPrefs.GetFloat("xSens"), 3);
        Assert.Equal(10f, CLIENT_ClientManager.Settings.cv_xSens, 3);

        // Unlocking the cursor by hand and clicking with the menu closed checks that a click locks
        // it again.
        Cursor.lockState = CursorLockMode.None;
        Run("key mouse0");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void SensitivitySliderAndTextFollowEachOther()
    {
        Round();
        Run("key escape", "slide xsens 0");
        Assert.Equal("0.1", scene.fields["xsens"].text);
        Run("type xsens 10");
        Assert.Equal(10f, scene.sliders["xsens"].Value);
        Assert.Equal(1f, scene.sliders["xsens"]._slider.value);
        // Text that is not a number is rejected, and the field goes back to the last value, 10.
        Run("type xsens fast");
        Assert.Equal("10", scene.fields["xsens"].text);
    }

    [Fact]
    public void HitMarkerSpreadsThenClosesAndFades()
    {
        // Pressing p shows the hit marker without a round; the third of its four marks starts
        // beyond -4 on both axes and fully opaque, then after 100 frames rests at -2 and has faded
        // below half.
        Run("key p");
        Assert.Equal(4, scene.hitMarker.backwardsHitMarkerTransform.Count);
        var mark = scene.hitMarker.backwardsHitMarkerTransform[2];
        Assert.True(mark.localPosition.x < -4 && mark.localPosition.y < -4);
        Assert.Equal(1f, mark.GetComponent<UnityEngine.UI.Image>().color.a, 2);
        Run("frames 100");
        Assert.Equal(-2f, mark.localPosition.x);
        Assert.True(mark.GetComponent<UnityEngine.UI.Image>().color.a < 0.5f);
    }

    [Fact]
    public void LeavingRemovesThePlayer()
    {
        Round();
        var gun = Player("Bob").weapon0;
        Run("disconnect Bob");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Me._camera.gameObject.activeSelf);
        Assert.Single(SERVER_GameManagementScript.Instance.N_Players);
        Assert.Single(Scene.Players());
        // The reference to the gun is kept, but Unity's Object equality makes a destroyed object
        // equal null, so this checks that the gun was destroyed.
        Assert.True(gun == null);
    }

    [Fact]
    public void ControlBitsRoundTrip()
    {
        Run("click host");
        var bits = new bool[32];
        // Bits 0, 4, 9 and 31 pack into 1 + 16 + 512 + 2147483648 = 2147484177; 1u << 31 stays
        // unsigned where 1 << 31 would be a negative int.
        bits[0] = bits[4] = bits[9] = bits[31] = true;
        // SendControls is not public, so it is called through reflection.
        typeof(PLAYER_PlayerScript).GetMethod("SendControls", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Me, new object[] { bits });
        Assert.Equal(1u | 1 << 4 | 1 << 9 | 1u << 31, Me.controls);
        Assert.Equal(bits, Helpers.DeserializeUint(Me.controls));
    }

    [Fact]
    public void SingleComponentCalls()
    {
        var settings = CLIENT_ClientManager.Settings;
        // ChangeSettings saves straight to PlayerPrefs; the fov and skin lookups then give
        // defaults of 1 and "baseString".
        settings.ChangeSettings("volume", 0.25f);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("volume"));
        Assert.Equal(1, settings.i_getValue("fov"));
        Assert.Equal("baseString", settings.S_getValue("skin"));

        var dropdowns = new GameObject("Dropdowns");
        var sample = dropdowns.AddComponent<DropdownSample>();
        var (text, plain, withPlaceholder) = (dropdowns.AddComponent<TextMeshProUGUI>(), dropdowns.AddComponent<TMP_Dropdown>(), new GameObject().AddComponent<TMP_Dropdown>());
        // The sample's fields are not public, so reflection wires in the text and the two
        // dropdowns.
        foreach (var (field, value) in new (string, object)[] { ("text", text), ("dropdownWithoutPlaceholder", plain), ("dropdownWithPlaceholder", withPlaceholder) })
            typeof(DropdownSample).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sample, value);
        (plain.value, withPlaceholder.value) = (2, -1);
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
        withPlaceholder.value = 1;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 1", text.text);

        // MonoBehaviour.print goes through Debug.Log to Console.Out, so capturing stdout for two
        // frames finds the script's text twice; splitting gives one more piece than the number of
        // matches.
        new GameObject("Test").AddComponent<testingScript>();
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        scene.Frames(2);
        Console.SetOut(console);
        Assert.Equal(2, log.ToString().Split("abababababalaba").Length - 1);
    }
}
