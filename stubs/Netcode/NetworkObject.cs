// Stand-in for Netcode for GameObjects' NetworkObject (Unity.Netcode): Spawn gives the object a unique
// id from the NetworkManager, registers it as spawned and brings up the NetworkBehaviours on it and
// its children (variables, RPC handlers, OnNetworkSpawn); Despawn or destroying it takes them down.
// Ownership is a client id, the server's (0) unless changed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : MonoBehaviour
    {
        [NonSerialized] private ulong _networkObjectId;
        [NonSerialized] private bool _isSpawned;
        [NonSerialized] private ulong _ownerClientId = NetworkManager.ServerClientId;
        [NonSerialized] private List<NetworkBehaviour> _behaviours = new();

        public ulong NetworkObjectId => _networkObjectId;
        public bool IsSpawned => _isSpawned;
        public ulong OwnerClientId => _ownerClientId;
        public NetworkManager NetworkManager => NetworkManager.Singleton;

        /// <summary>
        /// destroyWithScene is ignored here and in SpawnWithOwnership; in Netcode for GameObjects
        /// it decides whether the object is destroyed when its scene unloads.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerClientId);

        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId);

        private void SpawnInternal(ulong ownerClientId)
        {
            var manager = NetworkManager;
            if (manager == null || !manager.IsListening)
                throw new InvalidOperationException("NetworkManager is not listening, start a server or host before spawning objects");
            if (!manager.IsServer)
                throw new InvalidOperationException("Only the server can spawn NetworkObjects");
            if (_isSpawned)
                throw new InvalidOperationException($"{name} is already spawned");
            if (gameObject.isAsset)
                throw new InvalidOperationException($"{name} is a prefab asset; instantiate it before spawning");

            _networkObjectId = manager.NextNetworkObjectId();
            _ownerClientId = ownerClientId;
            _isSpawned = true;
            manager.spawnedObjects[_networkObjectId] = this;

            _behaviours = GetComponentsInChildren<NetworkBehaviour>(true).Where(b => ReferenceEquals(b.NetworkObject, this)).ToList();
            foreach (var behaviour in _behaviours) behaviour.InitializeNetcode();
            foreach (var behaviour in _behaviours)
            {
                try { behaviour.OnNetworkSpawn(); }
                catch (Exception e) { EngineLoop.Report(e); }
            }
        }

        public void Despawn(bool destroy = true)
        {
            var manager = NetworkManager;
            if (manager == null || !manager.IsServer)
                throw new InvalidOperationException("Only the server can despawn NetworkObjects");
            if (!_isSpawned)
                throw new InvalidOperationException($"{name} is not spawned");
            TakeDown(manager);
            if (destroy) Destroy(gameObject);
        }

        public void ChangeOwnership(ulong newOwnerClientId)
        {
            var manager = NetworkManager;
            if (manager == null || !manager.IsServer)
                throw new InvalidOperationException("Only the server can change ownership");
            if (!_isSpawned)
                throw new InvalidOperationException($"{name} is not spawned; ownership can only change on a spawned object");
            // Only the id changes in this stub; Netcode for GameObjects also calls OnLostOwnership
            // and OnGainedOwnership on the object's NetworkBehaviours.
            _ownerClientId = newOwnerClientId;
        }

        private void TakeDown(NetworkManager manager)
        {
            _isSpawned = false;
            if (manager != null && manager.spawnedObjects.TryGetValue(_networkObjectId, out var registered) && ReferenceEquals(registered, this))
                manager.spawnedObjects.Remove(_networkObjectId);
            foreach (var behaviour in _behaviours)
            {
                try { behaviour.OnNetworkDespawn(); }
                catch (Exception e) { EngineLoop.Report(e); }
            }
        }

        // Destroying a spawned object despawns it, as on a server.
        private void OnDestroy()
        {
            if (_isSpawned) TakeDown(NetworkManager.Singleton);
        }
    }
}
