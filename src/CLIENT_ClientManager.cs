/*
 * Sets client screen state every frame from the game manager's synchronized state. Before a match
 * is running, it shows the weapon select screen. During play it hides that screen, toggles the
 * settings menu with Escape and locks the cursor on click. Opening the menu loads stored settings
 * into their widgets, and closing it saves them back through the sibling settings component.
 */
using FishNet.Object.Synchronizing;
using FishNet.Object;
using System.Collections.Generic;
using FishNet.Connection;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Unity.VisualScripting;

public class CLIENT_ClientManager : MonoBehaviour
{
    [Serialize]
    [HeaderAttribute("Gameplay Req. Fields")]
    public PLAYER_PlayerScript pls;

    public static CLIENT_ClientManager Instance;
    public static CLIENT_ClientSettingsScript Settings;
    public string playerName = "guest";
    public LayerMask universalMask;

    public Image currentDamageIndicatorImage;

    public GameObject weaponSelectScreen;

    public List<SERVER_WeaponScript> gunsList = new List<SERVER_WeaponScript>();

    public bool settingsMenuOpen;
    public GameObject settingsMenu;

    private void Awake()
    {
        // The last instance to wake replaces any earlier one; other scripts reach pls and
        // playerName through this static.
        Instance = this;
        // GetComponent searches only this GameObject, so the settings component must sit on the
        // same object; both branches of SetSettingsMenuOpenState use it.
        Settings = GetComponent<CLIENT_ClientSettingsScript>();
    }

    public void Update()
    {
        // Make core UI elements irrelevant until we're ingame.
        if (SERVER_GameManagementScript.Instance == null)
        {
            // With no game manager in the scene, the screen stays hidden and no input is read.
            weaponSelectScreen.SetActive(false);
            return;
        }

        // If we're in the game,
        if (SERVER_GameManagementScript.Instance.currentGameState.Value == SERVER_GameManagementScript.GameState.PLAY)
        {
            // Make the player selection screen disappear
            weaponSelectScreen.SetActive(false);

            // Pressing ESC toggles settings window
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                SetSettingsMenuOpenState(!settingsMenuOpen);
            }

            // Lock cursor
            if (!settingsMenuOpen && Input.GetMouseButton(0))
            {
                // The cursor relocks only while the menu is closed, so clicks inside the settings
                // menu leave the cursor free.
                Cursor.lockState = CursorLockMode.Locked;
            }
        } else
        {
            // If we're in the waiting room or not in any room, render the weapon selection screen.
            weaponSelectScreen.SetActive(true);
        }
    }

    /// <summary>
    /// Calling with no argument closes the menu. Opening pushes the cached values into the widgets;
    /// closing reads the widgets back before the menu object is hidden.
    /// </summary>
    public void SetSettingsMenuOpenState(bool state = false)
    {
        settingsMenuOpen = state;

        if (settingsMenuOpen)
        {
            Cursor.lockState = CursorLockMode.None;
            settingsMenu.SetActive(true);

            Settings.LoadSettings();
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;

            Settings.SaveSettings();
            settingsMenu.SetActive(false);
        }
    }

}
