/*
 * Holds the match state as a synced value. The host's start button runs S_StartGame, which starts
 * each player listed in N_Players and then switches the state to PLAY; the change handler,
 * subscribed at network start, then starts the local player if one is set.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class SERVER_GameManagementScript : NetworkBehaviour
{
    public static SERVER_GameManagementScript Instance;

    public enum GameState { WAITING, PLAY }
    public readonly SyncVar<GameState> currentGameState = new();

    public List<PLAYER_PlayerScript> N_Players = new List<PLAYER_PlayerScript>();
    public PLAYER_PlayerScript C_PlayerScr;

    public override void OnStartNetwork()
    {
        Instance = this;
        currentGameState.OnChange += GameStateChanged;
    }

    // Called by the host's start button.
    public void S_StartGame()
    {
        foreach (PLAYER_PlayerScript player in N_Players) { player.S_startGame(); }
        currentGameState.Value = GameState.PLAY;
    }

    void GameStateChanged(GameState prev, GameState next, bool asServer)
    {
        if (next == GameState.PLAY && C_PlayerScr != null) { C_PlayerScr.C_startGame(); }
    }
}
