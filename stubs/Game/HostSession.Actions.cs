// Stand-in host session, the player's part: builds the player objects and does what a player's
// input does in the game — spawn an item as the game spawns scrap, grab, use, interact left,
// pocket, switch slots, drop — plus killing, damaging and spawning an enemy for a test.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public static partial class HostSession
{
    internal const string HeadBonePath = "ScavengerModel/metarig/spine/spine.001/spine.002/spine.003/spine.004/spine.004_end";

    // One player: PlayerControllerB on a box on layer 3, owned by client index, with its
    // camera (rendering into a texture), item holder, jetpack compass, body animator and head bone,
    // movement and item audio, a voice source for every player but the local one, four slots. It
    // starts in the ship, 5 units from the next player.
    internal static PlayerControllerB CreatePlayer(int index, Transform parent)
    {
        var go = new GameObject(index == 0 ? "Player" : $"Player ({index})") { layer = 3 };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(index * 5f, 0f, 0f);
        var networkObject = go.AddComponent<NetworkObject>();
        var box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(0.8f, 2f, 0.8f);

        var player = go.AddComponent<PlayerControllerB>();
        player.playerClientId = (ulong)index;
        player.playerUsername = $"Player #{index}";
        player.isPlayerControlled = true;
        player.isInElevator = true;
        player.isInHangarShipRoom = true;
        player.thisPlayerBody = go.transform;
        player.ItemSlots = new GrabbableObject[4];

        var cameraObject = Make("PlayerCamera", go.transform, new Vector3(0f, 1.6f, 0f));
        player.gameplayCamera = cameraObject.AddComponent<Camera>();
        player.gameplayCamera.targetTexture = new RenderTexture(860, 520, 24);
        player.itemHolder = Make("ItemHolder", cameraObject.transform, new Vector3(0.3f, -0.3f, 0.5f)).transform;
        player.jetpackTurnCompass = Make("JetpackTurnCompass", go.transform, Vector3.zero).transform;

        var model = Make("ScavengerModel", go.transform, Vector3.zero);
        player.playerBodyAnimator = model.AddComponent<Animator>();
        Transform bone = model.transform;
        foreach (string name in HeadBonePath.Split('/'))
            if (name != "ScavengerModel") bone = Make(name, bone, name == "metarig" ? Vector3.zero : new Vector3(0f, 0.3f, 0f)).transform;

        player.movementAudio = Make("MovementAudio", go.transform, Vector3.zero).AddComponent<AudioSource>();
        player.itemAudio = Make("ItemAudio", go.transform, Vector3.zero).AddComponent<AudioSource>();
        bool local = NetworkManager.Singleton == null ? index == 0 : (ulong)index == NetworkManager.Singleton.LocalClientId;
        if (!local) player.currentVoiceChatAudioSource = Make("voice", go.transform, new Vector3(0f, 1.6f, 0f)).AddComponent<AudioSource>();

        networkObject.SpawnWithOwnership((ulong)index);
        if (local && GameNetworkManager.Instance != null) GameNetworkManager.Instance.localPlayerController = player;
        return player;
    }

    // An item spawned as the game spawns scrap: its spawn prefab instantiated under the scrap
    // container in its resting rotation, given its value (scrapValue, or a roll between the item's
    // minValue and maxValue when -1), spawned on the network, then falling to the floor below.
    public static GrabbableObject SpawnItem(Item item, Vector3 position, int scrapValue = -1)
    {
        Transform container = RoundManager.Instance != null ? RoundManager.Instance.spawnedScrapContainer : null;
        GameObject go = Object.Instantiate(item.spawnPrefab, position, Quaternion.Euler(item.restingRotation), container);
        var grabbable = go.GetComponent<GrabbableObject>();
        grabbable.fallTime = 0f;
        grabbable.scrapValue = scrapValue >= 0 ? scrapValue
            : item.maxValue > item.minValue ? Random.Range(item.minValue, item.maxValue) : item.minValue;
        go.GetComponent<NetworkObject>().Spawn();
        grabbable.SetScrapValue(grabbable.scrapValue);
        grabbable.FallToGround();
        return grabbable;
    }

    // The game's grab: the item goes to the current slot if it is free, else the first free slot
    // (what was in the hands is pocketed); the server hands the item to the player's client; the
    // item is held (GrabItem) and then equipped (EquipItem). False when it cannot be grabbed.
    public static bool Grab(PlayerControllerB p, GrabbableObject item)
    {
        if (p == null || item == null || !item.grabbable || item.isHeld || item.deactivated) return false;
        if (p.isPlayerDead || !p.isPlayerControlled || p.twoHanded) return false;
        int slot = p.FirstEmptyItemSlot();
        if (slot < 0) return false;
        if (p.currentlyHeldObjectServer != null && slot != p.currentItemSlot) PocketHeld(p);

        NetworkObject networkObject = item.GetComponent<NetworkObject>();
        if (networkObject != null && networkObject.IsSpawned && networkObject.OwnerClientId != p.OwnerClientId)
            networkObject.ChangeOwnership(p.OwnerClientId);

        p.currentItemSlot = slot;
        p.ItemSlots[slot] = item;
        p.SetHeld(item);

        item.playerHeldBy = p;
        item.isHeld = true;
        item.isPocketed = false;
        item.heldByPlayerOnServer = true;
        item.isInElevator = p.isInElevator;
        item.isInShipRoom = p.isInHangarShipRoom;
        item.parentObject = p.itemHolder != null ? p.itemHolder : p.transform;
        item.hasHitGround = false;
        item.reachedFloorTarget = false;
        item.fallTime = 1f;
        item.EnablePhysics(false);
        item.GrabItem();
        item.EquipItem();
        return true;
    }

    // The use button pressed (buttonDown) or released, on the item in the hands.
    public static void Use(PlayerControllerB p, bool buttonDown = true)
    {
        GrabbableObject item = p.currentlyHeldObjectServer;
        if (item == null || p.isPlayerDead || p.inTerminalMenu) return;
        item.UseItemOnClient(buttonDown);
    }

    // Q: it reaches the held item only when it takes it (equippedUsableItemQE).
    public static void InteractLeft(PlayerControllerB p)
    {
        GrabbableObject item = p.currentlyHeldObjectServer;
        if (item == null || p.isPlayerDead || !p.equippedUsableItemQE) return;
        item.ItemInteractLeftRight(false);
    }

    // Switching the hands to a free slot: the held item goes into the pocket (PocketItem). Nothing
    // happens when every slot is taken.
    public static void Pocket(PlayerControllerB p)
    {
        if (p.currentlyHeldObjectServer == null) return;
        for (int i = 0; i < p.ItemSlots.Length; i++)
        {
            if (p.ItemSlots[i] != null) continue;
            PocketHeld(p);
            p.currentItemSlot = i;
            return;
        }
    }

    // Switching the hands to a slot: what was held is pocketed, the item in that slot is equipped.
    public static void SwitchSlot(PlayerControllerB p, int slot)
    {
        if (slot < 0 || slot >= p.ItemSlots.Length || slot == p.currentItemSlot) return;
        PocketHeld(p);
        p.currentItemSlot = slot;
        GrabbableObject item = p.ItemSlots[slot];
        if (item == null) return;
        p.SetHeld(item);
        item.EquipItem();
    }

    private static void PocketHeld(PlayerControllerB p)
    {
        GrabbableObject held = p.currentlyHeldObjectServer;
        if (held == null) return;
        p.SetHeld(null);
        held.PocketItem();
    }

    // The drop key: the held item is let go (DiscardItem) and falls to the floor below it.
    public static void Drop(PlayerControllerB p) => p.DiscardHeldObject();

    public static void Kill(PlayerControllerB p, CauseOfDeath cause = CauseOfDeath.Unknown) =>
        p.KillPlayer(Vector3.zero, true, cause);

    public static void Damage(PlayerControllerB p, int amount, CauseOfDeath cause = CauseOfDeath.Unknown) =>
        p.DamagePlayer(amount, true, true, cause);

    // An enemy of type T at position (outside the factory unless isOutside is false): spawned on the
    // network, with a hittable collider on layer 19 (EnemyAICollisionDetect pointing at it).
    public static T SpawnEnemy<T>(Vector3 position, int enemyHP = 3, bool isOutside = true) where T : EnemyAI
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        var networkObject = go.AddComponent<NetworkObject>();
        var enemy = go.AddComponent<T>();
        enemy.enemyHP = enemyHP;
        enemy.isOutside = isOutside;
        var collision = Make("Collision", go.transform, Vector3.zero);
        collision.layer = 19;
        var box = collision.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(1f, 2f, 1f);
        collision.AddComponent<EnemyAICollisionDetect>().mainScript = enemy;
        networkObject.Spawn();
        return enemy;
    }
}
