// Stand-in for the LCTarotCard plug-in's Networker (LCTarrotCard): its network handler, of which the
// plug-in calls the player damage and health RPCs. The host spawns one the first time it is asked for.
// As in this build, RPCs without weaving are plain calls.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace LCTarrotCard
{
    public class Networker : NetworkBehaviour
    {
        private static Networker _instance;

        public static Networker Instance
        {
            get
            {
                if (_instance == null && NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
                {
                    var obj = new GameObject("LCTarotCard Networker", typeof(NetworkObject));
                    obj.AddComponent<Networker>();
                    obj.GetComponent<NetworkObject>().Spawn();
                }
                return _instance;
            }
        }

        public override void OnNetworkSpawn()
        {
            _instance = this;
            base.OnNetworkSpawn();
        }

        public override void OnNetworkDespawn()
        {
            if (_instance == this) _instance = null;
            base.OnNetworkDespawn();
        }

        [ServerRpc(RequireOwnership = false)]
        public void DamagePlayerServerRpc(int playerId, int damage, Vector3 force, CauseOfDeath causeOfDeath)
        {
            PlayerControllerB player = GetPlayer(playerId);
            if (player == null) return;
            player.DamagePlayer(damage, true, true, causeOfDeath, 0, false, force);
        }

        [ClientRpc]
        public void SetPlayerHealthClientRpc(int playerId, int health)
        {
            PlayerControllerB player = GetPlayer(playerId);
            if (player == null || player.isPlayerDead) return;
            player.health = Mathf.Clamp(health, 0, 100);
            if (player.health >= 10) player.MakeCriticallyInjured(false);
            if (player.IsOwner && HUDManager.Instance != null) HUDManager.Instance.UpdateHealthUI(player.health, false);
        }

        private static PlayerControllerB GetPlayer(int playerId)
        {
            PlayerControllerB[] players = StartOfRound.Instance != null ? StartOfRound.Instance.allPlayerScripts : null;
            return players != null && playerId >= 0 && playerId < players.Length ? players[playerId] : null;
        }
    }
}
