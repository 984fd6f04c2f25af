// Stand-in for the host game's GameNetworkManager (Assembly-CSharp): sits on the GameObject that
// carries the NetworkManager and knows the local player.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }

    public PlayerControllerB localPlayerController;

    private void Awake()
    {
        if (Instance == null) Instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
