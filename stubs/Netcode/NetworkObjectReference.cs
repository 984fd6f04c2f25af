// Stand-in for Netcode for GameObjects' NetworkObjectReference (Unity.Netcode): a spawned object's id
// that can be sent in an RPC and resolved back to the object through the NetworkManager.
using System;

namespace Unity.Netcode
{
    public struct NetworkObjectReference
    {
        public ulong NetworkObjectId { get; internal set; }

        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null) throw new ArgumentNullException(nameof(networkObject));
            if (!networkObject.IsSpawned) throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            NetworkObjectId = networkObject.NetworkObjectId;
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
    }
}
