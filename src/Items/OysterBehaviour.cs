/*
 * A consumable item: the owner's use goes to the server, which makes a noise and tells every
 * client to run the local use. That plays the eating sound, has the owner's client set the
 * holder's health to 70 more, capped at 100, removes the item from the hand and disables the
 * component, which changes how later drops are handled.
 */
using LCGarriDor.AssetLoader;
using LCTarrotCard;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class OysterBehaviour : PhysicsProp
{
    private AudioSource itemAudio = null!;

    public override void Start()
    {
        base.Start();

        // The server gives each spawn a random value from 20 to 59, because the upper bound is
        // exclusive for integers; clients keep the value the server sends them.
        if (IsServer) SetScrapValue(Random.Range(20, 60));

        itemAudio = gameObject.GetComponent<AudioSource>();

        var scanNode = gameObject.GetComponentInChildren<ScanNodeProperties>();

        if (!scanNode) return;

        scanNode.subText = "consommable";
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        base.ItemActivate(used, buttonDown);

        // Only the owner sends a use, on button press, while not deactivated and a round exists.
        if (!deactivated && buttonDown && StartOfRound.Instance != null && IsOwner)
            UseItemServerRpc();
    }

    public override void PlayDropSFX()
    {
        // Once eaten the component is disabled, so a drop only marks it grounded and plays no
        // sound.
        if (!enabled)
            hasHitGround = true;
        else
            base.PlayDropSFX();
    }

    private void UseItemLocal()
    {
        if (playerHeldBy != null)
        {
            itemAudio.PlayOneShot(Assets.EatClip);
            // Only the owner's client sends the new health, e.g. 45 becomes min(115, 100) = 100.
            if (playerHeldBy && !playerHeldBy.isPlayerDead && IsOwner)
                Networker.Instance.SetPlayerHealthClientRpc(
                    (int)playerHeldBy.playerClientId,
                    Mathf.Min(playerHeldBy.health + 70, 100)
                );
        }

        this.DestroyObjectInHand(playerHeldBy);
        enabled = false;
    }

    [ServerRpc(RequireOwnership = false)]
    public void UseItemServerRpc()
    {
        var networkManager = NetworkManager;

        if (networkManager is null || !networkManager.IsListening) return;

        RoundManager.Instance.PlayAudibleNoise(
            transform.position,
            17f,
            0.3f,
            0,
            isInShipRoom && StartOfRound.Instance.hangarDoorsClosed
        );

        if (!IsHost && !IsServer) UseItemLocal();

        UseItemClientRpc();
    }


    [ClientRpc]
    public void UseItemClientRpc()
    {
        var networkManager = NetworkManager;

        if (networkManager is null || !networkManager.IsListening) return;

        // Runs on every client, so each plays the sound and removes the item locally.
        UseItemLocal();
    }
}
