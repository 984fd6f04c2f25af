// Stand-in for the host game's Landmine: its static SpawnExplosion, the blast the plug-in sets off.
// Living players closer than killRange die of a Blast, those closer than damageRange take
// nonLethalDamage; enemies closer than killRange die, those closer than damageRange take a hit.
// Every blast is recorded in Explosions.
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

public class Landmine : MonoBehaviour
{
    internal sealed class Explosion
    {
        public float time;
        public Vector3 position;
        public float killRange;
        public float damageRange;
        public int nonLethalDamage;
    }

    internal static readonly List<Explosion> Explosions = new();

    public static void SpawnExplosion(Vector3 explosionPosition, bool spawnExplosionEffect = false, float killRange = 1f,
        float damageRange = 1f, int nonLethalDamage = 50, float physicsForce = 0f, GameObject overridePrefab = null,
        bool goThroughCar = false)
    {
        Explosions.Add(new Explosion
        {
            time = Time.time, position = explosionPosition,
            killRange = killRange, damageRange = damageRange, nonLethalDamage = nonLethalDamage,
        });

        if (spawnExplosionEffect)
        {
            // Without an overridePrefab the effect is a bare empty object, with no explosion
            // visuals or sound.
            GameObject effect = overridePrefab != null
                ? Instantiate(overridePrefab, explosionPosition, Quaternion.identity)
                : new GameObject("Explosion") { transform = { position = explosionPosition } };
            Destroy(effect, 5f);
        }

        if (StartOfRound.Instance != null && StartOfRound.Instance.allPlayerScripts != null)
        {
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                if (player == null || player.isPlayerDead || !player.isPlayerControlled) continue;
                Vector3 away = player.transform.position - explosionPosition;
                float distance = away.magnitude;
                Vector3 push = away.normalized * physicsForce;
                // Only distance decides here: no wall between the blast and a target shields it,
                // and goThroughCar is ignored.
                if (distance < killRange) player.KillPlayer(push, true, CauseOfDeath.Blast);
                else if (distance < damageRange) player.DamagePlayer(nonLethalDamage, true, true, CauseOfDeath.Blast, 0, false, push);
            }
        }

        foreach (EnemyAI enemy in FindObjectsOfType<EnemyAI>())
        {
            if (enemy.isEnemyDead) continue;
            float distance = Vector3.Distance(enemy.transform.position, explosionPosition);
            if (distance < killRange) enemy.KillEnemyOnOwnerClient();
            else if (distance < damageRange) enemy.HitEnemyOnLocalClient(1);
        }
    }
}
