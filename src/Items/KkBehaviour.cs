/*
 * Makes a grabbable item that its owner throws on use, toward a point found by raycasting from the
 * holder's camera. The item flies there along hand-built animation curves and explodes when it
 * lands. Awake builds the curves, and FallWithCurve samples them each frame by fallTime. On
 * landing, only the owner rolls a 1-in-30 chance and sends the result through ExplodeServerRpc.
 * The server relays it with ExplodeClientRpc, and each receiving client spawns the explosion
 * locally; the rare roll gives the larger blast and destroys the item.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class KkBehaviour : GrabbableObject
{
  /// <summary>
  /// Horizontal progress from start to target as fallTime goes from 0 to 1; it starts with slope 2
  /// and flattens at 1, so the item covers ground fast early and eases in.
  /// </summary>
  private AnimationCurve fallCurve;
  /// <summary>
  /// Vertical progress for throws longer than 5 units: it reaches the floor at fallTime 0.5 and
  /// stays there, so there is no bounce.
  /// </summary>
  private AnimationCurve verticalFallCurveNoBounce;
  /// <summary>
  /// Vertical progress for short throws: it touches the floor at 0.5, and the -2 outgoing tangents
  /// at 0.5 and 0.75 pull the curve back below 1 between keys. That gives two shrinking hops before
  /// it settles at 1.
  /// </summary>
  private AnimationCurve verticalFallCurve;

  /// <summary>
  /// The Keyframe arguments are time, value, in tangent, out tangent, in weight and out weight.
  /// </summary>
  public void Awake()
  {
    this.fallCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f, 2f, 2f, 0.0f, 0.5f), new Keyframe(1f, 1f, 0.0f, 0.0f, 0.5f, 0.0f));
    this.verticalFallCurveNoBounce = new AnimationCurve(new Keyframe(0.0f, 0.0f, 2f, 2f, 0.0f, 0.3f), new Keyframe(0.5f, 1f, 2f, 0.0f, 0.2f, 1f), new Keyframe(1f, 1f));
    this.verticalFallCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f, 2f, 2f, 0.0f, 0.3f), new Keyframe(0.5f, 1f, 2f, -2f, 0.3f, 0.3f), new Keyframe(0.75f, 1f, 2f, -2f, 0.1f, 0.1f), new Keyframe(1f, 1f, 2f, 0.0f, 0.05f, 0.0f));
  }

  public override void ItemActivate(bool used, bool buttonDown = true)
  {
    base.ItemActivate(used, buttonDown);
    // Only the owner computes the throw, since GetThrowDestination reads the holder's camera.
    if (!this.IsOwner)
      return;
    this.playerHeldBy.DiscardHeldObject(true, null, this.GetThrowDestination(), true);
  }

  public override void FallWithCurve()
  {
    // Straight-line throw distance; it divides both the rotation rate and the fallTime step below.
    float magnitude = (this.startFallingPosition - this.targetFloorPosition).magnitude;
    // Turns toward the item's resting pitch and roll while keeping its current yaw; the Lerp
    // factor 14·dt/distance makes long throws settle their rotation more slowly.
    this.transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.Euler(this.itemProperties.restingRotation.x, this.transform.eulerAngles.y, this.itemProperties.restingRotation.z), 14f * Time.deltaTime / magnitude);
    // Its y is discarded and replaced by the vertical curve below, so the two axes follow separate
    // timing.
    Vector3 horizontalPosition = Vector3.Lerp(this.startFallingPosition, this.targetFloorPosition, this.fallCurve.Evaluate(this.fallTime));
    AnimationCurve verticalCurve = magnitude > 5f ? this.verticalFallCurveNoBounce : this.verticalFallCurve;
    // Sets localPosition from the horizontal point, with a y interpolated between the start and
    // target heights.
    this.transform.localPosition = Vector3.Lerp(new Vector3(horizontalPosition.x, this.startFallingPosition.y, horizontalPosition.z), new Vector3(horizontalPosition.x, this.targetFloorPosition.y, horizontalPosition.z), verticalCurve.Evaluate(this.fallTime));
    // The trip lasts about distance/12 seconds: for 6 units each second adds 2, so fallTime
    // reaches 1 after 0.5 s.
    this.fallTime += Mathf.Abs(Time.deltaTime * 12f / magnitude);
  }

  public override void OnHitGround()
  {
    // The base landing handling runs before the explosion is requested.
    base.OnHitGround();
    // Only the owner sends, because ExplodeServerRpc rejects callers that do not own the object.
    if (!this.IsOwner)
      return;
    // Random.Range with int bounds excludes 30, so the roll is 0 to 29 and the destroy path has a
    // 1-in-30 chance.
    this.ExplodeServerRpc(Random.Range(0, 30) == 0);
  }

  /// <summary>
  /// Two raycasts: forward from the holder's camera to find where the throw stops, then straight
  /// down to find the floor under that point.
  /// </summary>
  private Vector3 GetThrowDestination()
  {
    Ray ray = new Ray(this.playerHeldBy.gameplayCamera.transform.position, this.playerHeldBy.gameplayCamera.transform.forward);
    RaycastHit hitInfo;
    // On a hit within 12 units, the point is pulled 0.05 back along the ray so it sits just in
    // front of the surface; with no hit it is 10 units ahead.
    Vector3 point1 = Physics.Raycast(ray, out hitInfo, 12f, 268437761, QueryTriggerInteraction.Ignore) ? ray.GetPoint(hitInfo.distance - 0.05f) : ray.GetPoint(10f);
    ray = new Ray(point1, Vector3.down);
    // The floor point is lifted 0.05 so the item rests above the surface; if nothing lies within
    // 30 units below, the point 30 units down is returned.
    Vector3 point2 = Physics.Raycast(ray, out hitInfo, 30f, 268437761, QueryTriggerInteraction.Ignore) ? hitInfo.point + Vector3.up * 0.05f : ray.GetPoint(30f);
    return point2;
  }

  /// <summary>
  /// Same two raycasts as GetThrowDestination, from any origin and direction with a caller-chosen
  /// forward range; the no-hit point is 10 units ahead and the downward range is fixed at 30.
  /// </summary>
  public static Vector3 ThrowRaycast(Vector3 origin, Vector3 direction, float maxDistance)
  {
    Ray ray = new Ray(origin, direction);
    RaycastHit hitInfo;
    Vector3 point1 = Physics.Raycast(ray, out hitInfo, maxDistance, 268437761, QueryTriggerInteraction.Ignore) ? ray.GetPoint(hitInfo.distance - 0.05f) : ray.GetPoint(10f);
    ray = new Ray(point1, Vector3.down);
    Vector3 point2 = Physics.Raycast(ray, out hitInfo, 30f, 268437761, QueryTriggerInteraction.Ignore) ? hitInfo.point + Vector3.up * 0.05f : ray.GetPoint(30f);
    return point2;
  }
            /// <summary>
            /// Owner-only server RPC carrying the destroy roll. Called locally, it writes destroy
            /// and sends it under id 1354726086; run by the handler on the server in the Execute
            /// stage, it forwards to ExplodeClientRpc.
            /// </summary>
            [ServerRpc]
            private void ExplodeServerRpc(bool destroy)
            {
                NetworkManager networkManager = base.NetworkManager;
                if ((object)networkManager != null && networkManager.IsListening)
                {
                    if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsClient || networkManager.IsHost))
                    {
                        // A non-owner logs an error and sends nothing.
                        if (OwnerClientId != networkManager.LocalClientId)
                        {
                            if (networkManager.LogLevel <= LogLevel.Normal)
                                Debug.LogError("Only the owner can invoke a ServerRpc that requires ownership!");
                            return;
                        }
                        ServerRpcParams serverRpcParams = default(ServerRpcParams);
                        FastBufferWriter bufferWriter = __beginSendServerRpc(1354726086u, serverRpcParams, RpcDelivery.Reliable);
                        bufferWriter.WriteValueSafe(in destroy);
                        __endSendServerRpc(ref bufferWriter, 1354726086u, serverRpcParams, RpcDelivery.Reliable);
                    }
                    if (__rpc_exec_stage == __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
                    {
                        // The stage is reset before relaying so the ExplodeClientRpc call takes
                        // its send branch.
                        __rpc_exec_stage = __RpcExecStage.Send;
                        ExplodeClientRpc(destroy);
                    }
                }
            }

            /// <summary>
            /// The server writes destroy and sends it; each client whose handler sets the Execute
            /// stage spawns the explosion at the item's current position.
            /// </summary>
            [ClientRpc]
            private void ExplodeClientRpc(bool destroy)
            {
                NetworkManager networkManager = base.NetworkManager;
                if ((object)networkManager != null && networkManager.IsListening)
                {
                    if (__rpc_exec_stage != __RpcExecStage.Execute && (networkManager.IsServer || networkManager.IsHost))
                    {
                        ClientRpcParams clientRpcParams = default(ClientRpcParams);
                        FastBufferWriter bufferWriter = __beginSendClientRpc(2041348253u, clientRpcParams, RpcDelivery.Reliable);
                        bufferWriter.WriteValueSafe(in destroy);
                        __endSendClientRpc(ref bufferWriter, 2041348253u, clientRpcParams, RpcDelivery.Reliable);
                    }
                    if (__rpc_exec_stage == __RpcExecStage.Execute && (networkManager.IsClient || networkManager.IsHost))
                    {
                        __rpc_exec_stage = __RpcExecStage.Send;
                        // A normal landing passes false and zeros with 5 last; the rare roll
                        // passes true, 0.4, 2, 40 and 20, then removes the item through
                        // DestroyObjectInHand with the current holder.
                        if (!destroy)
                            Landmine.SpawnExplosion(transform.position, false, 0f, 0f, 0, 5f);
                        else
                        {
                            Landmine.SpawnExplosion(transform.position, true, 0.4f, 2f, 40, 20f);
                            DestroyObjectInHand(playerHeldBy);
                        }
                    }
                }
            }

        protected override void __initializeVariables() { base.__initializeVariables(); }
        /// <summary>
        /// Registers each handler under the same id its send call uses, so incoming messages reach
        /// the handlers below.
        /// </summary>
        protected override void __initializeRpcs()
        {
            __registerRpc(1354726086u, __rpc_handler_1354726086, "ExplodeServerRpc");
            __registerRpc(2041348253u, __rpc_handler_2041348253, "ExplodeClientRpc");
            base.__initializeRpcs();
        }
        /// <summary>
        /// Runs on the server: it drops messages from anyone but the owner, reads destroy and runs
        /// the method in the Execute stage so it takes its server branch, then restores Send.
        /// </summary>
        private static void __rpc_handler_1354726086(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                if (rpcParams.Server.Receive.SenderClientId != target.OwnerClientId)
                {
                    if (networkManager.LogLevel <= LogLevel.Normal)
                        Debug.LogError("Only the owner can invoke a ServerRpc that requires ownership!");
                }
                else
                {
                    reader.ReadValueSafe(out bool destroy);
                    target.__rpc_exec_stage = __RpcExecStage.Execute;
                    ((KkBehaviour)target).ExplodeServerRpc(destroy);
                    target.__rpc_exec_stage = __RpcExecStage.Send;
                }
            }
        }

        /// <summary>
        /// Client receiver: reads destroy and runs ExplodeClientRpc in the Execute stage so the
        /// explosion is spawned here.
        /// </summary>
        private static void __rpc_handler_2041348253(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
        {
            NetworkManager networkManager = target.NetworkManager;
            if ((object)networkManager != null && networkManager.IsListening)
            {
                reader.ReadValueSafe(out bool destroy);
                target.__rpc_exec_stage = __RpcExecStage.Execute;
                ((KkBehaviour)target).ExplodeClientRpc(destroy);
                target.__rpc_exec_stage = __RpcExecStage.Send;
            }
        }

        protected internal override string __getTypeName() => nameof (KkBehaviour);
}
