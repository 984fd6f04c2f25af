/*
 * Makes a held item pull its holder back in time. While the owning client holds it after the ship
 * has landed, Update records a snapshot partway through each random interval: the holder's
 * position, rotation and inside/ship flags. When the interval ends, it asks the server to teleport
 * the holder back to that snapshot. GrabItem starts this cycle and resets the lag factor, and
 * DiscardItem stops it. The server RPC checks the player index, may swap in a position rebuilt
 * from the parent's local space, and relays to a client RPC; every client runs that RPC to clear
 * the player's climbing and animation state, move them and set reverb. Intervals shrink the longer
 * the item is held.
 */
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using HarmonyLib;
using LCGarriDor.Patchers;

namespace LCGarriDor.Items
{
    public class RouterBehaviour : PhysicsProp
    {
        /// <summary>
        /// Snapshot position in the local space of the holder's parent. It is refreshed only when
        /// the holder has a parent at snapshot time, and only the server RPC reads it, when this
        /// peer owns the item.
        /// </summary>
        private Vector3 previousRelativePos = Vector3.zero;
        private Vector3 previousPos = Vector3.zero;
        /// <summary>
        /// Euler angles at snapshot time. The RPCs carry only the position, so the rotation is
        /// restored locally on the holder right after each teleport request.
        /// </summary>
        private Vector3 previousRot = Vector3.zero;

        /// <summary>
        /// True between the owner's grab and discard. It gates Update and keeps a repeated GrabItem
        /// from restarting the cycle.
        /// </summary>
        bool inUse = false;
        Transform parentTransform = null;

        /// <summary>
        /// Set once the snapshot for the current interval is taken, so only one snapshot is taken
        /// per interval; it is cleared whenever a new interval is drawn.
        /// </summary>
        bool hasChosenNextPos = false;
        /// <summary>
        /// Time of the last grab. GetLagFactor measures from here, so each new grab starts again at
        /// the slowest lag rate.
        /// </summary>
        float heldTime = 0;
        /// <summary>
        /// lastTimeLagged marks the start of the current interval. nextLagInterval is the number of
        /// seconds from then until the teleport, and nextLagDistance the number of seconds from
        /// then until the snapshot.
        /// </summary>
        float lastTimeLagged;
        float nextLagInterval;
        float nextLagDistance;

        /// <summary>
        /// The holder's factory and ship-room flags at snapshot time, sent with the teleport so
        /// that clients restore them together with the position.
        /// </summary>
        bool wasInside = false;
        bool wasInShip = false;

        /// <summary>
        /// Upper bound for the random intervals. It starts at 4 on grab and falls by 1 for every 20
        /// seconds held, down to a floor of 0.5: after 30 s it is 4 - 1.5 = 2.5, and after 70 s or
        /// more it stays at 0.5.
        /// </summary>
        private float GetLagFactor()
        {
            return Mathf.Clamp(4f - (Time.time - heldTime) / 20f, 0.5f, 4f);
        }

        private void ChangeNextLagInterval()
        {
            nextLagInterval = UnityEngine.Random.Range(0.25f, GetLagFactor());
            // The snapshot delay is the interval minus a random 0.1 to factor/3, so it never comes
            // after the teleport. With factor 4 and an interval of 2, subtracting 0.8 snapshots at
            // 1.2 s and teleports at 2 s, undoing 0.8 s of movement. A negative result just means
            // the snapshot is taken on the next frame.
            nextLagDistance = nextLagInterval - UnityEngine.Random.Range(0.1f, GetLagFactor() / 3f);
            hasChosenNextPos = false;
        }

        public override void GrabItem()
        {
            // Only the owner arms the router, and only once per hold; on other peers inUse stays
            // false, so their Update does nothing.
            if (!inUse && IsOwner && playerHeldBy)
            {
                inUse = true;
                previousPos = playerHeldBy.transform.position;
                previousRot = playerHeldBy.transform.eulerAngles;

                // The interval clock and the lag factor both start at grab time, so the first
                // teleport comes at most 4 seconds after the grab.
                lastTimeLagged = Time.time;

                heldTime = Time.time;

                ChangeNextLagInterval();
            }
            base.GrabItem();
        }

        public override void DiscardItem()
        {
            if (inUse && IsOwner && playerHeldBy)
            {
                // Clearing inUse stops Update at once; the next grab draws a fresh interval and
                // clears hasChosenNextPos.
                inUse = false;
                previousPos = Vector3.zero;
                previousRot = Vector3.zero;
            }
            base.DiscardItem();
        }

        public override void Update()
        {
            base.Update();
            // Nothing happens on non-owners, with no holder, or before the ship has landed.
            // lastTimeLagged does not advance meanwhile, so the first eligible frame after such a
            // wait snapshots and teleports in the same frame, to where the holder already stands.
            if (!inUse || !IsOwner || !playerHeldBy || !StartOfRound.Instance.shipHasLanded) return;
            // Because nextLagDistance is below nextLagInterval, the snapshot normally comes first.
            // The second test still forces a snapshot on any frame that reaches the interval
            // without one.
            if (!hasChosenNextPos && (Time.time - lastTimeLagged >= nextLagDistance || Time.time - lastTimeLagged >= nextLagInterval))
            {
                hasChosenNextPos = true;
                previousPos = playerHeldBy.transform.position;
                previousRot = playerHeldBy.transform.eulerAngles;

                wasInside = playerHeldBy.isInsideFactory;
                wasInShip = playerHeldBy.isInHangarShipRoom;

                // The parent is read fresh at each snapshot. With no parent, previousRelativePos
                // keeps its older value but parentTransform is null, so the server keeps the sent
                // world position.
                parentTransform = playerHeldBy.transform.parent;
                if (parentTransform) previousRelativePos = parentTransform.InverseTransformPoint(previousPos);
            }

            // Between snapshot and teleport, the method returns here every frame.
            if (Time.time - lastTimeLagged < nextLagInterval) return;
            
            lastTimeLagged = Time.time;
            // The cast playerClientId is used directly by both RPCs as an index into
            // allPlayerScripts.
            TeleportPlayerServerRpc((int)playerHeldBy.playerClientId, previousPos, wasInside, wasInShip);

            // Rotation is restored only on this owning peer, straight after the request is made.
            playerHeldBy.transform.eulerAngles = previousRot;

            ChangeNextLagInterval();
        }

        [ServerRpc(RequireOwnership = false)]
        public void TeleportPlayerServerRpc(int playerId, Vector3 position, bool inside = true, bool insideShip = false)
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ServerRpcParams serverRpcParams = default(ServerRpcParams);

                // Caller side: unless already running in the Server stage, any client or host
                // writes the arguments in this order and sends them reliably. The handler below
                // must read them back in the same order.
                if (__rpc_exec_stage != __RpcExecStage.Server && (networkManager.IsClient || networkManager.IsHost))
                {
                    bufferWriter = __beginSendServerRpc(2589013798u, serverRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, playerId);
                    bufferWriter.WriteValueSafe(ref position);
                    bufferWriter.WriteValueSafe(ref inside, default(FastBufferWriter.ForPrimitives));
                    bufferWriter.WriteValueSafe(ref insideShip, default(FastBufferWriter.ForPrimitives));
                    __endSendServerRpc(ref bufferWriter, 2589013798u, serverRpcParams, RpcDelivery.Reliable);
                }

                // Server side: reached only after the handler sets the stage to Server. Resetting
                // the stage to None first makes the client RPC call below send a message instead
                // of running its body directly.
                if (__rpc_exec_stage == __RpcExecStage.Server && (networkManager.IsServer || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;
                    // Indexes outside allPlayerScripts are dropped before any lookup.
                    if (playerId < 0 || playerId >= StartOfRound.Instance.allPlayerScripts.Length) return;
                    Vector3 overridePosition = position;
                    // The parent and relative spot are only this peer's own while it holds the
                    // router; a lag sent by another client keeps the position that client sent.
                    if (IsOwner && parentTransform) overridePosition = parentTransform.TransformPoint(previousRelativePos);
                    TeleportPlayerClientRpc(playerId, overridePosition, inside, insideShip);
                }
            }
        }

        [ClientRpc]
        public void TeleportPlayerClientRpc(int playerId, Vector3 position, bool inside = true, bool insideShip = false)
        {
            NetworkManager networkManager = base.NetworkManager;
            if (networkManager != null && networkManager.IsListening)
            {
                FastBufferWriter bufferWriter;
                ClientRpcParams clientRpcParams = default(ClientRpcParams);

                // The server or host writes the same four values, in the same order, for all
                // clients.
                if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
                {
                    bufferWriter = __beginSendClientRpc(1725270293u, clientRpcParams, RpcDelivery.Reliable);
                    BytePacker.WriteValueBitPacked(bufferWriter, playerId);
                    bufferWriter.WriteValueSafe(ref position);
                    bufferWriter.WriteValueSafe(ref inside, default(FastBufferWriter.ForPrimitives));
                    bufferWriter.WriteValueSafe(ref insideShip, default(FastBufferWriter.ForPrimitives));
                    __endSendClientRpc(ref bufferWriter, 1725270293u, clientRpcParams, RpcDelivery.Reliable);
                }

                // Runs on every client, host included; a server that is not also a client never
                // reaches this body.
                if (__rpc_exec_stage == __RpcExecStage.Execute && (networkManager.IsClient || networkManager.IsHost))
                {
                    __rpc_exec_stage = __RpcExecStage.None;
                    if (playerId < 0 || playerId >= StartOfRound.Instance.allPlayerScripts.Length) return;
                    PlayerControllerB playerControllerB = StartOfRound.Instance.allPlayerScripts[playerId];

                    // Sinking, any trigger animation, ladder and interact state are cleared, and
                    // the inside/ship flags set, before TeleportPlayer moves the player. The
                    // velocity fields are zeroed first as well.
                    playerControllerB.StopSinkingServerRpc();
                    if (playerControllerB.currentTriggerInAnimationWith)
                    {
                        playerControllerB.currentTriggerInAnimationWith.CancelAnimationExternally();
                    }

                    playerControllerB.inSpecialInteractAnimation = false;
                    playerControllerB.isClimbingLadder = false;
                    playerControllerB.isInHangarShipRoom = insideShip;
                    playerControllerB.isInsideFactory = inside;

                    playerControllerB.averageVelocity = 0f;
                    playerControllerB.velocityLastFrame = Vector3.zero;

                    playerControllerB.TeleportPlayer(position);

                    // Reverb is skipped when the scene has no AudioReverbPresets. Otherwise preset
                    // 2 is applied inside the factory and preset 3 anywhere else, with the presets
                    // looked up again on each call.
                    if (!FindObjectOfType<AudioReverbPresets>()) return;
                    if (playerControllerB.isInsideFactory)
                        FindObjectOfType<AudioReverbPresets>().audioPresets[2].ChangeAudioReverbForPlayer(playerControllerB);
                    else
                        FindObjectOfType<AudioReverbPresets>().audioPresets[3].ChangeAudioReverbForPlayer(playerControllerB);
                }
            }
        }

        [RuntimeInitializeOnLoadMethod]
        internal static void InitializeRPCS_RouterBehaviour()
        {
            // Registers both handlers in the static table at load. The keys must equal the ids
            // passed to the send calls above, or incoming messages will not reach these methods.
            NetworkManager.__rpc_func_table[2589013798u] = __rpc_handler_2589013798;
            NetworkManager.__rpc_func_table[1725270293u] = __rpc_handler_1725270293;
        }

        private static void __rpc_handler_2589013798(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            // Reads the arguments in the order TeleportPlayerServerRpc wrote them, reruns that
            // method in the Server stage so its server body executes, then resets the stage.
            ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
            reader.ReadValueSafe(out Vector3 position);
            reader.ReadValueSafe(out bool inside, default(FastBufferWriter.ForPrimitives));
            reader.ReadValueSafe(out bool insideShip, default(FastBufferWriter.ForPrimitives));
            target.__rpc_exec_stage = __RpcExecStage.Server;
            ((RouterBehaviour)target).TeleportPlayerServerRpc(playerId, position, inside, insideShip);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }

        private static void __rpc_handler_1725270293(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if (networkManager == null || !networkManager.IsListening) return;
            // Same pattern for the client side: read in write order, rerun in the Execute stage,
            // then reset.
            ByteUnpacker.ReadValueBitPacked(reader, out int playerId);
            reader.ReadValueSafe(out Vector3 position);
            reader.ReadValueSafe(out bool inside, default(FastBufferWriter.ForPrimitives));
            reader.ReadValueSafe(out bool insideShip, default(FastBufferWriter.ForPrimitives));
            target.__rpc_exec_stage = __RpcExecStage.Execute;
            ((RouterBehaviour)target).TeleportPlayerClientRpc(playerId, position, inside, insideShip);
            target.__rpc_exec_stage = __RpcExecStage.None;
        }
    }
}
