// Stand-in for the host game's DeadBodyInfo: the body a player leaves where they died.
using GameNetcodeStuff;
using UnityEngine;

public class DeadBodyInfo : MonoBehaviour
{
    public PlayerControllerB playerScript;
    public CauseOfDeath causeOfDeath;
    public Vector3 bodyVelocity;
}
