/*
 * A single-use hat item. The owner's activation, allowed only while the ship has landed, is
 * relayed through the server to every client. Each client adds a HatComponent to the holder's head
 * with the player and scrap value, then a frame later enables it and destroys the item in hand.
 */
using System.Collections;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class ChapeauBehaviour : GrabbableObject
{
    bool hasBeenUsed = false;

    private void Awake()
    {
        // Loads the clip data up front if it is still unloaded.
        if (Assets.LetsGoOnmyouji != null && Assets.LetsGoOnmyouji.loadState == AudioDataLoadState.Unloaded)
        {
            Assets.LetsGoOnmyouji.LoadAudioData();
        }
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        base.ItemActivate(used, buttonDown);
        if (deactivated || hasBeenUsed || !IsOwner || !buttonDown ||
            playerHeldBy == null || !playerHeldBy.isPlayerControlled ||
            StartOfRound.Instance.inShipPhase || !StartOfRound.Instance.shipHasLanded)
            return;
        // Refuses to act if the holder's head already carries a hat.
        if (HatComponent.GetPlayerHeadTransform(playerHeldBy).GetComponent<HatComponent>() != null) return;
        
        // Set before the RPC so that repeated presses cannot send it again; the client RPC then
        // sets it on every client.
        hasBeenUsed = true;
        UseItemServerRpc();
    }

    public override void DiscardItem()
    {
        // A deactivated hat only clears the holder's inspect and activate flags.
        if (deactivated)
        {
            if (playerHeldBy == null) return;
            playerHeldBy.IsInspectingItem = false;
            playerHeldBy.activatingItem = false;
            playerHeldBy = null;
            return;
        }

        base.DiscardItem();
    }

    public override void PlayDropSFX()
    {
        if (deactivated) return;
        base.PlayDropSFX();
    }

    [ServerRpc(RequireOwnership = false)]
    void UseItemServerRpc()
    {
        UseItemClientRpc();
    }
    
    [ClientRpc]
    void UseItemClientRpc()
    {
        hasBeenUsed = true;
        Transform playerHead = HatComponent.GetPlayerHeadTransform(playerHeldBy);
        ModBase.Instance.logger.LogDebug("Player transform null ? " + (playerHead == null));
        var hat = playerHead.gameObject.AddComponent<HatComponent>();
        hat.player = playerHeldBy;
        hat.itemValue = scrapValue;
        ModBase.Instance.logger.LogDebug("hat null ? " + (hat == null));
        StartCoroutine(WaitForHatToSpawn(hat));
    }
    
    IEnumerator WaitForHatToSpawn(HatComponent hat)
    {
        yield return null;
        hat.Enable();
        DestroyObjectInHand(playerHeldBy);
    }
}
