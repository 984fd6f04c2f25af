using System.Linq;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using Unity.Netcode;
using UnityEngine;

// ReSharper disable ForCanBeConvertedToForeach

namespace LCGarriDor.Items
{
    /// <summary>
    /// Held headset that plays random clips on use, distorts its holder's voice for other players
    /// and can break into a left and a right half worth half its scrap value each.
    /// </summary>
    public class CasqueBehaviour : NoisemakerProp
    {
        private AudioSource itemAudio;
        /// <summary>
        /// Percent chance per use: Random.Range(0f, 100f) &lt;= 5 gives roughly a 5% break chance,
        /// and only once the ship has landed.
        /// </summary>
        private float breakChance = 5;
        private float lastTimeUsed;
        private AudioDistortionFilter distortionFilter;

        public override void Start()
        {
            base.Start();
            itemAudio = gameObject.GetComponent<AudioSource>();
            
            // Apply a robot-like audio filter
            distortionFilter = gameObject.AddComponent<AudioDistortionFilter>();
            distortionFilter.distortionLevel = 0.75f;
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            // The 3-second check matches the cooldown set in Update, so a use inside that window
            // does nothing.
            if (buttonDown && IsOwner && !(Time.time - lastTimeUsed < 3) && !deactivated)
            {
                // There's a chance for the item to break when used
                if (Random.Range(0f, 100f) <= breakChance && StartOfRound.Instance.shipHasLanded)
                {
                    BreakServerRpc(); // Destroy item and replace it with two headset pieces
                    // The break RPC may already have cleared the holder, so the drop notice is
                    // only sent while a holder is known.
                    if (playerHeldBy == null) return;
                    // Breaking skips DiscardItem, so other clients are told here to clear the
                    // holder's voice distortion.
                    ItemDropServerRpc(playerHeldBy.playerClientId); // Drop item, so the distortion filter of the player who broke it is removed
                }
                else
                {
                    lastTimeUsed = Time.time;
                    PlayRandomSoundServerRpc();
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // Apply a cooldown after three seconds to make sure the item can't be used with auto click
            useCooldown = Time.time - lastTimeUsed >= 3f ? 0f : 10f;
        }

        public override void GrabItem()
        {
            // Broken headsets send no grab notice, so they never distort a voice.
            if (!deactivated && IsOwner && playerHeldBy)
            {
                // Notify other clients so they can apply a distortion filter
                ItemGrabServerRpc(playerHeldBy.playerClientId);
            }

            // Apply a robot-like audio filter
            distortionFilter.distortionLevel = 0.75f;

            base.GrabItem();
        }

        public override void DiscardItem()
        {
            if (!deactivated && IsOwner && playerHeldBy)
            {
                // Notify other clients so they can remove the distortion filter (of this item)
                ItemDropServerRpc(playerHeldBy.playerClientId);
            }

            // Remove the audio filter from the item
            distortionFilter.distortionLevel = 0;

            base.DiscardItem();
        }

        public void PlaySoundLocal(int soundId)
        {
            itemAudio.PlayOneShot(Assets.LorrabexClips[soundId]);
        }

        // If grab == false, check if there are any other Casque's in the player's inventory, excluding this item. For example, if a player grabs an item, checks should be done without including the item again.
        private bool IsAnyCasqueInInventory(PlayerControllerB player, bool grab)
        {
            // The "|| grab" applies per slot, so with grab true any filled inventory returns true;
            // with false only another CasqueBehaviour counts, letting a second headset keep the
            // distortion after this one is dropped.
            return player.ItemSlots.Any(item => item is CasqueBehaviour && item != this || grab);
        }

        public void ItemGrabLocal(ulong playerWhoGrabbed)
        {
            // Only non-local players should set the audio filter of the grabbing player, because otherwise the audio filter will greatly impact recordings.
            if (GameNetworkManager.Instance.localPlayerController.playerClientId == playerWhoGrabbed) return;
            for (var i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            {
                // If the player matches the provided ID of the player who grabbed this item, apply a distortion filter
                if (StartOfRound.Instance.allPlayerScripts[i].playerClientId == playerWhoGrabbed)
                {
                    // Distortion level 0.8 is applied while a headset is held, 0 otherwise.
                    SetPlayerDistortion(StartOfRound.Instance.allPlayerScripts[i], IsAnyCasqueInInventory(StartOfRound.Instance.allPlayerScripts[i], true) ? 0.8f : 0f);
                }
            }
        }

        public void ItemDropLocal(ulong playerWhoDropped)
        {
            // Only non-local players should remove the audio filter of the dropping player, because otherwise the audio filter will remain forever for the host
            if (GameNetworkManager.Instance.localPlayerController.playerClientId == playerWhoDropped) return;
            for (var i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            {
                // If the player matches the provided ID of the player who dropped this item, remove the distortion filter
                if (StartOfRound.Instance.allPlayerScripts[i].playerClientId == playerWhoDropped)
                {
                    SetPlayerDistortion(StartOfRound.Instance.allPlayerScripts[i], IsAnyCasqueInInventory(StartOfRound.Instance.allPlayerScripts[i], false) ? 0.8f : 0f);
                }
            }
        }

        private static void SetPlayerDistortion(PlayerControllerB player, float distortionLevel)
        {
            AudioDistortionFilter distortionFilter = PlayerDistortionManager.GetFilterForPlayer(player);
            // Players without a registered filter are left unchanged.
            if (!distortionFilter) return;
            distortionFilter.distortionLevel = distortionLevel;
        }

        #region RPCs
        
        [ServerRpc(RequireOwnership = false)]
        public void PlayRandomSoundServerRpc()
        {
            // Make noise with a radius of 25 units around the item
            RoundManager.Instance.PlayAudibleNoise(this.transform.position, 25, 0.9f);

            // Assets.LorrabexClips must not be empty or the client index lookup fails.
            int index = Random.Range(0, Assets.LorrabexClips.Count); // Pick a random sample
            // Play the sample locally and notify other players
            if (!IsHost) PlaySoundLocal(index);
            PlaySoundClientRpc(index);
        }
        [ClientRpc]
        public void PlaySoundClientRpc(int soundId)
        {
            // Play the Casque sound locally
            PlaySoundLocal(soundId);
        }

        [ServerRpc(RequireOwnership = false)]
        public void ItemGrabServerRpc(ulong playerWhoGrabbed)
        {
            // Apply a robot-like audio filter locally
            if (!IsHost) ItemGrabLocal(playerWhoGrabbed);
            // Send the client ID of the player who grabbed this item to other clients
            ItemGrabClientRpc(playerWhoGrabbed);
        }
        [ClientRpc]
        public void ItemGrabClientRpc(ulong playerWhoGrabbed)
        {
            // Apply a robot-like audio filter locally
            ItemGrabLocal(playerWhoGrabbed);
        }

        [ServerRpc(RequireOwnership = false)]
        public void ItemDropServerRpc(ulong playerWhoDropped)
        {
            // Remove the robot-like audio filter locally
            if (!IsHost) ItemDropLocal(playerWhoDropped);
            // Send the client ID of the player who dropped this item to other clients
            ItemDropClientRpc(playerWhoDropped);
        }
        [ClientRpc]
        public void ItemDropClientRpc(ulong playerWhoDropped)
        {
            // Remove the robot-like audio filter locally
            ItemDropLocal(playerWhoDropped);
        }
        
        private void SpawnItem(Item item, Vector3 deltaPos)
        {
            GameObject headset = Instantiate(item.spawnPrefab, this.transform.position + deltaPos, Quaternion.identity);
            GrabbableObject grabbableObject = headset.GetComponent<GrabbableObject>();
            // Pieces spawn at the item's resting rotation and drop from the break point without a
            // fall delay.
            grabbableObject.transform.rotation = Quaternion.Euler(grabbableObject.itemProperties.restingRotation);
            grabbableObject.fallTime = 0f;
            headset.GetComponent<NetworkObject>().Spawn();
            grabbableObject.FallToGround(true, true, default(Vector3));
            // Integer division: a value of 45 gives each half 22.
            grabbableObject.SetScrapValue(scrapValue / 2);
            // Clients do not get scrapValue from Spawn, so the halved value is sent to them.
            Networker.Instance.FinishItemSpawningClientRpc(headset.GetComponent<NetworkObject>(), scrapValue / 2, this.transform.position + deltaPos);
        }

        [ServerRpc(RequireOwnership = false)]
        public void BreakServerRpc()
        {
            // An item can only break once
            if (deactivated) return;
            deactivated = true;

            // Without a live, controlled holder the halves are split along world X, 0.25 units
            // each side.
            Vector3 sideVector = new Vector3(0.25f, 0.00f, 0.00f);
            if (playerHeldBy != null && !playerHeldBy.isPlayerDead && playerHeldBy.isPlayerControlled) {
                // Uses the holder's camera right so the halves land left and right from their
                // view, 0.25 units each way.
                sideVector = playerHeldBy.gameplayCamera.transform.right;
                sideVector.Normalize();
                sideVector *= 0.25f;
            }

            // Spawn two new headset pieces, one on the right and one on the left
            SpawnItem(Assets.LeftHeadsetItem, sideVector);
            SpawnItem(Assets.RightHeadsetItem, -sideVector);

            BreakClientRpc();
        }
        [ClientRpc]
        public void BreakClientRpc()
        {
            this.deactivated = true;
            this.itemAudio.Stop();
            // Runs on every client so each removes the headset from the holder's hand.
            this.DestroyObjectInHand(playerHeldBy);
        }

        #endregion
    }
}
