// Stand-in for Netcode for GameObjects' NetworkObjectReference (Unity.Netcode): a spawned object's id
// that can be sent in an RPC and resolved back to the object through the NetworkManager.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public struct NetworkObjectReference : IEquatable<NetworkObjectReference>
    {
        public ulong NetworkObjectId { get; internal set; }

        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null) throw new ArgumentNullException(nameof(networkObject));
            if (!networkObject.IsSpawned) throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            NetworkObjectId = networkObject.NetworkObjectId;
        }

        public NetworkObjectReference(GameObject gameObject)
            : this(gameObject == null ? throw new ArgumentNullException(nameof(gameObject))
                : gameObject.GetComponent<NetworkObject>() ?? throw new ArgumentException($"Cannot create NetworkObjectReference from {gameObject.name}: it has no NetworkObject."))
        {
        }

        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            networkObject = Resolve(networkManager);
            return networkObject != null;
        }

        private NetworkObject Resolve(NetworkManager networkManager)
        {
            networkManager ??= NetworkManager.Singleton;
            if (networkManager == null) return null;
            return networkManager.spawnedObjects.TryGetValue(NetworkObjectId, out var found) && found != null ? found : null;
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new(networkObject);
        public static implicit operator NetworkObjectReference(GameObject gameObject) => new(gameObject);

        public bool Equals(NetworkObjectReference other) => NetworkObjectId == other.NetworkObjectId;
        public override bool Equals(object obj) => obj is NetworkObjectReference other && Equals(other);
        public override int GetHashCode() => NetworkObjectId.GetHashCode();
    }
}
