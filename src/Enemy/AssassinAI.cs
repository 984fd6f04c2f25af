/*
 * Enemy AI that leaves start, interval and update to the base EnemyAI; its collision handler
 * ignores the first half second after spawn, colliders failing the standard player check, and the
 * player whose id equals owner.
 */
using DunGen;
using GameNetcodeStuff;
using UnityEngine;

namespace LCGarriDor.Enemy;

public class AssassinAI : EnemyAI {
    public ulong owner = 0;

    public override void Start() {
        base.Start();
    }

    public override void DoAIInterval() {
        base.DoAIInterval();

    }

    public override void Update() {
        base.Update();

    }

    public override void OnCollideWithPlayer(Collider other) {
        base.OnCollideWithPlayer(other);

        if (timeSinceSpawn < 0.5) return;

        var player = MeetsStandardPlayerCollisionConditions(other, false, true);

        if(player == null) return;

        if(player.playerClientId == owner) return;


    }
}
