// Stand-in for the host game's EnemyAI: an enemy with hit points that takes hits and dies at zero,
// and the collision helper the plug-in calls.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class EnemyAI : NetworkBehaviour
{
    public int enemyHP = 3;
    public bool isEnemyDead;
    public bool isOutside;
    public float timeSinceSpawn;

    public virtual void Start() { }

    public virtual void Update()
    {
        timeSinceSpawn += Time.deltaTime;
    }

    public virtual void DoAIInterval() { }

    public virtual void OnCollideWithPlayer(Collider other) { }

    // The local player touching this enemy, when they can be touched: alive, controlled, and on
    // the same side of the factory doors unless that check is overridden.
    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation = false,
        bool overrideIsInsideFactoryCheck = false)
    {
        if (isEnemyDead || inKillAnimation || other == null) return null;
        PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
        if (player == null || GameNetworkManager.Instance == null || player != GameNetworkManager.Instance.localPlayerController) return null;
        if (player.isPlayerDead || !player.isPlayerControlled) return null;
        if (!overrideIsInsideFactoryCheck && player.isInsideFactory == isOutside) return null;
        return player;
    }

    public void HitEnemyOnLocalClient(int force = 1, Vector3 hitDirection = default, PlayerControllerB playerWhoHit = null,
        bool playHitSFX = false, int hitID = -1)
    {
        HitEnemy(force, playerWhoHit, playHitSFX, hitID);
    }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        if (isEnemyDead) return;
        enemyHP -= force;
        if (enemyHP <= 0) KillEnemyOnOwnerClient();
    }

    public void KillEnemyOnOwnerClient(bool overrideDestroy = false) => KillEnemy(overrideDestroy);

    // Dead, and with destroy the enemy is despawned (or destroyed when it was never spawned).
    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        enemyHP = Mathf.Min(enemyHP, 0);
        if (!destroy) return;
        NetworkObject networkObject = GetComponent<NetworkObject>();
        if (networkObject != null && networkObject.IsSpawned) networkObject.Despawn(true);
        else Destroy(gameObject);
    }
}

// Stand-in for the host game's EnemyAICollisionDetect: the enemy's hittable collider, pointing at
// its EnemyAI.
public class EnemyAICollisionDetect : MonoBehaviour, IHittable
{
    public EnemyAI mainScript;
}

// Stand-ins for the three enemies the chopsticks tell apart by type.
public class MouthDogAI : EnemyAI { }

public class CaveDwellerAI : EnemyAI { }

public class RedLocustBees : EnemyAI { }
