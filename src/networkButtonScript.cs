/*
 * Runs the online start menu through Unity Relay. Start finds the transports on the network
 * manager object, signs in anonymously in the background, and wires the buttons. Hosting creates
 * an allocation, shows its join code and starts server then client, while joining starts a client
 * from a typed code. Both paths hide the menu and let showNetworkButtonsIfFailed restore it on
 * failure.
 */
using System.Threading.Tasks;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using FishNet.Transporting.Tugboat;
using FishNet.Transporting.UTP;
using FishNet.Managing;
using FishNet.Transporting.Multipass;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Relay.Models;
using Unity.Services.Relay;
using Unity.Networking.Transport.Relay;

public class networkButtonScript : MonoBehaviour
{

    [SerializeField] private GameObject optionsHider;
    [SerializeField] private Button onlineHostButton;
    [SerializeField] private Button onlineClientButton;

    [SerializeField] private TMP_InputField nameField;
    [SerializeField] private TMP_InputField codeField;

    [SerializeField] private GameObject codeDisplayParent;
    [SerializeField] private TextMeshProUGUI codeDisplay;
    [SerializeField] private GameObject codeObfuscator;
    [SerializeField] private Button toggleCodeDisplay;

    public Tugboat t;
    public FishyUnityTransport f;
    public Multipass m;
    public NetworkManager _networkManager;

    public static networkButtonScript Instance;

    public bool disableStartButton = false;

    void Start()
    {
        if (NETWORK_networkManagerScript.Instance.TryGetComponent<Tugboat>(out Tugboat _t))
        {
            t = _t;
        }
        else
        {
            Debug.LogError("No tugboat :(");
        }

        if (NETWORK_networkManagerScript.Instance.TryGetComponent<FishyUnityTransport>(out FishyUnityTransport _f))
        {
            f = _f;
        }
        else
        {
            Debug.LogError("No fishy :(");
        }

        if (NETWORK_networkManagerScript.Instance.TryGetComponent<Multipass>(out Multipass _m))
        {
            m = _m;

            // Tugboat is the initial client transport. Both buttons switch Multipass to the Unity
            // transport, which is the one that receives the relay data.
            _m.SetClientTransport(t);
        }
        else
        {
            Debug.LogError("No multipass :(");
        }

        // This call is not awaited, so Start keeps wiring the buttons while sign-in runs;
        // optionsHider stays active until sign-in finishes.
        establishConnection();

        Instance = this;

        // The int overload of Random.Range excludes its upper bound, so names run from guest-0 to
        // guest-998.
        nameField.text = "guest-" + Random.Range(0, 999).ToString();

        onlineHostButton.onClick.AddListener(delegate
        {
            _m.SetClientTransport(f);
            CLIENT_ClientManager.Instance.playerName = nameField.text;

            // Blocks a second click from starting another connection; only a failed start clears
            // the flag.
            if (!disableStartButton) {
                disableStartButton = true;
                hideNetworkButtons();
                showNetworkButtonsIfFailed(createRelay());
            }
        });

        onlineClientButton.onClick.AddListener(delegate
        {
            _m.SetClientTransport(f);
            CLIENT_ClientManager.Instance.playerName = nameField.text;

            if (!disableStartButton)
            {
                disableStartButton = true;
                hideNetworkButtons();
                showNetworkButtonsIfFailed(joinServer(codeField.text));
            }
        });

        toggleCodeDisplay.onClick.AddListener(delegate
        {
            codeObfuscator.SetActive(!codeObfuscator.activeInHierarchy);
        });
    }
    
    private async void establishConnection()
    {
        await UnityServices.InitializeAsync();

        AuthenticationService.Instance.SignedIn += () => { Debug.Log("Signed in to relay at ID: " + AuthenticationService.Instance.PlayerId); };
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        optionsHider.SetActive(false);
    }

    private async Task<string> createRelay()
    {
        // The allocation accepts at most 31 connections, and its relay data must reach the
        // transport before the server starts.
        Allocation allocation = await RelayService.Instance.CreateAllocationAsync(31);
        _networkManager.TransportManager.GetTransport<FishyUnityTransport>().SetRelayServerData(new RelayServerData(allocation, "dtls"));

        string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

        print("join at: " + joinCode);
        // The code is shown before the server start is tried, so it stays visible even if that
        // start fails.
        codeDisplay.text = joinCode;
        codeDisplayParent.SetActive(true);

        // The client starts only after the server does, which makes this process the host. A null
        // return marks the attempt as failed.
        if (_networkManager.ServerManager.StartConnection())
        {
            _networkManager.ClientManager.StartConnection();
            return joinCode;
        }
        return null;
    }

    private async Task<bool> joinServer(string joinCode)
    {
        print("Joining server: " + joinCode);

        // An empty code returns false without contacting the relay, which also restores the menu.
        if (joinCode == "" || joinCode == null)
        {
            return false;
        } 

        JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
        _networkManager.TransportManager.GetTransport<FishyUnityTransport>().SetRelayServerData(new RelayServerData(allocation, "dtls"));


        // A true result only means the client connection was started; a relay that refuses the
        // code throws from JoinAllocationAsync instead.
        if (_networkManager.ClientManager.StartConnection())
        {
            return true;
        }
        return false;
    }

    public void hideNetworkButtons()
    {
        gameObject.SetActive(false);
    }

    // Hosting or joining that gives no join code or false, or throws (the relay refuses a wrong code),
    // shows the buttons again so that the player can retry.
    private async void showNetworkButtonsIfFailed<T>(Task<T> starting)
    {
        try
        {
            // Compares with default(T), so a null join code or a false result counts as failure;
            // any other result leaves the menu hidden.
            if (!Equals(await starting, default(T))) { return; }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
        disableStartButton = false;
        gameObject.SetActive(true);
    }
}
