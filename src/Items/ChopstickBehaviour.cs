/*
 * A held item that, on use, sweeps a sphere in front of the holder's camera and hits one target.
 * The owner asks the server through UseItemServerRpc. The server picks at most one enemy of three
 * listed types, or else one other living player. It applies enemy effects itself and sends a
 * ClientRpc that damages the player, plays the eat sound and restarts the cooldown on every
 * client. A bee hit can also destroy the item, with or without an explosion, through
 * DestroyItemClientRpc, which disables the component.
 */
using System;
using BepInEx.Configuration;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items
{
    public class ChopstickBehaviour : GrabbableObject
    {
        /// <summary>
        /// Cooldown anchor: use is allowed once Time.time is at least 0.5 s past this value.
        /// </summary>
        private float lastUseTime;
        AudioSource source;

        public override void Start()
        {
            base.Start();
            source = gameObject.GetComponent<AudioSource>();
        }
        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (playerHeldBy != null && buttonDown && enabled && Time.time - lastUseTime >= 0.5)
            {
                // Sets the anchor 0.45 s back, so a miss allows another try after 0.05 s. A hit
                // resets it to Time.time in UseItemClientRpc, which gives the full 0.5 s wait.
                lastUseTime = Time.time - 0.45f;
                this.UseItemServerRpc();
            }
        }

        public override void PlayDropSFX()
        {
            // A disabled chopstick has been destroyed, so it lands silently but is still marked as
            // grounded.
            if (!enabled)
            {
                hasHitGround = true;
            }
            else
            {
                base.PlayDropSFX();
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void UseItemServerRpc()
        {
            if (playerHeldBy != null && !playerHeldBy.isPlayerDead && playerHeldBy.isPlayerControlled)
            {
                // The sphere starts 0.35 units to the left of the camera and has radius 1.5 and
                // range 1.5. Trigger colliders count, so enemy collision triggers are found.
                RaycastHit[] raycastHits = Physics.SphereCastAll(playerHeldBy.gameplayCamera.transform.position + playerHeldBy.gameplayCamera.transform.right * -0.35f, 1.5f, playerHeldBy.gameplayCamera.transform.forward, 1.5f, GarriDorBehaviour.KILL_MASK, QueryTriggerInteraction.Collide);
                PlayerControllerB playerToHit = null;
                EnemyAI enemyToHit = null;
                foreach (RaycastHit hit in raycastHits)
                {
                    // Skips non-hittables and the holder. Skips anything whose line from the
                    // camera is blocked by level geometry. Hits that overlap the sphere at its
                    // start report a zero point, so they skip the line-of-sight test.
                    if (!hit.transform.TryGetComponent(out IHittable hittable) || hit.transform == playerHeldBy.transform || (hit.point != Vector3.zero && (Physics.Linecast(playerHeldBy.gameplayCamera.transform.position, hit.point, out RaycastHit _, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore))))
                    {
                        continue;
                    }
                    ModBase.Instance.logger.LogDebug("Hit something");
                    EnemyAICollisionDetect enemyAICollisionDetect = hit.collider.GetComponent<EnemyAICollisionDetect>();
                    if (enemyAICollisionDetect != null && enemyAICollisionDetect.mainScript != null)
                    {
                        ModBase.Instance.logger.LogDebug("Hit enemy of type " + enemyAICollisionDetect.mainScript.GetType());
                    }
                    // The first listed enemy found ends the loop, so it beats any player recorded
                    // earlier.
                    if (enemyAICollisionDetect != null && enemyAICollisionDetect.mainScript != null && 
                        (enemyAICollisionDetect.mainScript.GetType() == typeof(MouthDogAI) || 
                        enemyAICollisionDetect.mainScript.GetType() == typeof(CaveDwellerAI) ||
                        enemyAICollisionDetect.mainScript.GetType() == typeof(RedLocustBees)))
                    {
                        enemyToHit = enemyAICollisionDetect.mainScript;
                        ModBase.Instance.logger.LogDebug($"Hit enemytype : " + enemyAICollisionDetect.mainScript.GetType());
                        break;
                    }
                    // Only the first qualifying player is kept. Later players are ignored.
                    if (hit.transform.GetComponent<PlayerControllerB>() != null && !hit.transform.GetComponent<PlayerControllerB>().isPlayerDead && hit.transform.GetComponent<PlayerControllerB>().isPlayerControlled && playerToHit == null && hit.transform != playerHeldBy.transform)
                    {
                        playerToHit = hit.transform.GetComponent<PlayerControllerB>();
                        ModBase.Instance.logger.LogDebug($"Hit player : " + playerToHit.playerUsername + "; id : " + playerToHit.playerClientId);
                    }
                }
                bool enemyWasHit = false;
                bool playerWasHit = false;
                if (enemyToHit != null)
                {
                    if (enemyToHit.GetType() == typeof(MouthDogAI))
                    {
                        enemyToHit.KillEnemy(true);
                        enemyWasHit = true;
                    }
                    else if (enemyToHit.GetType() == typeof(CaveDwellerAI))
                    {
                        enemyToHit.GetComponent<NetworkObject>().Despawn(true);
                        enemyWasHit = true;
                    } else if (enemyToHit.GetType() == typeof(RedLocustBees))
                    {
                        enemyToHit.KillEnemy(true);
                        // Hitting bees costs the holder 20 damage, through another mod's networker
                        // if it is present.
                        LCTarrotCard.Networker.Instance?.DamagePlayerServerRpc((int)playerHeldBy.playerClientId, 20, new Vector3(), CauseOfDeath.Electrocution);
                        // Range(0, 100) yields 0–99. 0–65 (66 of 100) destroys the item, 66–70 (5
                        // of 100) destroys it with an explosion, and 71–99 keeps it.
                        int random = UnityEngine.Random.Range(0, 100);
                        if(random <= 65)
                        DestroyItemClientRpc();
                        else if(random <= 70)
                            DestroyAndExplodeClientRpc();
                        enemyWasHit = true;
                    }
                }
                // A player is hit only when no enemy was.
                if (playerToHit != null && !enemyWasHit)
                {
                    playerWasHit = true;
                }
                if (!playerWasHit && !enemyWasHit)
                {
                    return;
                }
                RoundManager.Instance.PlayAudibleNoise(transform.position, 17f, 0.3f, 0, isInShipRoom && StartOfRound.Instance.hangarDoorsClosed, 0);
                // The client id is 0 when there is no player, but the flag is then false, so the
                // id is not used.
                UseItemClientRpc(playerToHit != null && !enemyWasHit, (playerToHit == null) ? 0uL : playerToHit.playerClientId);
            }
        }

        [ClientRpc]
        private void UseItemClientRpc(bool needToHitPlayer, ulong playerToHit)
        {
            if (needToHitPlayer)
            {
                // Runs on every client with the same damage, 10, pushing the target along the
                // holder's up vector.
                StartOfRound.Instance.allPlayerScripts[playerToHit].DamagePlayer(10, true, true, CauseOfDeath.Mauling, 0, false, playerHeldBy.transform.up * 2f);
            }
            source.PlayOneShot(LCGarriDor.AssetLoader.Assets.EatClip);
            // Clears the 0.05 s retry set in ItemActivate and restarts the full cooldown.
            lastUseTime = Time.time;
        }

        [ClientRpc]
        private void DestroyAndExplodeClientRpc()
        {
            Landmine.SpawnExplosion(transform.position, true, 0f, 0f, 50, 0f, null, false);
            // The holder is killed only if still alive and controlled, since the explosion itself
            // may already have killed them.
            if(playerHeldBy && !playerHeldBy.isPlayerDead && playerHeldBy.isPlayerControlled) playerHeldBy.KillPlayer(playerHeldBy.transform.up, true, CauseOfDeath.Blast, 0, default(Vector3), false);
            DestroyItemClientRpc();
        }

        [ClientRpc]
        private void DestroyItemClientRpc()
        {
            // Disabling blocks further ItemActivate calls and silences PlayDropSFX.
            enabled = false;
            DestroyObjectInHand(playerHeldBy);
        }
    }
}
