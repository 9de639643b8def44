/*
 * A networked first-person player built on FishNet client-side prediction. The owning client
 * samples keyboard and mouse, packs them into a 32-bit control word, and sends that word with
 * pitch and yaw through the replicated RunInputs. Both the server and the owner run RunInputs to
 * move the CharacterController (acceleration, drag, gravity, jumps and queued teleports), to
 * switch hands and to fire the active weapon. After each tick the server sends a reconcile of
 * position, rotation and velocity. Weapon choice lives in synced IDs whose change handlers rebuild
 * the weapon objects on the server. Tick handlers are hooked only by S_startGame or C_startGame
 * and are removed by stopGame.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using GameKit.Dependencies.Utilities;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static UnityEngine.ParticleSystem;

public class PLAYER_PlayerScript : NetworkBehaviour
{
    public TextMeshProUGUI nametag;
    public readonly SyncVar<string> Name = new();
    public GameObject healthBar;
    public LayerMask visibilityBlockers;

    /// <summary>
    /// Holds 256 values in [-1, 1], filled in Start from a fixed seed. GetSpreadRand walks the list
    /// with spreadRandomsPointer.
    /// </summary>
    public List<float> spreadRandoms = new List<float>();
    /// <summary>
    /// Last packed input word. Bit i holds index i of the tick's control list: 0 w, 1 s, 2 a, 3 d,
    /// 4 space, 5 key 1, 6 key 2, and 7 to 9 the mouse buttons. RunInputs reads it back through
    /// GetControls.
    /// </summary>
    public uint controls = 0;
    public int spreadRandomsPointer = 0;

    public enum DamageIndicationDecayStyle { Linear, Exponential }
    public DamageIndicationDecayStyle damageIndicationDecayStyle;
    [Header("Damage Indicator")]
    [Unity.VisualScripting.Serialize] public float damageIndicationDecaySpeed = .01f;
    /// <summary>
    /// Kept between 0 and 1. For the owner it is the alpha of the red damage overlay.
    /// </summary>
    public float currentDamageIndicatorStrength = 0;

    [HideInInspector] public CharacterController cc;

    /// <summary>
    /// The camera's local rotation is copied to UI_physObjs, which is also the parent of the
    /// weapons, so the guns follow the aim.
    /// </summary>
    [HideInInspector] public Transform _camera;
    [HideInInspector] public Transform UI_physObjs;

    public AudioSource PlayerAudioSource;
    public float currentSpeed;
    public Vector3 velocity;

    [HideInInspector] public bool groundedStatus;
    [HideInInspector] public bool groundedFrame;

    public bool isGameStarted = false;

    public SERVER_WeaponScript weapon0 = null;
    public SERVER_WeaponScript weapon1 = null;

    public readonly SyncVar<bool> IsOffhanding = new();
    public readonly SyncVar<int> weapon0ID = new();
    public readonly SyncVar<int> weapon1ID = new();
    /// <summary>
    /// Local copy of which hand is shown, set only by UpdateWeaponVisual. weapon() reads it, so a
    /// hand switch predicted in RunInputs takes effect before the synced flag arrives.
    /// </summary>
    bool _offhandingCache = false;

    [HideInInspector] public SERVER_EntityScript escr;

    [HideInInspector] public PreciseTick CurrentPreciseTick;

    /// <summary>
    /// The mouse flags are resampled every frame as held-or-pressed. kb1 and kb2 latch a key-down
    /// until the next tick consumes them, so a press between ticks is not lost.
    /// </summary>
    bool mb0 = false, mb1 = false, mb2 = false;
    bool kb1 = false, kb2 = false;
    private bool[] GetControls(uint intCon) { return Helpers.DeserializeUint(intCon); }
    private bool[] GetControls() { return GetControls(controls); }
    /// <summary>
    /// Bits are packed by shifting left from index 31 down to 0, so bits[i] lands at bit position
    /// i. For example, w (index 0) plus space (index 4) gives 17. The array needs at least 32
    /// entries. Nothing is sent here; the tick handler puts the result into MovementData.
    /// </summary>
    void SendControls(bool[] bits) {
        uint packed = 0;
        for (int i = 31; i >= 0; i--) {
            packed <<= 1;
            if (bits[i]) { packed |= 1; }
        }
        controls = packed;
    }

    public Vector2 rotation = Vector2.zero;

    /// <summary>
    /// Returns the current entry and advances the pointer modulo 256, so 255 wraps to 0. It needs
    /// Start to have filled the list first. On the server the new pointer is broadcast so observers
    /// stay in step.
    /// </summary>
    public float GetSpreadRand() {
        var val = spreadRandoms[spreadRandomsPointer];
        spreadRandomsPointer = (spreadRandomsPointer + 1) % 256;

        if (IsServerInitialized && spreadRandomsPointer % 1 == 0) { resetSpreadRandoms_RPC(spreadRandomsPointer); }
        return val;
    }
    [ObserversRpc] public void resetSpreadRandoms_RPC(int syncPos) { spreadRandomsPointer = syncPos; }

    /// <summary>
    /// The owner sends its chosen name; the server writes the SyncVar, and the change reaches
    /// UpdateTag on each peer.
    /// </summary>
    [ServerRpc]
    void SetName(string value) => Name.Value = value;


    public UnityEngine.UI.Slider UIhealthBar;
    private void Start() {
        // Reseeds Unity's global Random, so Random calls made after this one continue from this
        // fixed sequence.
        UnityEngine.Random.InitState(1999199);
        for (int i = 0; i < 256; i++) { spreadRandoms.Add(UnityEngine.Random.Range(-1f, 1f)); }
    }

    public override void Awake()
    {
        cc = GetComponent<CharacterController>();
    }

    public void TakeDamage(float amount) {
        // The added damage saturates: for example, 0.7 + 0.5 is clamped to 1.
        currentDamageIndicatorStrength = Mathf.Clamp(currentDamageIndicatorStrength + amount, 0f, 1f);
    }
    /// <summary>
    /// Runs once per FixedUpdate. Linear decay at speed 0.01 takes 1 down to 0 in 100 steps.
    /// Exponential decay multiplies by 0.99 each step, giving about 0.366 after 100 steps. The
    /// clamp keeps linear decay from going negative.
    /// </summary>
    void DecayDamageIndicatorFixedTime() {
        if (damageIndicationDecayStyle == DamageIndicationDecayStyle.Linear) { currentDamageIndicatorStrength -= damageIndicationDecaySpeed; }
        if (damageIndicationDecayStyle == DamageIndicationDecayStyle.Exponential) { currentDamageIndicatorStrength *= (1f - damageIndicationDecaySpeed); }

        currentDamageIndicatorStrength = Mathf.Clamp(currentDamageIndicatorStrength, 0f, 1f);

        if (IsOwner) { CLIENT_ClientManager.Instance.currentDamageIndicatorImage.color = new Color(1, 0, 0, currentDamageIndicatorStrength); }
    }
    void FixedUpdate()
    {
        DecayDamageIndicatorFixedTime();
    }

    public bool S_isTeleporting = false;
    public Vector3 S_teleportQueue = Vector3.zero;
    public int S_deadFrames = 0;

    public bool isGrounded()
    {
        // Casts a 1.2-unit ray straight down from the transform's pivot against the
        // server-configured ground layers.
        return Physics.Raycast(new Ray(transform.position, Vector3.down), out _, 1.2f, SERVER_settingsScript.Instance.sv_groundedLayers.Value);
    }

    public SERVER_WeaponScript weapon()
    {
        if (!_offhandingCache) { return weapon0; }
        else { return weapon1; }
    }
    /// <summary>
    /// An explicit hand choice: true selects weapon1, false selects weapon0, whatever hand is
    /// currently shown.
    /// </summary>
    public SERVER_WeaponScript weapon(bool forceHand)
    {
        if (!forceHand) { return weapon0; }
        else { return weapon1; }
    }

    /// <summary>
    /// Only the server builds weapons. It destroys the slot's old object, instantiates the gunsList
    /// prefab at the synced ID, links it to this player, and spawns it with this player's owner. A
    /// slot other than 0 or 1 builds nothing. UpdateWeaponVisual still runs on every peer.
    /// </summary>
    public void RefreshWeapon(int slot = 0)
    {
        if (slot == 0 && IsServerInitialized)
        {
            if (weapon0 != null) { Destroy(weapon0.gameObject); }
            GameObject go = Instantiate(
                CLIENT_ClientManager.Instance.gunsList[weapon0ID.Value].gameObject,
                transform
            );
            weapon0 = go.GetComponent<SERVER_WeaponScript>();
            weapon0.gameObject.SetActive(true);
            weapon0.source = this;
            weapon0.slot.Value = slot;

            // Spawn
            InstanceFinder.ServerManager.Spawn(weapon0.gameObject, Owner);

            UpdateWeaponTransform(weapon0);
        }
        if (slot == 1 && IsServerInitialized)
        {
            if (weapon1 != null) { Destroy(weapon1.gameObject); }
            GameObject go = Instantiate(
                CLIENT_ClientManager.Instance.gunsList[weapon1ID.Value].gameObject,
                transform
            );
            weapon1 = go.GetComponent<SERVER_WeaponScript>();
            weapon1.gameObject.SetActive(true);
            weapon1.source = this;
            weapon1.slot.Value = slot;

            // Spawn
            InstanceFinder.ServerManager.Spawn(weapon1.gameObject, Owner);

            UpdateWeaponTransform(weapon1);
        }

        UpdateWeaponVisual();
    }
    /// <summary>
    /// Temporarily zeroes the rotation of the player and of UI_physObjs so pivotPosOnPlayer is
    /// applied in unrotated space. The weapon is then reparented under UI_physObjs, keeping its
    /// world position. Restoring both rotations carries the child weapon along with them.
    /// </summary>
    public void UpdateWeaponTransform(SERVER_WeaponScript weapon)
    {
        var oldRotation = transform.rotation;
        var oldPhysObjsRotation = UI_physObjs.rotation;

        transform.rotation = Quaternion.identity;
        UI_physObjs.rotation = Quaternion.identity;
        weapon.transform.SetParent(transform);
        weapon.transform.localPosition = weapon.pivotPosOnPlayer;
        weapon.transform.SetParent(UI_physObjs);
        weapon.transform.localEulerAngles = weapon.pivotRotOnPlayer;

        transform.rotation = oldRotation;
        UI_physObjs.rotation = oldPhysObjsRotation;
    }

    private void UpdateWeaponVisual(bool offhanding) {
        // Does nothing until both weapons exist.
        if (weapon0 == null || weapon1 == null) { return; }
        // Read through the cache before it is updated, so the hand being left passes its current
        // spread to the hand being shown.
        var currentSpread = weapon().spread;
        if (offhanding)
        {
            weapon0.gameObject.SetActive(false);
            weapon1.gameObject.SetActive(true);
            weapon1.spread = currentSpread;
        }
        else
        {
            weapon1.gameObject.SetActive(false);
            weapon0.gameObject.SetActive(true);
            weapon0.spread = currentSpread;
        }
        _offhandingCache = offhanding;
    }
    private void UpdateWeaponVisual()
    {
        UpdateWeaponVisual(IsOffhanding.Value);
    }
    /// <summary>
    /// Matches the SyncVar OnChange signature and applies the new value.
    /// </summary>
    private void UpdateWeaponVisual(bool prev, bool next, bool asServer) { UpdateWeaponVisual(next); }
    private void S_setOffhanding(bool value) => IsOffhanding.Value = value;

    /// <summary>
    /// Writing a synced ID fires the matching OnChange handler, which calls RefreshWeapon. A slot
    /// other than 0 or 1 is ignored.
    /// </summary>
    public void setWeapon(int slot, int weaponID)
    {
        if (slot == 0) { weapon0ID.Value = weaponID; }
        if (slot == 1) { weapon1ID.Value = weaponID; }
    }

    [ServerRpc] public void setWeapon_RPC(int slot, int weaponID)
    {
        // Rejects IDs outside gunsList before they reach the SyncVars.
        if (weaponID < 0 || weaponID >= CLIENT_ClientManager.Instance.gunsList.Count()) { return; }
        setWeapon(slot, weaponID);
    }

    public void weaponID_OnChange_mainHand(int prev, int next, bool asServer) {
        RefreshWeapon(0);
    }
    public void weaponID_OnChange_offHand(int prev, int next, bool asServer)
    {
        RefreshWeapon(1);
    }

    /// <summary>
    /// Runs on server and clients alike. Change handlers are hooked before the server assigns
    /// default IDs 0 and 1. The camera stays off until a start-game call.
    /// </summary>
    public override void OnStartNetwork()
    {
        escr = GetComponent<SERVER_EntityScript>();
        escr.pls = this;

        IsOffhanding.OnChange += UpdateWeaponVisual;

        SERVER_GameManagementScript.Instance.N_Players.Add(this);
        _camera.gameObject.SetActive(false);

        Name.OnChange += UpdateTag;
        weapon0ID.OnChange += weaponID_OnChange_mainHand;
        weapon1ID.OnChange += weaponID_OnChange_offHand;
        if (IsServerInitialized)
        {
            setWeapon(0, 0); setWeapon(1, 1);
        }

        RefreshWeapon(0);
        RefreshWeapon(1);
        UpdateWeaponVisual();
    }
    public override void OnStartClient()
    {
        if (IsOwner)
        {
            // Registers as the local player, whose camera LateUpdate uses for nametag visibility.
            CLIENT_ClientManager.Instance.pls = this;
            SetName(CLIENT_ClientManager.Instance.playerName);
            SERVER_GameManagementScript.Instance.C_PlayerScr = this;
        }

        if (!IsOwner)
        {
            // Only the owner sees its own screen-space health slider.
            UIhealthBar.gameObject.SetActive(false);
        }
    }

    public override void OnStopServer()
    {
        SERVER_GameManagementScript.Instance.N_Players.Remove(this);
    }

    public void S_startGame()
    {
        // Guards against a second call subscribing to the tick events twice.
        if (isGameStarted) { return; }
        isGameStarted = true;

        escr.SetHealth(escr.maxHealth);

        // The server subscribes for every player, so it runs RunInputs for objects it does not
        // own.
        TimeManager.OnTick += TimeManagerTickEventHandler;
        TimeManager.OnPostTick += TimeManagerPostTickEventHandler;

        _camera.gameObject.SetActive(false);
        if (IsOwner)
        {
            _camera.gameObject.SetActive(true);
            Cursor.lockState = CursorLockMode.Locked;
        }

        UpdateWeaponVisual();
    }
    public void C_startGame()
    {
        if (isGameStarted) { return; }
        isGameStarted = true;

        if (IsOwner)
        {
            // On a client only the owned player ticks; remote players move through server state.
            TimeManager.OnTick += TimeManagerTickEventHandler;
            TimeManager.OnPostTick += TimeManagerPostTickEventHandler;

            _camera.gameObject.SetActive(true);
            Cursor.lockState = CursorLockMode.Locked;

            print("u_started game on client");
        }

        UpdateWeaponVisual();
    }
    public override void OnStopNetwork() { stopGame(); }
    public void stopGame()
    {
        isGameStarted = false;

        // Removing a handler that was never added is a no-op, so this is harmless before the game
        // starts.
        TimeManager.OnTick -= TimeManagerTickEventHandler;
        TimeManager.OnPostTick -= TimeManagerPostTickEventHandler;

        if (IsOwner)
        {
            _camera.gameObject.SetActive(false);
            Cursor.lockState = CursorLockMode.None;
        }
    }

    void UpdateTag(string prev, string next, bool asServer) { nametag.text = next; }

    void Update()
    {
        if (IsOwner)
        {
            //Locks players x and z rotation to 0 to avoid the player becoming misaligned, as rotation is handled by the camera
            transform.rotation = Quaternion.Euler(new Vector3(0, rotation.y, 0));

            mb0 = false; mb1 = false; mb2 = false;
            if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0)) { mb0 = true; }
            if (Input.GetMouseButton(1) || Input.GetMouseButtonDown(1)) { mb1 = true; }
            if (Input.GetMouseButton(2) || Input.GetMouseButtonDown(2)) { mb2 = true; }

            if (Input.GetKeyDown(KeyCode.Alpha1)) { kb1 = true; }
            if (Input.GetKeyDown(KeyCode.Alpha2)) { kb2 = true; }

            if (!CLIENT_ClientManager.Instance.settingsMenuOpen && SERVER_GameManagementScript.Instance.currentGameState.Value == SERVER_GameManagementScript.GameState.PLAY)
            {
                Look();
                updateCamera(rotation.x);
            }
        }
    }


    /// <summary>
    /// Adds raw mouse delta × 3 × sensitivity. Pitch is clamped to ±85 so the view cannot flip; for
    /// example, 84 plus a 3-degree step stops at 85.
    /// </summary>
    public void Look()
    {
        rotation.y += Input.GetAxisRaw("Mouse X") * 3 * CLIENT_ClientManager.Settings.cv_xSens;
        rotation.x -= Input.GetAxisRaw("Mouse Y") * 3 * CLIENT_ClientManager.Settings.cv_ySens;
        rotation.x = Mathf.Clamp(rotation.x, -85f, 85f);
    }

    //Makes it so the camera can rotate independently to the playerobject to avoid the playerobject becoming misaligned
    public void updateCamera(float baseRot_x)
    {
        // Needs a current weapon. Its spread offsets the camera in pitch and yaw, and the same
        // rotation is applied to the weapon holder.
        var rot = Quaternion.Euler(new Vector3(baseRot_x + weapon().spread.x, weapon().spread.y, 0));
        _camera.localRotation = rot;
        UI_physObjs.transform.localRotation = rot;
    }

    private void LateUpdate()
    {
        if (IsOwner)
        {
            // Health as a fraction of maximum, for the owner's slider.
            UIhealthBar.value = escr.health.Value / escr.maxHealth;
        }
        if (!IsOwner && SERVER_GameManagementScript.Instance.currentGameState.Value == SERVER_GameManagementScript.GameState.PLAY && CLIENT_ClientManager.Instance.pls != null)
        {
            // For remote players during play, a blocked line between their camera and the local
            // player's camera hides their nametag and health bar.
            if (Physics.Linecast(_camera.position, CLIENT_ClientManager.Instance.pls._camera.position, visibilityBlockers))
            {
                nametag.gameObject.SetActive(false);
                healthBar.SetActive(false);
            }
            else
            {
                nametag.gameObject.SetActive(true);
                healthBar.SetActive(true);
                if (Camera.main != null)
                {
                    // Billboards the tag to the main camera, or to the local player's camera when
                    // no main camera exists.
                    nametag.transform.rotation = Camera.main.transform.rotation;
                }
                else
                {
                    nametag.transform.rotation = SERVER_GameManagementScript.Instance.C_PlayerScr._camera.transform.rotation;
                }
            }
        }
    }

    private void TimeManagerTickEventHandler()
    {
        // Server and client both update controls based on user input
        if (IsOwner)
        {
            List<bool> bits = new List<bool>();

            // With the settings menu open no bits are added, so all 32 stay false and the player
            // gets no input. kb1 and kb2 are then not cleared, so a key latched during that time
            // is delivered once the menu closes.
            if (!CLIENT_ClientManager.Instance.settingsMenuOpen)
            {
                if (Input.GetKey("w"))
                {
                    bits.Add(true);
                }
                else
                {
                    bits.Add(false);
                }

                if (Input.GetKey("s"))
                {
                    bits.Add(true);
                }
                else
                {
                    bits.Add(false);
                }

                if (Input.GetKey("a"))
                {
                    bits.Add(true);
                }
                else
                {
                    bits.Add(false);
                }

                if (Input.GetKey("d"))
                {
                    bits.Add(true);
                }
                else
                {
                    bits.Add(false);
                }

                if (Input.GetKey(KeyCode.Space))
                {
                    bits.Add(true);
                }
                else
                {
                    bits.Add(false);
                }

                // The order of adds fixes the bit indexes that RunInputs reads, so it must stay in
                // step with the indexes there.
                if (kb1) bits.Add(true);
                else bits.Add(false);
                kb1 = false;

                if (kb2) bits.Add(true);
                else bits.Add(false);
                kb2 = false;

                bits.Add(mb0);
                bits.Add(mb1);
                bits.Add(mb2);
            }

            // Padded to 32 entries because SendControls reads indexes 0 to 31.
            var paddedBits = new bool[32];
            // Set bits accordingly
            for (int i = 0; i < bits.Count; i++)
            {
                paddedBits[i] = bits[i];
            }
            SendControls(paddedBits);

            // Construct a MoveData and send it to the server via Replicate
            MovementData md = new(
                controls, rotation.x, rotation.y,
                TimeManager.GetPreciseTick(TickType.LastPacketTick)
            );
            RunInputs(md);
        }
        // Server only updates controls if it's unowned
        else
        {
            // Still need to tell the server to run inputs, the server determines what should happen
            RunInputs(default);
        }
    }

    /// <summary>
    /// Called after OnTick and physics have completed. This is a good time to send states or make corrections as needed.
    /// </summary>
    private void TimeManagerPostTickEventHandler()
    {
        // Server sets their states based on their local controls and sends states to clients
        if (!IsServerStarted)
        {
            return;
        }

        CreateReconcile();
    }

    [Replicate]
    private void RunInputs(MovementData md, ReplicateState replicateState = ReplicateState.Invalid, Channel channel = Channel.Unreliable)
    {
        bool[] controls = GetControls(md.Controls);

        //Updates rotation based on controls received by the server on the owning client

        if (!IsOwner ||
            replicateState == ReplicateState.CurrentFuture)
        {
            // Update local transforms values immediately if
            // This object is not owned by this client -or-
            // This object is owned by this client and this is a server prediction
            // (can not rely on local results). Rotation will be auto synchronized to other clients
            // if using a NetworkTransform.
            transform.rotation = Quaternion.Euler(new Vector3(0, md.Yaw, 0));

            updateCamera(md.Pitch);
        }

        // Remote copies keep the received pitch and yaw.
        if (!IsOwner) { rotation = new(md.Pitch, md.Yaw); }
        // The server relays pitch so observers can tilt the remote camera and weapons.
        if (IsServerInitialized) { updateCamRPC(md.Pitch); }

        // Fires only when exactly one of keys 1 and 2 is down; both together are ignored. Key 2
        // selects the offhand and key 1 the main hand.
        if ((controls[5] ^ controls[6]) &&      // XOR operation
            replicateState != ReplicateState.CurrentFuture)
        {
            // Only do this once when controls are pressed and not each state during replay 

            bool offhand = controls[6];
            if (IsServerInitialized)
            {
                S_setOffhanding(offhand);
            }
            UpdateWeaponVisual(offhand);
        }

        groundedStatus = isGrounded();
        // groundedFrame holds the previous tick's grounded state and is cleared while airborne.
        // Ground drag below therefore needs ground on both ticks, and the first landing tick still
        // uses aerial drag.
        if (!groundedStatus) { groundedFrame = false; }

        Vector3 moveDirection = Vector3.zero;
        if (controls[0])
        {
            moveDirection.x++;
        }

        if (controls[1])
        {
            moveDirection.x--;
        }

        if (controls[2])
        {
            moveDirection.z++;
        }

        if (controls[3])
        {
            moveDirection.z--;
        }

        // w and s move along x, a and d along z. The yaw minus 90° turns that into body space: at
        // yaw 0, w gives +z and a gives −x.
        moveDirection = Quaternion.Euler(transform.rotation.eulerAngles + new Vector3(0, -90f, 0)) * moveDirection;

        Vector3 horizontalVelocity = new Vector3(velocity.x, 0f, velocity.z);
        // moveDirection is not normalized, so a diagonal input has length √2. With sv_moveSpeed 10
        // the cap is then reached at a horizontal speed of about 7.07 along that diagonal.
        currentSpeed = Vector3.Dot(horizontalVelocity, moveDirection);

        // Each tick adds up to a fiftieth of sv_moveSpeed. With sv_moveSpeed 10: from rest +0.2,
        // at 9.9 +0.1, at 10 or more nothing. With no input the normalized direction is zero, so
        // no acceleration is added.
        float addedSpeed = Mathf.Clamp(SERVER_settingsScript.Instance.sv_moveSpeed.Value - currentSpeed, 0f, SERVER_settingsScript.Instance.sv_moveSpeed.Value / 50);
        Vector3 acceleratedVelocity = horizontalVelocity + (moveDirection.normalized * addedSpeed);
        velocity = new Vector3(acceleratedVelocity.x, velocity.y - SERVER_settingsScript.Instance.sv_gravityMult.Value, acceleratedVelocity.z);

        if (groundedFrame)
        {
            // On the ground vertical velocity is zeroed and horizontal speed gets ground drag. In
            // the air only the horizontal parts are damped.
            velocity = new Vector3(velocity.x * SERVER_settingsScript.Instance.sv_groundDrag.Value, 0f, velocity.z * SERVER_settingsScript.Instance.sv_groundDrag.Value);
        }
        else
        {
            velocity = new Vector3(velocity.x * SERVER_settingsScript.Instance.sv_aerialDrag.Value, velocity.y, velocity.z * SERVER_settingsScript.Instance.sv_aerialDrag.Value);
        }

        groundedFrame = groundedStatus;
        // The jump comes after the drag step, so the vertical zeroing does not cancel it.
        if (groundedStatus && controls[4])
        {
            velocity = new Vector3(velocity.x, SERVER_settingsScript.Instance.sv_jumpForce.Value, velocity.z);
        }

        // A queued teleport is applied inside the replicate, clearing velocity and skipping the
        // move for that tick.
        if (S_isTeleporting)
        {
            S_isTeleporting = false;
            transform.position = S_teleportQueue;
            velocity = Vector3.zero;
        }
        else { cc.Move(velocity / 50); }

        currentSpeed = new Vector3(velocity.x, 0f, velocity.z).magnitude;

        // Weapon input and tick capture run only for freshly created inputs, so replays never fire
        // shots again.
        if (replicateState == ReplicateState.CreatedDuring)
        {
            CurrentPreciseTick = md.Tick;

            var currentWeapon = weapon();
            currentWeapon.evalMB0(controls[7]);
            currentWeapon.evalMB1(controls[8]);
            currentWeapon.evalMB2(controls[9]);
        }

        if (IsOwner && replicateState == ReplicateState.CurrentFuture) { updateCamera(rotation.x); }
    }


    [ObserversRpc]
    public void updateCamRPC(float Pitch)
    {
        // The owner drives its own camera and ignores the relay.
        if (IsOwner) { return; }
        updateCamera(Pitch);
    }

    [Reconcile]
    private void Reconcile(ReconciliationData rd, Channel channel = Channel.Unreliable)
    {
        base.transform.position = rd.Position;
        base.transform.rotation = rd.Rotation;
        velocity = rd.Velocity;
    }

    public override void CreateReconcile()
    {
        ReconciliationData rd = new(
            base.transform.position,
            base.transform.rotation,
            velocity);

        Reconcile(rd);
    }

    /// <summary>
    /// Data to send each replicate. A replicate is like an Update method.
    /// This data is put together locally, then sent to the server.
    /// Values are not set on the clientside like in standard RPC though.
    /// </summary>
    public struct MovementData : IReplicateData
    {
        private uint _tick;
        public uint Controls;
        public float Pitch;
        public float Yaw;
        public PreciseTick Tick;

        public MovementData(uint controls, float pitch, float yaw, PreciseTick pt) {
            _tick = 0;
            Controls = controls;
            Pitch = pitch;
            Yaw = yaw;
            Tick = pt;
        }

        public readonly uint GetTick() {
            return _tick;
        }

        public void SetTick(uint Value) {
            _tick = Value;
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Data to send every reconcile. A reconcile is each time after replicates are run.
    /// This data is put together on the server, then sent to clients.
    /// </summary>
    public struct ReconciliationData : IReconcileData
    {
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;
        public readonly Vector3 Velocity;
        public ReconciliationData(Vector3 position, Quaternion rotation, Vector3 velocity)
        {
            _tick = default;

            Position = position;
            Rotation = rotation;
            Velocity = velocity;
        }
        private uint _tick;
        public readonly uint GetTick() => _tick;
        public void SetTick(uint Value) {
            _tick = Value;
        }
        public void Dispose() { }
    }
}
