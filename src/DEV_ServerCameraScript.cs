/*
 * FishNet calls OnStartServer when this networked object starts on the server; the override runs
 * no statements.
 */
using FishNet.Object;
using FishNet.Managing;
using UnityEngine;

public class DEV_ServerCameraScript : NetworkBehaviour
{
    public override void OnStartServer()
    {


    }
}
