// Stand-in for the host game's player controller (GameNetcodeStuff.PlayerControllerB): the player's
// state and the host's work on it — damage lowers health and kills at zero, death leaves a body and
// drops the held items, held items sit in four slots, external forces move the player.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour, IHittable
    {
        public ulong playerClientId;
        public string playerUsername = "Player";
        public bool isPlayerControlled;
        public bool isPlayerDead;
        public int health = 100;
        public bool criticallyInjured;
        public CauseOfDeath causeOfDeath = CauseOfDeath.Unknown;
        public DeadBodyInfo deadBody;

        public float movementSpeed = 4.6f;
        public float sprintMeter = 1f;
        public float drunknessInertia = 1f;
        public float drunknessSpeed = 1f;
        public Vector3 externalForces;
        public float fallValue;
        public float fallValueUncapped;
        public float averageVelocity;
        public Vector3 velocityLastFrame;
        public Vector3 syncFullRotation;
        public bool isSinking;
        public float sinkingValue;

        public bool isInsideFactory;
        public bool isInElevator;
        public bool isInHangarShipRoom;

        public bool inSpecialInteractAnimation;
        public InteractTrigger currentTriggerInAnimationWith;
        public bool isCrouching;
        public bool isClimbingLadder;
        public bool isGrabbingObjectAnimation;
        public bool inTerminalMenu;
        public bool isTypingChat;
        public bool performingEmote;
        public float timeSinceStartingEmote;

        public bool jetpackControls;
        public bool disablingJetpackControls;

        public Camera gameplayCamera;
        public Transform thisPlayerBody;
        public Transform jetpackTurnCompass;
        public Animator playerBodyAnimator;
        public AudioSource movementAudio;
        public AudioSource itemAudio;
        public AudioSource currentVoiceChatAudioSource;

        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public int currentItemSlot;
        public GrabbableObject currentlyHeldObjectServer;
        public bool isHoldingObject;
        public bool twoHanded;
        public bool IsInspectingItem;
        public bool activatingItem;
        public bool equippedUsableItemQE;

        // Where a held item sits (a child of the camera); set up by HostSession.CreatePlayer.
        internal Transform itemHolder;

        private float cameraUp;
        private bool isJumping;
        private bool isWalking;

        /// <summary>
        /// Unlike the game's controller, this Update reads no input and runs no movement, gravity
        /// or fall damage; the player moves only through LateUpdate's external forces or
        /// TeleportPlayer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            if (performingEmote) timeSinceStartingEmote += Time.deltaTime;
            if (disablingJetpackControls && jetpackControls)
            {
                jetpackControls = false;
                disablingJetpackControls = false;
            }

            // cameraUp is the look pitch in degrees (up is positive); the camera shows it.
            cameraUp = Mathf.Clamp(cameraUp, -85f, 85f);
            if (gameplayCamera != null)
            {
                Vector3 e = gameplayCamera.transform.localEulerAngles;
                gameplayCamera.transform.localEulerAngles = new Vector3(-cameraUp, e.y, e.z);
            }
        }

        // Forces added during the frame's Updates move the player once, then are cleared; a player
        // moved this way walks, and one moved upward jumps.
        private void LateUpdate()
        {
            Vector3 step = isPlayerControlled && !isPlayerDead ? externalForces * Time.deltaTime : Vector3.zero;
            if (step != Vector3.zero) transform.position += step;
            velocityLastFrame = step;
            isWalking = step != Vector3.zero;
            isJumping = step.y > 0f;
            externalForces = Vector3.zero;
        }

        // Players cannot die while the ship is in orbit.
        public bool AllowPlayerDeath() => StartOfRound.Instance == null || !StartOfRound.Instance.inShipPhase;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true,
            CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0, bool fallDamage = false,
            Vector3 force = default)
        {
            if (isPlayerDead || !isPlayerControlled || !AllowPlayerDeath()) return;
            // hasDamageSFX, callRPC and fallDamage are ignored here: no hurt sound plays and no
            // damage is sent over the network.
            health = Mathf.Clamp(health - damageNumber, 0, 100);
            if (IsLocalController() && HUDManager.Instance != null) HUDManager.Instance.UpdateHealthUI(health, true);
            if (health <= 0)
            {
                KillPlayer(force, true, causeOfDeath, deathAnimation);
                return;
            }
            if (health < 10) MakeCriticallyInjured(true);
            externalForces += force;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown,
            int deathAnimation = 0, Vector3 positionOffset = default, bool setOverrideDropItems = false)
        {
            if (isPlayerDead || !AllowPlayerDeath()) return;
            isPlayerDead = true;
            isPlayerControlled = false;
            health = 0;
            this.causeOfDeath = causeOfDeath;
            performingEmote = false;
            // As in the game, the held items are dropped before the jetpack controls are let go.
            DropAllHeldItems();
            jetpackControls = false;
            // The body is an empty object holding only DeadBodyInfo, with no ragdoll, and
            // bodyVelocity is never applied to it.
            if (spawnBody)
            {
                var body = new GameObject($"{playerUsername} body");
                body.transform.position = transform.position + positionOffset;
                body.transform.rotation = transform.rotation;
                deadBody = body.AddComponent<DeadBodyInfo>();
            }
            if (IsLocalController() && HUDManager.Instance != null) HUDManager.Instance.UpdateHealthUI(0, false);
        }

        public void MakeCriticallyInjured(bool enable)
        {
            criticallyInjured = enable;
            if (playerBodyAnimator != null) playerBodyAnimator.SetBool("Limp", enable);
        }

        public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0f,
            bool allowInteractTrigger = false, bool enableController = true)
        {
            transform.position = pos;
            if (withRotation) transform.eulerAngles = new Vector3(0f, rot, 0f);
            externalForces = Vector3.zero;
            fallValue = 0f;
            fallValueUncapped = 0f;
        }

        /// <summary>
        /// Neither this nor StartPerformingEmoteServerRpc carries a [ServerRpc] attribute, so
        /// Netcode sends nothing and the call only changes this instance's fields.
        /// </summary>
        public void StopSinkingServerRpc()
        {
            isSinking = false;
            sinkingValue = 0f;
        }

        public void StartPerformingEmoteServerRpc()
        {
            performingEmote = true;
            timeSinceStartingEmote = 0f;
        }

        // True when pos is within range, inside the view cone (width in degrees, or within
        // proximityAwareness) and no wall of the mask lies between the eyes and pos.
        public bool HasLineOfSightToPosition(Vector3 pos, float width = 45f, int range = 60,
            float proximityAwareness = -1f, int layerMask = -1)
        {
            Transform eyes = gameplayCamera != null ? gameplayCamera.transform : transform;
            float distance = Vector3.Distance(eyes.position, pos);
            if (distance >= range) return false;
            if (Vector3.Angle(eyes.forward, pos - eyes.position) > width / 2f && distance >= proximityAwareness) return false;
            int mask = layerMask != -1 ? layerMask : StartOfRound.Instance != null ? StartOfRound.Instance.collidersAndRoomMaskAndDefault : 1 << 8;
            return !Physics.Linecast(eyes.position, pos, out RaycastHit _, mask, QueryTriggerInteraction.Ignore);
        }

        public void DiscardHeldObject(bool placeObject = false, NetworkObject parentObjectTo = null,
            Vector3 placePosition = default, bool matchRotationOfParent = true)
        {
            GrabbableObject item = currentlyHeldObjectServer;
            if (item == null) return;
            Transform parent = parentObjectTo != null ? parentObjectTo.transform : DropParent();
            Vector3 target = placeObject ? placePosition : item.GetItemFloorPosition(item.transform.position);
            ReleaseItem(item, parent, target);
            if (placeObject && parentObjectTo != null && matchRotationOfParent) item.transform.rotation = parentObjectTo.transform.rotation;
        }

        internal bool IsLocalController() =>
            GameNetworkManager.Instance != null && GameNetworkManager.Instance.localPlayerController == this;

        internal int FirstEmptyItemSlot()
        {
            if (currentItemSlot >= 0 && currentItemSlot < ItemSlots.Length && ItemSlots[currentItemSlot] == null) return currentItemSlot;
            for (int i = 0; i < ItemSlots.Length; i++)
                if (ItemSlots[i] == null) return i;
            return -1;
        }

        // The item in the hands (null for empty hands), and whether they hold one and with both hands.
        internal void SetHeld(GrabbableObject item)
        {
            currentlyHeldObjectServer = item;
            isHoldingObject = item != null;
            twoHanded = item != null && item.itemProperties != null && item.itemProperties.twoHanded;
        }

        internal Transform DropParent()
        {
            if (StartOfRound.Instance == null) return null;
            if (isInElevator && StartOfRound.Instance.elevatorTransform != null) return StartOfRound.Instance.elevatorTransform;
            if (StartOfRound.Instance.propsContainer != null) return StartOfRound.Instance.propsContainer;
            return RoundManager.Instance != null ? RoundManager.Instance.spawnedScrapContainer : null;
        }

        // Takes the item out of its slot and out of the hands: it lands under parent and falls from
        // where it is to target (world position). DiscardItem runs while playerHeldBy is still set.
        internal void ReleaseItem(GrabbableObject item, Transform parent, Vector3 target)
        {
            for (int i = 0; i < ItemSlots.Length; i++)
                if (ItemSlots[i] == item) ItemSlots[i] = null;
            if (currentlyHeldObjectServer == item) SetHeld(null);
            item.parentObject = null;
            item.isHeld = false;
            item.isPocketed = false;
            item.heldByPlayerOnServer = false;
            item.isInElevator = isInElevator;
            item.isInShipRoom = isInHangarShipRoom;
            item.transform.SetParent(parent, true);
            item.EnablePhysics(true);
            item.EnableItemMeshes(true);
            item.floorYRot = Mathf.RoundToInt(transform.eulerAngles.y);
            item.startFallingPosition = parent != null ? parent.InverseTransformPoint(item.transform.position) : item.transform.position;
            item.targetFloorPosition = parent != null ? parent.InverseTransformPoint(target) : target;
            item.fallTime = 0f;
            item.hasHitGround = false;
            item.reachedFloorTarget = false;
            item.DiscardItem();
            item.playerHeldBy = null;
        }

        internal void DropAllHeldItems()
        {
            Transform parent = DropParent();
            for (int i = 0; i < ItemSlots.Length; i++)
            {
                GrabbableObject item = ItemSlots[i];
                if (item == null) continue;
                ReleaseItem(item, parent, item.GetItemFloorPosition(transform.position + Vector3.up));
            }
            SetHeld(null);
        }
    }
}
