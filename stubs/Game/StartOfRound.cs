// Stand-in for the host game's StartOfRound (Assembly-CSharp): the round's manager on the ship, with
// players, levels, the item list and the unlockables; AllItemsList, UnlockablesList, UnlockableItem.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dissonance;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public PlayerControllerB localPlayerController;
    public AllItemsList allItemsList;
    public SelectableLevel[] levels = new SelectableLevel[0];
    public UnlockablesList unlockablesList;
    public SelectableLevel currentLevel;
    public int currentLevelID;
    public int randomMapSeed;
    public bool shipHasLanded;
    public bool inShipPhase = true;
    public bool hangarDoorsClosed = true;
    public Transform elevatorTransform;
    public Transform propsContainer;
    public DissonanceComms voiceChatModule;
    // Layers: 0 default, 8 room/walls, 11 colliders. Players (3) and enemies (19) are left out.
    public int collidersAndRoomMaskAndDefault = (1 << 0) | (1 << 8) | (1 << 11);
    public int allPlayersCollideWithMask = (1 << 0) | (1 << 8) | (1 << 11);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        Instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    /// <summary>At the end of a round the dead come back in the ship, at full health.</summary>
    public void ReviveDeadPlayers()
    {
        for (var i = 0; i < allPlayerScripts.Length; i++)
        {
            var player = allPlayerScripts[i];
            if (!player.isPlayerDead) continue;
            if (player.deadBody != null) Destroy(player.deadBody.gameObject);
            player.isPlayerDead = false;
            player.isPlayerControlled = true;
            player.health = 100;
            player.MakeCriticallyInjured(false);
            player.isInsideFactory = false;
            player.isInElevator = player.isInHangarShipRoom = true;
            // Revived players stand at elevatorTransform offsets of five units per slot along x,
            // not at the game's player spawn positions.
            player.TeleportPlayer(elevatorTransform.TransformPoint(new Vector3(i * 5f, 0f, 0f)));
            if (player == localPlayerController && HUDManager.Instance != null) HUDManager.Instance.UpdateHealthUI(100, false);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new();
}

public class UnlockablesList : ScriptableObject
{
    public List<UnlockableItem> unlockables = new();
}

[Serializable]
public class UnlockableItem
{
    public string unlockableName = "";
    public GameObject prefabObject;
}
