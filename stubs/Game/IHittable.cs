// Stand-in for the host game's IHittable: something a weapon can hit (players, enemies' colliders).
using GameNetcodeStuff;
using UnityEngine;

public interface IHittable
{
    bool Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1);
}
