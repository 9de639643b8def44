// The start: does for this game what Unity does. It loads the scene (built here with the fields that the
// scene and prefabs hold), runs the frame loop, and passes the keyboard and mouse, from typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FishNet;
using FishNet.Managing;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.Tugboat;
using FishNet.Transporting.UTP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds one running game from code and drives it: the constructor assembles the hierarchy and
/// wires its references, Run turns each command into input or calls and then advances frames, and
/// State reads a snapshot back from the live objects.
/// </summary>
public class Scene
{
    /// <summary>
    /// Layer of the player hitboxes; the client's universalMask is built from it as 1 &lt;&lt; 6 =
    /// 64, so that mask holds this layer alone.
    /// </summary>
    public const int HitboxLayer = 6;

    public GameObject networkPanel, cover, codeDisplayParent, codeObfuscator;
    public TextMeshProUGUI codeDisplay;
    public CLIENT_ClientManager clientManager;
    public CLIENT_HitMarkerScript hitMarker;
    public SERVER_GameManagementScript gameManager;
    /// <summary>
    /// These are filled while building and keyed by the names the commands use: click looks up
    /// buttons, type looks up fields and slide looks up sliders.
    /// </summary>
    public readonly Dictionary<string, Button> buttons = new();
    public readonly Dictionary<string, TMP_InputField> fields = new();
    public readonly Dictionary<string, CLIENT_SliderHelperScript> sliders = new();

    public Scene()
    {
        // A new play session: an empty engine, and the game's statics unset.
        PlayerLoop.Reset();
        // Clears every static field in the game's assembly that is neither readonly nor const, so
        // singletons such as SERVER_GameManagementScript.Instance from an earlier Scene don't
        // carry over; open generic types are skipped because their statics can't be set.
        foreach (var f in typeof(PLAYER_PlayerScript).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                     .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, null);

        var scene = new GameObject("Scene");
        // The root stays inactive while it is assembled. Under Unity's rule that inactive objects
        // don't wake, no component starts before every reference below is set.
        scene.SetActive(false);
        var prefabs = Make("Prefabs", null).transform; // templates stay inactive; only their copies run
        prefabs.gameObject.SetActive(false);

        var network = Make("NetworkManager", scene.transform);
        var networkManager = network.AddComponent<NetworkManager>();
        network.AddComponent<NETWORK_networkManagerScript>();
        // The transports sit on the manager's own object because TransportManager.GetTransport
        // finds them there with GetComponent.
        network.AddComponent<Tugboat>();
        network.AddComponent<FishyUnityTransport>();
        network.AddComponent<Multipass>();
        // ServerManager.SpawnPlayer instantiates this template for every connection: once for the
        // host's own client and once for each connect command.
        networkManager.playerPrefab = Player(prefabs);
        // Players take the spawn points in turn: the first at (0, 1, 0), the second at (0, 1, 10),
        // and the third back at the first.
        networkManager.spawnPoints.Add(Make("SpawnPoint1", scene.transform, new Vector3(0, 1, 0)).transform);
        networkManager.spawnPoints.Add(Make("SpawnPoint2", scene.transform, new Vector3(0, 1, 10)).transform);

        var game = Make("GameManager", scene.transform);
        gameManager = game.AddComponent<SERVER_GameManagementScript>();
        game.AddComponent<SERVER_settingsScript>();

        var client = Make("ClientManager", scene.transform);
        var settings = client.AddComponent<CLIENT_ClientSettingsScript>();
        clientManager = client.AddComponent<CLIENT_ClientManager>();
        clientManager.universalMask = 1 << HitboxLayer;
        clientManager.currentDamageIndicatorImage = Make("DamageIndicator", scene.transform).AddComponent<Image>();
        var bullet = Make("Bullet", prefabs);
        bullet.AddComponent<CLIENT_PRJ_Bullet>().lr = bullet.AddComponent<LineRenderer>();
        // Order matters here, because a gun's index in gunsList is the ID the weapon buttons use:
        // Rifle is 0, Pistol 1, BurstGun 2 and Shotgun 3.
        clientManager.gunsList.Add(Gun<WEAPON_BasicGun>("Rifle", prefabs, bullet, true, 5));
        clientManager.gunsList.Add(Gun<WEAPON_BasicGun>("Pistol", prefabs, bullet, false, 10));
        var burst = Gun<WEAPON_GunAlternateModesScript>("BurstGun", prefabs, bullet, false, 20);
        burst.burstFireSettings = new BurstFire { enabled = true, burstLength = 3, burstDelayBetweenBullets = 4 };
        clientManager.gunsList.Add(burst);
        var shotgun = Gun<WEAPON_ShotgunScript>("Shotgun", prefabs, bullet, false, 25);
        shotgun.bulletCount = 8;
        shotgun.inaccuracy = 4;
        clientManager.gunsList.Add(shotgun);

        clientManager.weaponSelectScreen = Make("WeaponSelect", scene.transform);
        // There is one button per slot and gun, 2 × 4 = 8 in all. Each is named like "weapon 1 3"
        // for slot 1's Shotgun, and the click command rejoins its words to find that name.
        for (int slot = 0; slot < 2; slot++)
            for (int id = 0; id < clientManager.gunsList.Count; id++)
            {
                var select = Make("Weapon", clientManager.weaponSelectScreen.transform).AddComponent<CLIENT_WeaponSelectionScript>();
                (select.slot, select.ID) = (slot, id);
                Button($"weapon {slot} {id}", select.gameObject).onClick.AddListener(select.whenClicked);
            }
        // The start button is a child of the weapon select screen, so click refuses it whenever
        // that screen is hidden.
        Button("start", Make("Start", clientManager.weaponSelectScreen.transform)).onClick.AddListener(gameManager.S_StartGame);

        clientManager.settingsMenu = Make("Settings", scene.transform);
        // The menu starts hidden. The slide command still reaches its sliders, since unlike click
        // it doesn't check whether they are shown.
        clientManager.settingsMenu.SetActive(false);
        settings.ss_xSens = Slider("xsens", clientManager.settingsMenu.transform);
        settings.ss_ySens = Slider("ysens", clientManager.settingsMenu.transform);

        networkPanel = Make("NetworkPanel", scene.transform);
        var panel = networkPanel.AddComponent<networkButtonScript>();
        cover = Make("OptionsHider", networkPanel.transform);
        codeDisplayParent = Make("JoinCode", scene.transform);
        codeDisplayParent.SetActive(false);
        codeDisplay = codeDisplayParent.AddComponent<TextMeshProUGUI>();
        codeObfuscator = Make("CodeObfuscator", codeDisplayParent.transform);
        // The panel's references are private fields, set here by name through reflection. A
        // misspelt name makes GetField return null, and the SetValue call then throws.
        Serialize(panel, "optionsHider", cover);
        Serialize(panel, "onlineHostButton", Button("host", Make("Host", networkPanel.transform)));
        Serialize(panel, "onlineClientButton", Button("join", Make("Join", networkPanel.transform)));
        // The assignment expression yields the input field, so the same object is both registered
        // for the type command and handed to the panel.
        Serialize(panel, "nameField", fields["name"] = Make("Name", networkPanel.transform).AddComponent<TMP_InputField>());
        Serialize(panel, "codeField", fields["code"] = Make("Code", networkPanel.transform).AddComponent<TMP_InputField>());
        Serialize(panel, "codeDisplayParent", codeDisplayParent);
        Serialize(panel, "codeDisplay", codeDisplay);
        Serialize(panel, "codeObfuscator", codeObfuscator);
        Serialize(panel, "toggleCodeDisplay", Button("code", Make("ToggleCode", codeDisplayParent.transform)));
        panel._networkManager = networkManager;

        hitMarker = Make("HitMarker", scene.transform).AddComponent<CLIENT_HitMarkerScript>();
        hitMarker.backwardsHitMarkerTransform.Add(Make("Mark", hitMarker.transform).AddComponent<Image>().transform);

        var level = Make("Level", scene.transform);
        Make("Ground", level.transform, new Vector3(0, -0.5f, 0)).AddComponent<Collider>().size = new Vector3(60, 1, 60);
        Make("Wall", level.transform, new Vector3(2.5f, 1, 5)).AddComponent<Collider>().size = new Vector3(3, 4, 1);

        scene.SetActive(true);
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// The object is parented first and then given localPosition, so the position is relative to
    /// the parent: a gun's tracer point sits 0.6 ahead of the gun, not at world (0, 0, 0.6).
    /// </summary>
    static GameObject Make(string name, Transform parent, Vector3 position = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = position;
        return go;
    }

    // Sets a private [SerializeField], as loading the scene does.
    static void Serialize(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// A repeated name replaces the earlier button in the dictionary, which leaves that earlier
    /// button unreachable by click.
    /// </summary>
    Button Button(string name, GameObject go) => buttons[name] = go.AddComponent<Button>();

    /// <summary>
    /// Slider, helper and input field share one object and one name in both sliders and fields, so
    /// "slide xsens 2" and "type xsens 2" reach the same setting; the field's text starts at "1".
    /// </summary>
    CLIENT_SliderHelperScript Slider(string name, Transform parent)
    {
        var go = Make(name, parent);
        var helper = sliders[name] = go.AddComponent<CLIENT_SliderHelperScript>();
        helper.symbol = name;
        helper._slider = go.AddComponent<Slider>();
        helper._inputField = fields[name] = go.AddComponent<TMP_InputField>();
        helper._inputField.text = "1";
        return helper;
    }

    /// <summary>
    /// Builds a gun template under the inactive prefab root. Every gun shares the bullet, the
    /// spread (0.2, 0.3) and the pivot; here they differ only in type, fire mode, attack speed and
    /// the fire clip's name, such as "Pistol shot".
    /// </summary>
    static T Gun<T>(string name, Transform prefabs, GameObject bullet, bool fullAuto, int attackSpeed) where T : WEAPON_BasicGun, new()
    {
        var go = Make(name, prefabs);
        var gun = go.AddComponent<T>();
        gun.bullet = bullet;
        gun.wv_isFullAuto = fullAuto;
        gun.wv_attackSpeed = attackSpeed;
        gun.wv_spread = new Vector2(0.2f, 0.3f);
        gun.pivotPosOnPlayer = new Vector3(0.3f, 0.4f, 0.5f);
        gun.SFX_FireClip = new AudioClip { name = name + " shot" };
        gun.SFX_GenericHitSound = new AudioClip { name = "hit" };
        gun.tracerPos = Make("TracerPos", go.transform, new Vector3(0, 0, 0.6f)).transform;
        gun.PAS_onFire = Make("MuzzleFlash", go.transform).AddComponent<ParticleSystem>();
        return gun;
    }

    /// <summary>
    /// Builds the player template: camera and UI anchor 0.6 above the root, a head hitbox at 0.75
    /// and a body hitbox at -0.25, both on HitboxLayer, and the name and health displays above.
    /// </summary>
    static GameObject Player(Transform prefabs)
    {
        var go = Make("Player", prefabs);
        go.AddComponent<CharacterController>();
        var player = go.AddComponent<PLAYER_PlayerScript>();
        var entity = go.AddComponent<SERVER_EntityScript>();
        player._camera = Make("Camera", go.transform, new Vector3(0, 0.6f, 0)).transform;
        player._camera.gameObject.AddComponent<Camera>();
        player.UI_physObjs = Make("UI_physObjs", go.transform, new Vector3(0, 0.6f, 0)).transform;
        player.PlayerAudioSource = Make("SFX_AudioSource", go.transform).AddComponent<AudioSource>();
        var head = Make("HB_head", go.transform, new Vector3(0, 0.75f, 0));
        head.AddComponent<Collider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        var body = Make("HB_body", go.transform, new Vector3(0, -0.25f, 0));
        body.AddComponent<Collider>().size = new Vector3(0.8f, 1.4f, 0.8f);
        head.layer = body.layer = HitboxLayer;
        player.nametag = Make("Nametag", go.transform, new Vector3(0, 1.3f, 0)).AddComponent<TextMeshProUGUI>();
        player.healthBar = Make("HealthBar", go.transform, new Vector3(0, 1.2f, 0));
        player.UIhealthBar = Make("UIHealthBar", go.transform).AddComponent<Slider>();
        player.visibilityBlockers = 1;
        entity.headshotParticles = Make("HeadshotParticles", go.transform).AddComponent<ParticleSystem>();
        return go;
    }

    /// <summary>
    /// Returns the spawned player copies in no set order. Unity's FindObjectsByType skips inactive
    /// objects, so the template under the prefab root isn't among them.
    /// </summary>
    public static PLAYER_PlayerScript[] Players() => UnityEngine.Object.FindObjectsByType<PLAYER_PlayerScript>(FindObjectsSortMode.None);

    /// <summary>
    /// Once the server or client has started, each frame also runs one network tick, which the
    /// NetworkManager hooks in after FixedUpdate.
    /// </summary>
    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) PlayerLoop.RunFrame();
    }

    // Holds the keys for a number of frames (pressed on the first), then lets go for one frame.
    void Hold(string[] keys, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            // Held keys are added again each frame, while pressed is set only on the first frame
            // and then cleared. For example, "hold w 3" gives one press, three held frames and one
            // release frame: four frames in all.
            Input.held.UnionWith(keys);
            if (i == 0) Input.pressed.UnionWith(keys);
            Frames(1);
            Input.pressed.Clear();
        }
        Input.held.Clear();
        // Mouse axes are cleared along with the keys, so a look command moves the mouse for one
        // frame only.
        Input.axes.Clear();
        Frames(1);
    }

    // Runs one command; returns what it shows.
    public string Run(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parses with the invariant culture, so 0.5 reads the same under any locale. A missing
        // word throws out of Run.
        float Number(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        switch (w.FirstOrDefault())
        {
            case null: return "";
            case "frames": Frames(int.Parse(w[1])); break;
            case "key": Hold(new[] { w[1] }, 1); break;
            case "hold": Hold(new[] { w[1] }, int.Parse(w[2])); break;
            case "look":
                (Input.axes["Mouse X"], Input.axes["Mouse Y"]) = (Number(1), Number(2));
                // No keys are held: this frame carries only the mouse movement set above, and a
                // frame without it follows.
                Hold(new string[0], 1);
                break;
            case "type":
                // Everything after the field name becomes the text, joined by single spaces; "type
                // name" has no further words and so sets an empty text.
                fields[w[1]].text = string.Join(" ", w.Skip(2));
                Frames(1);
                break;
            case "slide":
                sliders[w[1]]._slider.value = Number(2);
                sliders[w[1]].onSliderChange(); // the slider's change event, as its inspector wires it
                Frames(1);
                break;
            case "click":
                // Button names may contain spaces, as in "click weapon 0 2", so all the words
                // after click form the key. An unknown name throws from the dictionary.
                var button = buttons[string.Join(" ", w.Skip(1))];
                // A button counts as hidden when it is inactive in the hierarchy, which includes a
                // button under a hidden parent.
                if (!button.gameObject.activeInHierarchy) return string.Join(" ", w.Skip(1)) + " is not shown";
                button.onClick.Invoke();
                Frames(1);
                break;
            case "connect":
                // ConnectRemoteClient spawns the new player before it returns, so the player can
                // be found by its owner right away and named before the next frame.
                var connection = InstanceFinder.ServerManager.ConnectRemoteClient();
                Players().First(p => p.Owner == connection).Name.Value = w[1];
                Frames(1);
                break;
            case "disconnect":
                // Finds the player by name. First throws when no name matches, and with two equal
                // names the one found first leaves, in no set order.
                InstanceFinder.ServerManager.DisconnectClient(Players().First(p => p.Name.Value == w[1]).Owner);
                Frames(1);
                break;
            case "state": return State();
            default: return "unknown command: " + line;
        }
        return "";
    }

    public string State()
    {
        // Only screens active in the hierarchy are listed, so the cover appears only while the
        // network panel is shown as well.
        var shown = new (string, GameObject)[] {
            ("network panel", networkPanel), ("cover", cover), ("weapon select", clientManager.weaponSelectScreen),
            ("settings", clientManager.settingsMenu), ("join code", codeDisplayParent) };
        var lines = new List<string> {
            "game: " + (SERVER_GameManagementScript.Instance == null ? "none" : SERVER_GameManagementScript.Instance.currentGameState.Value.ToString()),
            "cursor: " + Cursor.lockState,
            "screens: " + string.Join(", ", shown.Where(s => s.Item2.activeInHierarchy).Select(s => s.Item1)),
            "join code: " + codeDisplay.text + (codeObfuscator.activeSelf ? " (hidden)" : " (shown)") };
        // There is one line per spawned player; "(you)" marks the player owned by the local
        // client's connection.
        foreach (var p in Players())
            lines.Add($"player {p.Name.Value}{(p.IsOwner ? " (you)" : "")}: position {p.transform.position}, pitch/yaw {p.rotation}, " +
                      $"health {p.escr.health.Value}/{p.escr.maxHealth}, gun {p.weapon()?.name}, damage {p.currentDamageIndicatorStrength:F2}, " +
                      $"nametag {(p.nametag.gameObject.activeSelf ? "shown" : "hidden")}");
        lines.Add($"hit marker: opacity {hitMarker.currentOpacity:F2}");
        lines.Add($"tracers alive: {UnityEngine.Object.FindObjectsByType<CLIENT_PRJ_Bullet>(FindObjectsSortMode.None).Length}");
        lines.Add($"sounds played: {UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Sum(a => a.played.Count)}");
        lines.Add($"sensitivity: x {CLIENT_ClientManager.Settings.cv_xSens} y {CLIENT_ClientManager.Settings.cv_ySens}");
        return string.Join("\n", lines);
    }
}
