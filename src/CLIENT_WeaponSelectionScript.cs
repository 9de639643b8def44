/*
 * Forwards a weapon choice for a slot to the local player script. The server check comes first, so
 * a host calls setWeapon directly, while a client-only process uses setWeapon_RPC.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class CLIENT_WeaponSelectionScript : MonoBehaviour
{
    public int slot;
    public int ID;

    public void whenClicked() {
        if (SERVER_GameManagementScript.Instance.IsServerInitialized)
        {
            CLIENT_ClientManager.Instance.pls.setWeapon(slot, ID);
        }
        else if(SERVER_GameManagementScript.Instance.IsClientInitialized)
        {
            CLIENT_ClientManager.Instance.pls.setWeapon_RPC(slot, ID);
        }
    }
}
