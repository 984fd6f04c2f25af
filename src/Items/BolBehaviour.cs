/*
 * Makes a held item that is consumed on use and grants its holder one shield. The owner's
 * activation goes to the server, which tells every client to do the same things. Each client plays
 * the eat clip, stores the current time under the holder's id in SausageDict, disables the item
 * and destroys it in the holder's hand. Only the holder's own client asks for the shield, so each
 * client's ShieldDict count rises by one per use.
 */
using LCGarriDor.AssetLoader;
using LCGarriDor.Patchers;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class BolBehaviour : GrabbableObject
{
    private AudioSource source;

    public override void Start()
    {
        base.Start();
        source = gameObject.GetComponent<AudioSource>();
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        // Only the owning client that is actually holding the item, and only on button press,
        // starts a use.
        if (!IsOwner || deactivated || !buttonDown || !isHeld || playerHeldBy == null) return;
        UseItemServerRpc();
    }

    public override void PlayDropSFX()
    {
        // Once used, the item is disabled, so dropping it marks it grounded without playing a drop
        // sound.
        if (!enabled)
            hasHitGround = true;
        else
            base.PlayDropSFX();
    }

    [ServerRpc(RequireOwnership = false)]
    public void UseItemServerRpc()
    {
        UseItemClientRpc();
    }

    [ClientRpc]
    public void UseItemClientRpc()
    {
        source.PlayOneShot(Assets.EatClip);
        PlayerControllerBPatch.SausageDict[playerHeldBy.playerClientId] = Time.time;

        // Gating on the local holder means one shield request per use rather than one per
        // connected client.
        if (playerHeldBy == GameNetworkManager.Instance.localPlayerController)
        {
            AddShieldServerRpc((int)playerHeldBy.playerClientId);
            HUDManager.Instance.DisplayTip("Shield", "Vous avez un bouclier en plus", false, false, "LC_Tip1");
        }

        enabled = false;
        DestroyObjectInHand(playerHeldBy);
    }

    [ServerRpc(RequireOwnership = false)]
    public void AddShieldServerRpc(int playerId)
    {
        AddShieldClientRpc(playerId);
    }

    [ClientRpc]
    public void AddShieldClientRpc(int playerId)
    {
        // The first shield creates the entry at 1 and later ones add to it, so two uses give 2.
        if (PlayerControllerBPatch.ShieldDict.ContainsKey((ulong)playerId))
            PlayerControllerBPatch.ShieldDict[(ulong)playerId]++;
        else
            PlayerControllerBPatch.ShieldDict.Add((ulong)playerId, 1);
    }
}
