/*
 * Lets the owner eat a grabbable cheese on every machine. The server makes a noise, runs the
 * eating step itself unless it is also host, then sends a client RPC so each client runs it too.
 * Eating plays a sound, adds a stomachache component to a living holder, disables this script and
 * destroys the held item.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Components;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations;

namespace LCGarriDor.Items
{
    public class CheeseBehaviour : GrabbableObject
    {
        private AudioSource itemAudio;

        public override void Start()
        {
            base.Start();
            itemAudio = gameObject.GetComponent<AudioSource>();
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (!deactivated && buttonDown && StartOfRound.Instance != null && IsOwner)
            {
                UseItemServerRpc();
            }
        }

        public override void PlayDropSFX()
        {
            // Once the cheese is eaten and the script disabled, it counts as landed without
            // playing the drop sound.
            if (!this.enabled) this.hasHitGround = true;
            else base.PlayDropSFX();
        }

        private void UseItemLocal()
        {
            // If nobody holds the cheese when the call arrives, nothing is played, added or
            // destroyed.
            if (playerHeldBy == null) return;
            
            itemAudio.PlayOneShot(Assets.EatClip);
            if (playerHeldBy && !playerHeldBy.isPlayerDead)
                playerHeldBy.gameObject.AddComponent<StomachacheComponent>();

            this.enabled = false;
            this.DestroyObjectInHand(playerHeldBy);
        }

        #region RPCs

        [ServerRpc(RequireOwnership = false)]
        public void UseItemServerRpc()
        {
            RoundManager.Instance.PlayAudibleNoise(this.transform.position, 17f, 0.3f, 0, this.isInShipRoom && StartOfRound.Instance.hangarDoorsClosed, 0);
            // A host also receives the client RPC, so running it here too would make it eat twice.
            if (!IsHost) UseItemLocal();
            UseItemClientRpc();
        }

        [ClientRpc]
        public void UseItemClientRpc()
        {
            UseItemLocal();
        }

        #endregion
    }
}
