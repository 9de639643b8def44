/*
 * Exposes the network manager object through a static Instance set in Awake.
 * networkButtonScript.Start relies on it when looking up the transports on that object.
 */
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Managing.Object;
using FishNet.Object.Synchronizing;
using FishNet.Object;
using FishNet.Transporting.Tugboat;
using FishNet.Transporting.UTP;
using FishNet.Transporting;
using UnityEngine;
using FishNet.Managing;

public class NETWORK_networkManagerScript : MonoBehaviour
{
    public static NETWORK_networkManagerScript Instance;

    private void Awake()
    {
        Instance = this;
    }
}
