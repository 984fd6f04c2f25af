// Stand-in for Netcode for GameObjects' RPC plumbing (Unity.Netcode): the RPC attributes, the
// parameter structs that woven RPC code passes around, the delivery and log-level enums, the
// execution stage of a woven RPC and the handler delegate.
using System;

namespace Unity.Netcode
{
    public enum RpcDelivery { Reliable, Unreliable }

    // Compared with <= in the woven code: Developer and Normal log, Error and Nothing do not.
    public enum LogLevel { Developer, Normal, Error, Nothing }

    // The plug-in's woven files use two styles: Send/Execute (Kk, LieDetector) and
    // Send-or-None/Server-or-Execute (Networker, Router, GarriDor ...). With the synchronous loopback
    // only two states exist: not executing (0) and executing a received RPC (1).
    internal enum __RpcExecStage
    {
        None = 0,
        Send = 0,
        Server = 1,
        Client = 1,
        Execute = 1,
    }

    public delegate void RpcReceiveHandler(NetworkBehaviour target, FastBufferReader reader, __RpcParams rpcParams);

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : RpcAttribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : RpcAttribute { }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    // The plug-in only passes the default (every client); on the host that is its own client.
    public struct ClientRpcParams { }

    public struct __RpcParams
    {
        public ServerRpcParams Server;
        public ClientRpcParams Client;
    }
}
