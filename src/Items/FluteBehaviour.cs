/*
 * A held flute that plays a looping tune while the use button is held. The owner sends button down
 * or up through UseItemServerRpc. The server rolls a 10% chance of the alternate clip and
 * broadcasts both values to every client. Each client then sets inUse, and Update replays the
 * chosen clip whenever the source falls silent. Dropping or pocketing the flute sends a stop.
 */
using System;
using BepInEx.Configuration;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items
{
    public class FluteBehaviour : GrabbableObject
    {

        private bool inUse = false;
        private float timeUsing = 0;
        private bool isBacteriaMusic = false;
        AudioSource source;
        /// <summary>
        /// Kept from EquipItem so the holder's animation can still be reset after playerHeldBy is
        /// cleared on drop.
        /// </summary>
        private PlayerControllerB previousPlayerHeldBy;
        private static readonly int UseTzpItem = Animator.StringToHash("useTZPItem");

        public override void Start()
        {
            base.Start();
            source = gameObject.GetComponent<AudioSource>();
        }
        public override void Update()
        {
            base.Update();
            // Waits 0.5 s after starting, then replays the clip whenever the previous one has
            // finished, which makes it loop.
            if (Time.time - timeUsing >= 0.5 && inUse && source != null && !source.isPlaying)
            {
                source.PlayOneShot(isBacteriaMusic ? LCGarriDor.AssetLoader.Assets.BacteriaClip : LCGarriDor.AssetLoader.Assets.FluteClip);
            }
        }

        public override void DiscardItem()
        {
            if (IsOwner && inUse)
            {
                UseItemServerRpc(false);
            }
            // Clears the holder's playing animation even when the flute was not in use.
            previousPlayerHeldBy.playerBodyAnimator.SetBool(UseTzpItem, false);
            base.DiscardItem();
        }

        public override void PocketItem()
        {
            base.PocketItem();
            if (IsOwner && inUse)
            {
                UseItemServerRpc(false);
            }
            previousPlayerHeldBy.playerBodyAnimator.SetBool(UseTzpItem, false);
        }
        public override void EquipItem()
        {
            base.EquipItem();
            if (!playerHeldBy)
            {
                return;
            }
            previousPlayerHeldBy = playerHeldBy;
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            if (!IsOwner)
            {
                return;
            }
            UseItemServerRpc(buttonDown);
            if (IsOwner)
            {
                // True while the button is held, false on release, matching the start or stop sent
                // to the server.
                previousPlayerHeldBy.playerBodyAnimator.SetBool(UseTzpItem, buttonDown);
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void UseItemServerRpc(bool activate)
        {
            // The roll is repeated on every call, stops included. A change takes effect at the
            // next replay in Update.
            bool bacteria = UnityEngine.Random.Range(0, 100) < 10;
            UseItemClientRpc(activate, bacteria);
        }

        [ClientRpc]
        public void UseItemClientRpc(bool activate, bool bacteria)
        {
            isBacteriaMusic = bacteria;
            // A repeated start while already playing keeps the original start time.
            if (activate && !inUse)
            {
                inUse = true;
                timeUsing = Time.time;
            }
            else if (!activate && inUse)
            {
                inUse = false;
                source.Stop();
            }
        }
    }
}
