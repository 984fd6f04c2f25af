/*
 * Puts a hat model on a player's head bone and later turns it back into a scrap item that can be
 * picked up. Enable creates the hat under the head transform and plays the equip clip if it is
 * already loaded. Update then keeps the hat in place and calls Disable once the round no longer
 * allows wearing it. Disable stops the audio and removes the model; on the host or server it also
 * spawns a networked item carrying itemValue. The player field must be set before Enable is
 * called, because Enable looks up that player's head bone.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Components
{
    public class HatComponent : MonoBehaviour
    {
        AudioSource source;
        public PlayerControllerB player;
        GameObject hat;
        public int itemValue;
        /// <summary>
        /// These offsets are static, so they are shared by every worn hat; because Update rewrites
        /// them each frame, a change reaches all hats on the next frame.
        /// </summary>
        public static Vector3 PositionOffset = new Vector3(0f, 0.05f, 0f);
        public static Vector3 RotationOffset = new Vector3(-90f, 0f, 0f);

        private void Start()
        {
            // The component starts inert, and only Enable switches it on, so adding it to a player
            // has no effect until then.
            enabled = false;
        }

        private void Update()
        {
            if (!enabled || hat == null) return;
            hat.transform.localPosition = PositionOffset;
            hat.transform.localRotation = Quaternion.Euler(RotationOffset);

            // The hat is dropped when the player is missing or no longer controlled, when the ship
            // has not landed, or when the ship phase is active.
            if (!(player != null && player.isPlayerControlled && StartOfRound.Instance.shipHasLanded) || StartOfRound.Instance.inShipPhase) {
                Disable();
            }
        }

        public static Transform GetPlayerHeadTransform(PlayerControllerB player) {
            // Transform.Find returns null if this bone path is absent, and Enable would then
            // instantiate the hat with no parent.
            return player.transform.Find("ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/spine.004/spine.004_end");
        }

        private void DestroyAndDrop()
        {
            // Only the host or server spawns the networked item, while every instance, client or
            // not, destroys its local hat model.
            if (NetworkManager.Singleton.IsHost || NetworkManager.Singleton.IsServer)
            {
                Vector3 pos = transform.position;
                // For a dead player the item appears at the corpse rather than at this component's
                // object.
                if (player.isPlayerDead) pos = player.deadBody.transform.position;
                GameObject item = Instantiate(Assets.ChapeauItem.spawnPrefab, pos, Quaternion.identity);
                // Parenting to the elevator transform makes the dropped item move with the ship
                // when the player is inside it.
                if (player.isInElevator) item.transform.parent = StartOfRound.Instance.elevatorTransform;
                GrabbableObject grabbableObject = item.GetComponent<GrabbableObject>();
                grabbableObject.transform.rotation = Quaternion.Euler(grabbableObject.itemProperties.restingRotation);
                // With fallTime at zero, FallToGround makes the item drop from pos, and the client
                // RPC passes the same value and position to the other clients.
                grabbableObject.fallTime = 0f;
                grabbableObject.scrapValue = itemValue;
                item.GetComponent<NetworkObject>().Spawn(destroyWithScene: false);
                grabbableObject.FallToGround();
                Networker.Instance.FinishItemSpawningClientRpc(grabbableObject.GetComponent<NetworkObject>(), itemValue, pos);
            }
            Destroy(hat);
        }

        public void Enable()
        {
            enabled = true;
            hat = Instantiate(Assets.HatPrefab, transform.position, Quaternion.identity, GetPlayerHeadTransform(player));
            // The wearer's own renderer is hidden, so only other players see the hat, and only the
            // wearer gets the tip.
            if (player.IsOwner) {
                hat.GetComponent<MeshRenderer>().enabled = false;
                HUDManager.Instance.DisplayTip("Chapeau pointu", "Vous avez équipée le chapeau");
            } else hat.GetComponent<MeshRenderer>().enabled = true;
            hat.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            source = hat.GetComponent<AudioSource>();
            source.dopplerLevel = 0f;
            source.volume = 0.3f;
            if (source == null) ModBase.Instance.logger.LogDebug("Source is null !!!!");
            // The clip plays only if it has already finished loading; otherwise the hat stays
            // silent and nothing retries.
            if (Assets.LetsGoOnmyouji != null && Assets.LetsGoOnmyouji.loadState == AudioDataLoadState.Loaded)
            {
                source.clip = Assets.LetsGoOnmyouji;
                source.Play();
            }
        }

        public void Disable()
        {
            // Audio is stopped before DestroyAndDrop removes the hat that owns the AudioSource.
            if (source != null) source.Stop();
            DestroyAndDrop();
            source = null;
            enabled = false;
            // A fallen hat leaves no HatComponent, so the same head can wear a Chapeau again.
            Destroy(this);
        }
    }
}
