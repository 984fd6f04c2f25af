// Stand-in for the host game's Terminal (Assembly-CSharp): the ship's shop, with the buyable items
// and the orders that the dropship delivers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public Item[] buyableItemsList = new Item[0];
    public List<int> orderedItemsFromTerminal = new();
    public bool terminalInUse;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        // A dead or gone local player leaves the terminal.
        var local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (terminalInUse && (local == null || local.isPlayerDead)) terminalInUse = false;
    }
}
