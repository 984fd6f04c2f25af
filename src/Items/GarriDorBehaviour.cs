/*
 * Implements a held item that plays voice clips now and then and, when used, strikes whichever
 * enemy or player is in front of its holder. On the owning client, Update scans for a target every
 * 0.1 s to refresh the HUD tips, and on its own randomized timer asks the server to play a clip.
 * Using the item sends CheckHitServerRpc: the server repeats the scan, rolls for the outcome and
 * sends the results to clients through ClientRpcs. Every RPC follows the same hand-written Netcode
 * pattern, with numeric ids that must match the registrations in __initializeRpcs.
 */
using System;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

internal class GarriDorBehaviour : PhysicsProp
{
    /// <summary>
    /// Fetched from the prefab in Start rather than created, so the prefab must carry an
    /// AudioSource.
    /// </summary>
    public AudioSource itemAudio;
    /// <summary>
    /// rng drives clip choice and the two outcome rolls; the separate random, created in Start,
    /// drives the emission timers and the emit chance roll.
    /// </summary>
    private readonly System.Random rng = new();
    private float lastTimeEmitSound;
    /// <summary>
    /// Percent chance that an expired timer actually plays a clip; UpdateSoundEmit keeps it between
    /// 40 and 100 after each attempt.
    /// </summary>
    private int emitSoundChance = 60;
    /// <summary>
    /// Seconds between emission attempts while not held (20 to under 120); the next field is the
    /// held interval (5 to under 40). Both are re-rolled after every attempt.
    /// </summary>
    private float nextEmitIn;
    private float nextEmitInHeld;

    /// <summary>
    /// Throttles PreviewTarget in Update to at most one scan per 0.1 s.
    /// </summary>
    private float lastTimeCheckTarget = 0f;
    /// <summary>
    /// Client id of the player named in the control tip, or -1 for none; only PreviewTarget writes
    /// it, and SetControlTipsForItem uses it as an index into allPlayerScripts.
    /// </summary>
    private int targetPlayerId = -1;
    private bool hasTargetEnemy = false;
    
    /// <summary>
    /// Layer mask shared by the server hit scan and the local preview scan.
    /// </summary>
    internal const int KILL_MASK = 1084754248;
    private System.Random random;

    public override void Start()
    {
        base.Start();
        itemAudio = gameObject.GetComponent<AudioSource>();
        lastTimeEmitSound = Time.time;
        random = new System.Random();
        // NextDouble returns a value in [0,1), so this yields 20 to just under 120 seconds, and
        // the next line yields 5 to just under 40.
        nextEmitIn = (float)(random.NextDouble() * 100) + 20;
        nextEmitInHeld = (float)(random.NextDouble() * 35) + 5f;
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        base.ItemActivate(used, buttonDown);
        // Releases are ignored, as are uses in orbit or before the ship has landed.
        if (deactivated
            || !buttonDown
            || StartOfRound.Instance == null
            || StartOfRound.Instance.inShipPhase
            || !StartOfRound.Instance.shipHasLanded)
        {
            return;
        }

        if (!isHeld || playerHeldBy == null)
        {
            return;
        }

        // Only the owning client sends the request, so one press produces one server check.
        if (!IsOwner)
        {
            return;
        }

        CheckHitServerRpc();
    }


    /// <summary>
    /// When called on a client, the first block sends id 1023985138 to the server. The server's
    /// handler re-enters with the exec stage set to Server, which passes the second check and runs
    /// the body. RequireOwnership = false lets any peer send it.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void CheckHitServerRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        if (__rpc_exec_stage != __RpcExecStage.Server && (NetworkManager.IsClient || NetworkManager.IsHost))
        {
            ServerRpcParams server_rpc_params = default;
            FastBufferWriter __buffer = __beginSendServerRpc(1023985138u, server_rpc_params, RpcDelivery.Reliable);
            __endSendServerRpc(ref __buffer, 1023985138u, server_rpc_params, RpcDelivery.Reliable);
        }
        if (__rpc_exec_stage != __RpcExecStage.Server || !NetworkManager.IsServer && !NetworkManager.IsHost)
        {
            return;
        }
        __rpc_exec_stage = __RpcExecStage.None;
        
        // Sweeps a sphere of radius 0.8 for 4 units along the holder's camera forward, starting
        // 0.35 units to the camera's left. The first qualifying hit in array order decides the
        // target.
        RaycastHit[] objects = Physics.SphereCastAll(playerHeldBy.gameplayCamera.transform.position + playerHeldBy.gameplayCamera.transform.right * -0.35f, 0.8f, playerHeldBy.gameplayCamera.transform.forward, 4f, KILL_MASK, QueryTriggerInteraction.Collide);
        // Rolled before the scan; values 0 to 9 (10 of 100) turn the strike on the holder below.
        int percent = rng.Next(0, 100);
        EnemyAI firstEnemy = null;
        bool hasTargetPlayer = false;
        // This local ulong is separate from the int field of the same name that drives the HUD.
        ulong targetPlayerId = 0;
        foreach (RaycastHit hit in objects)
        {
            // Skips hits without IHittable, the holder's own transform, and points blocked from
            // the camera by room or default colliders. Hits with a zero point, which Unity reports
            // for shapes already overlapping at the start, skip the line-of-sight test.
            if (!hit.transform.TryGetComponent<IHittable>(out _)
                || hit.transform == playerHeldBy.transform
                || (hit.point != Vector3.zero &&
                    Physics.Linecast(playerHeldBy.gameplayCamera.transform.position,hit.point, out _, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)))
            {
                continue;
            }

            // For each hit, a living enemy is checked before a living, controlled player, and the
            // loop stops at the first match.
            EnemyAICollisionDetect enemyCollision = hit.collider.GetComponent<EnemyAICollisionDetect>();
            if (enemyCollision != null && enemyCollision.mainScript != null && !enemyCollision.mainScript.isEnemyDead)
            {
                firstEnemy = enemyCollision.mainScript;
                break;
            }
            if ((hit.transform.GetComponent<PlayerControllerB>() != null && !hit.transform.GetComponent<PlayerControllerB>().isPlayerDead && hit.transform.GetComponent<PlayerControllerB>().isPlayerControlled))
            {
                targetPlayerId = hit.transform.GetComponent<PlayerControllerB>().playerClientId;
                hasTargetPlayer = true;
                break;
            }
        }

        bool shouldLoseItem = false;
        // Rolled here but read only after the strike; values 0 to 80 (81 of 100) consume the item.
        int loseItemPercent = rng.Next(0, 100);
        // With no target, clip 4 plays and the item is kept; neither roll has any effect.
        if (firstEnemy == null && !hasTargetPlayer)
        {
            PlaySoundServerRpc(4);
            return;
        }
     
        // Example: percent 7 kills the holder even when an enemy was found; percent 42 with an
        // enemy deals 100 damage to it on the server, crediting the holder.
        if (percent < 10)
        {
            PlayerDieClientRpc(playerHeldBy.playerClientId);
        }
        else
        {
            if (firstEnemy != null)
            {
                firstEnemy.HitEnemyOnLocalClient(100, default, playerHeldBy);
            }
            else if (hasTargetPlayer)
            {
                PlayerDieClientRpc(targetPlayerId);
            }
        }
        // The same clip id 4 as a miss, played after any strike.
        PlaySoundServerRpc(4);
        // Example: a loseItemPercent of 80 deletes the item, while 81 keeps it.
        if (loseItemPercent <= 80 || shouldLoseItem)
        {
            // A host also receives DeleteClientRpc as a client, so only a server that is not a
            // host deletes its own copy directly.
            if (!IsHost)
            {
                Delete();
            }
            DeleteClientRpc();
        }
    }

    public override void Update()
    {
        base.Update();
        // Only the owner previews, and only while holding the item unpocketed and
        // Miscs.CheckPlayer accepts the holder.
        if(IsOwner && isHeld && !deactivated && Miscs.CheckPlayer(playerHeldBy) && Time.time - lastTimeCheckTarget > 0.1f && !isPocketed) 
        {
            lastTimeCheckTarget = Time.time;
            PreviewTarget();
        }
        
        // Precedence groups this as (not held and ground timer not expired) or (held and held
        // timer not expired), so the timer for the current state decides. Example: held,
        // nextEmitInHeld 12, 10 s elapsed: returns.
        if (!IsOwner || deactivated || ((Time.time - lastTimeEmitSound) <= nextEmitIn && !isHeld || (Time.time - lastTimeEmitSound) <= nextEmitInHeld && isHeld))
        {
            return;
        }

        // The timer restarts whether or not a clip plays, and UpdateSoundEmit re-rolls both
        // intervals.
        lastTimeEmitSound = Time.time;
        bool soundHasPlayed = random.Next(0, 100) < emitSoundChance;
        if (soundHasPlayed)
        {
            // The owner makes a noise at radius 15 and loudness 0.7; the server adds its own in
            // PlaySoundServerRpc.
            RoundManager.Instance.PlayAudibleNoise(transform.position, 15, 0.7f);
            PlaySoundServerRpc(rng.Next(0, Assets.PlanClips.Count));
        }
        
        UpdateSoundEmit(soundHasPlayed);
    }

    /// <summary>
    /// Runs the same sweep and filters as CheckHitServerRpc, but locally and only for the HUD. It
    /// also rejects the holder's own PlayerControllerB.
    /// </summary>
    private void PreviewTarget()
    {
        RaycastHit[] objects = Physics.SphereCastAll(playerHeldBy.gameplayCamera.transform.position + playerHeldBy.gameplayCamera.transform.right * -0.35f, 0.8f, playerHeldBy.gameplayCamera.transform.forward, 4f, KILL_MASK, QueryTriggerInteraction.Collide);
        EnemyAI firstEnemy = null;
        bool hasTargetPlayer = false;
        ulong foundPlayerId = 0;
        foreach (RaycastHit hit in objects)
        {
            if (!hit.transform.TryGetComponent<IHittable>(out _)
                || hit.transform == playerHeldBy.transform
                || (hit.point != Vector3.zero &&
                    Physics.Linecast(playerHeldBy.gameplayCamera.transform.position,hit.point, out _, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)))
            {
                continue;
            }

            EnemyAICollisionDetect enemyCollision = hit.collider.GetComponent<EnemyAICollisionDetect>();
            if (enemyCollision != null && enemyCollision.mainScript != null && !enemyCollision.mainScript.isEnemyDead)
            {
                firstEnemy = enemyCollision.mainScript;
                break;
            }
            if ((hit.transform.GetComponent<PlayerControllerB>() != null && !hit.transform.GetComponent<PlayerControllerB>().isPlayerDead && hit.transform.GetComponent<PlayerControllerB>().isPlayerControlled) && hit.transform.GetComponent<PlayerControllerB>() != playerHeldBy)
            {
                foundPlayerId = hit.transform.GetComponent<PlayerControllerB>().playerClientId;
                hasTargetPlayer = true;
                break;
            }
        }

        // The loop breaks on the first match, so at most one of hasTargetPlayer and firstEnemy is
        // set.
        if (hasTargetPlayer)
        {
            targetPlayerId = (int)foundPlayerId;
            hasTargetEnemy = false;
        } else if (firstEnemy != null)
        {
            targetPlayerId = -1;
            hasTargetEnemy = true;
        }
        else
        {
            targetPlayerId = -1;
            hasTargetEnemy = false;
        }

        if(!isPocketed) SetControlTipsForItem();
    }

    /// <summary>
    /// Three tip sets: a notice that the item can't be used in orbit or before landing; the base
    /// item tips with no target; or drop plus a line naming the target player or an enemy.
    /// </summary>
    public override void SetControlTipsForItem()
    {
        if (StartOfRound.Instance.inShipPhase || !StartOfRound.Instance.shipHasLanded)
        {
            HUDManager.Instance.ChangeControlTipMultiple([$"Drop {itemProperties.itemName} : [G]", "Impossible d'utiliser maintenant"], false, null);
        } else if (targetPlayerId == -1 && !hasTargetEnemy)
        {
            base.SetControlTipsForItem();
        }
        else
        {
            string secondaryText = string.Empty;
            if (targetPlayerId != -1)
            {
                // targetPlayerId is a client id, used here directly as an index into
                // allPlayerScripts.
                secondaryText = $"Executer le plan sur {StartOfRound.Instance.allPlayerScripts[targetPlayerId].playerUsername} : [LMB]";
            } else if (hasTargetEnemy)
            {
                secondaryText = $"Executer le plan sur l'ennemi : [LMB]";
            }
            
            HUDManager.Instance.ChangeControlTipMultiple([$"Drop {itemProperties.itemName} : [G]", secondaryText], false, null);
        }
    }

    private void UpdateSoundEmit(bool soundHasPlayed)
    {
        // A missed attempt raises the chance by 20, up to 100; a played one lowers it by 20, down
        // to 40. From 60: play gives 40, play again stays 40, then two misses give 80.
        emitSoundChance = !soundHasPlayed ? Mathf.Min(100, emitSoundChance + 20) : Mathf.Max(40, emitSoundChance - 20);
        nextEmitIn = (float)(random.NextDouble() * 100) + 20;
        nextEmitInHeld = (float)(random.NextDouble() * 35) + 5f;
    }

    /// <summary>
    /// Server side: registers a noise at radius 13 and loudness 0.8, flagged as inside the ship
    /// when the item is in the ship room with the hangar doors closed, then tells every client to
    /// play the clip.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PlaySoundServerRpc(int soundID)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        if (__rpc_exec_stage != __RpcExecStage.Server && (NetworkManager.IsClient || NetworkManager.IsHost))
        {
            ServerRpcParams server_rpc_params = default;
            FastBufferWriter __buffer = __beginSendServerRpc(574780111u, server_rpc_params, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(__buffer, soundID);
            __endSendServerRpc(ref __buffer, 574780111u, server_rpc_params, RpcDelivery.Reliable);
        }
        if (__rpc_exec_stage != __RpcExecStage.Server || !NetworkManager.IsServer && !NetworkManager.IsHost)
        {
            return;
        }
        __rpc_exec_stage = __RpcExecStage.None;
        RoundManager.Instance.PlayAudibleNoise(transform.position, 13f, 0.8f, 0, isInShipRoom && StartOfRound.Instance.hangarDoorsClosed, 0);
        // A server that is not a host doesn't run the ClientRpc body, so it plays the clip here; a
        // host plays it once through the ClientRpc.
        if(!IsHost) PlaySoundWithId(soundID);
        PlaySoundClientRpc(soundID);
    }

    /// <summary>
    /// The server sends id 859882352 with the clip id, and each client's handler re-enters with
    /// stage Server and plays the clip.
    /// </summary>
    [ClientRpc]
    public void PlaySoundClientRpc(int soundId)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        if (__rpc_exec_stage != __RpcExecStage.Server && (NetworkManager.IsServer || NetworkManager.IsHost))
        {
            ClientRpcParams client_rpc_params = default;
            FastBufferWriter __buffer = __beginSendClientRpc(859882352u, client_rpc_params, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(__buffer, soundId);
            __endSendClientRpc(ref __buffer, 859882352u, client_rpc_params, RpcDelivery.Reliable);
        }
        if (__rpc_exec_stage != __RpcExecStage.Server || !NetworkManager.IsClient && !NetworkManager.IsHost)
        {
            return;
        }
        __rpc_exec_stage = __RpcExecStage.None;
        PlaySoundWithId(soundId);
    }
    
    /// <summary>
    /// Runs Delete on every client, including the host.
    /// </summary>
    [ClientRpc]
    public void DeleteClientRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        if (__rpc_exec_stage != __RpcExecStage.Server && (NetworkManager.IsServer || NetworkManager.IsHost))
        {
            ClientRpcParams client_rpc_params = default;
            FastBufferWriter __buffer = __beginSendClientRpc(2106699455u, client_rpc_params, RpcDelivery.Reliable);
            __endSendClientRpc(ref __buffer, 2106699455u, client_rpc_params, RpcDelivery.Reliable);
        }
        
        if (__rpc_exec_stage != __RpcExecStage.Server || !NetworkManager.IsClient && !NetworkManager.IsHost)
        {
            return;
        }
        __rpc_exec_stage = __RpcExecStage.None;        
        Delete();
    }

    /// <summary>
    /// Broadcast to all clients; PlayerDie then acts only on the client that owns the target
    /// player's object.
    /// </summary>
    [ClientRpc]
    public void PlayerDieClientRpc(ulong playerID)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        if (__rpc_exec_stage != __RpcExecStage.Server && (NetworkManager.IsServer || NetworkManager.IsHost))
        {
            ClientRpcParams client_rpc_params = default;
            FastBufferWriter __buffer = __beginSendClientRpc(2720042367u, client_rpc_params, RpcDelivery.Reliable);
            BytePacker.WriteValueBitPacked(__buffer, playerID);
            __endSendClientRpc(ref __buffer, 2720042367u, client_rpc_params, RpcDelivery.Reliable);
        }
        
        if (__rpc_exec_stage != __RpcExecStage.Server || !NetworkManager.IsClient && !NetworkManager.IsHost)
        {
            return;
        }
        __rpc_exec_stage = __RpcExecStage.None;        
        PlayerDie(playerID);
    }

    /// <summary>
    /// Hands the holder to DestroyObjectInHand and sets deactivated, which makes ItemActivate and
    /// most of Update return early.
    /// </summary>
    public void Delete()
    {
        this.DestroyObjectInHand(playerHeldBy);
        deactivated = true;
    }

    public void PlayerDie(ulong playerID)
    {
        foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
        {
            // The IsOwner check means the kill runs only on the client controlling that player. It
            // passes zero velocity, true for spawning a body, and Kicking as the cause.
            if (player.playerClientId == playerID && player.IsOwner)
            {
                player.KillPlayer(Vector3.zero, true, causeOfDeath: CauseOfDeath.Kicking);
            }
        }

    }

    /// <summary>
    /// id must be a valid index into Assets.PlanClips; callers pass a random index below Count or
    /// the fixed 4.
    /// </summary>
    public void PlaySoundWithId(int id) => itemAudio.PlayOneShot(Assets.PlanClips[id]);

    /// <summary>
    /// Maps each numeric id to its static handler; each id must equal the one passed when the
    /// matching RPC is sent.
    /// </summary>
    protected override void __initializeRpcs()
    {
        __registerRpc(1023985138u, __rpc_handler_1023985138, "CheckHitServerRpc");
        __registerRpc(574780111u, __rpc_handler_574780111, "PlaySoundServerRpc");
        __registerRpc(859882352u, __rpc_handler_859882352, "PlaySoundClientRpc");
        __registerRpc(2106699455u, __rpc_handler_2106699455, "DeleteClientRpc");
        __registerRpc(2720042367u, __rpc_handler_2720042367, "PlayerDieClientRpc");
        base.__initializeRpcs();
    }

    /// <summary>
    /// Each handler reads arguments in the order they were written, sets the exec stage to Server
    /// so the RPC body runs instead of resending, then resets the stage.
    /// </summary>
    private static void __rpc_handler_1023985138(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening)
        {
            return;
        }
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((GarriDorBehaviour)target).CheckHitServerRpc();
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_574780111(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening)
        {
            return;
        }
        ByteUnpacker.ReadValueBitPacked(reader, out int soundID);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((GarriDorBehaviour)target).PlaySoundServerRpc(soundID);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_859882352(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening)
        {
            return;
        }
        ByteUnpacker.ReadValueBitPacked(reader, out int soundId);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((GarriDorBehaviour)target).PlaySoundClientRpc(soundId);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_2106699455(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening)
        {
            return;
        }
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((GarriDorBehaviour)target).DeleteClientRpc();
        target.__rpc_exec_stage = __RpcExecStage.None;
    }

    private static void __rpc_handler_2720042367(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams)
    {
        NetworkManager networkManager = target.NetworkManager;
        if (networkManager == null || !networkManager.IsListening)
        {
            return;
        }
        ByteUnpacker.ReadValueBitPacked(reader, out ulong playerID);
        target.__rpc_exec_stage = __RpcExecStage.Server;
        ((GarriDorBehaviour)target).PlayerDieClientRpc(playerID);
        target.__rpc_exec_stage = __RpcExecStage.None;
    }
}
