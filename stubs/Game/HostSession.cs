// Stand-in host session, the world's part: what the host game sets up before and while a round runs —
// Netcode started as host on the GameNetworkManager's object, the ship scene (StartOfRound with the
// levels 0..12, the Disco Ball unlockable and the item list; RoundManager, HUD, terminal, dropship,
// TV, players), its load (Awake, Start) and landing on a moon and leaving it.
using System.Collections.Generic;
using System.Linq;
using Dissonance;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static partial class HostSession
{
    // Level ids are the game's; Gordion (the company) and Liquidation have no scrap of their own.
    internal static readonly string[] LevelNames =
        { "Experimentation", "Assurance", "Vow", "Gordion", "March", "Adamance", "Rend", "Dine", "Offense", "Titan", "Artifice", "Liquidation", "Embrion" };

    public static PlayerControllerB[] Players { get; private set; } = new PlayerControllerB[0];
    public static PlayerControllerB LocalPlayer => Players.Length > 0 ? Players[0] : null;
    public static NetworkManager Network { get; private set; }
    /// <summary>The ship scene's root: inactive after Setup, active after LoadScene.</summary>
    public static GameObject Scene { get; private set; }
    public static Item StunGrenade { get; private set; }
    public static readonly List<Item> VanillaScrap = new();

    public static void Setup(int playerCount = 4)
    {
        EngineLoop.Reset();
        VanillaScrap.Clear();

        var managerObject = new GameObject("NetworkManager");
        Network = managerObject.AddComponent<NetworkManager>();
        managerObject.AddComponent<GameNetworkManager>();
        Network.StartHost();

        Scene = new GameObject("Environment");
        Scene.SetActive(false);
        var systems = Make("Systems", Scene.transform);
        systems.AddComponent<NetworkObject>();
        var round = systems.AddComponent<StartOfRound>();
        var roundManager = systems.AddComponent<RoundManager>();
        systems.AddComponent<SoundManager>();
        round.voiceChatModule = systems.AddComponent<DissonanceComms>();

        var ship = Make("HangarShip", Scene.transform);
        round.elevatorTransform = ship.transform;
        Floor("ShipFloor", ship.transform, new Vector3(7.5f, 0f, 0f), new Vector3(40f, 1f, 20f));
        round.propsContainer = Make("PropsContainer", Scene.transform).transform;
        roundManager.spawnedScrapContainer = Make("SpawnedScrap", Scene.transform).transform;

        var moon = Make("Moon", Scene.transform);
        Floor("MoonFloor", moon.transform, Vector3.zero, new Vector3(400f, 1f, 400f));
        Floor("FactoryFloor", moon.transform, new Vector3(0f, -200f, 0f), new Vector3(200f, 1f, 200f));
        roundManager.insideAINodes = Nodes("AINode", moon.transform, new Vector3(0f, -200f, 0f), 8, 25f);
        roundManager.outsideAINodes = Nodes("OutsideAINode", moon.transform, new Vector3(0f, 0f, 60f), 6, 30f);

        var reverb = Make("AudioReverbPresets", Scene.transform).AddComponent<AudioReverbPresets>();
        reverb.audioPresets = new[] { "Ship", "Outside entrance", "Factory", "Outside" }
            .Select(n => Make(n, reverb.transform).AddComponent<AudioReverbTrigger>()).ToArray();

        BuildItems(round);
        round.levels = Enumerable.Range(0, LevelNames.Length).Select(BuildLevel).ToArray();
        round.currentLevel = round.levels[0];
        roundManager.currentLevel = round.levels[0];
        round.unlockablesList = ScriptableObject.CreateInstance<UnlockablesList>();
        round.unlockablesList.unlockables.Add(new UnlockableItem { unlockableName = "Disco Ball", prefabObject = BuildDiscoBall() });
        // A fixed seed, so runs repeat; its first landing draws from the ordinary scrap table (no anomaly).
        round.randomMapSeed = 1237;

        var terminal = Make("Terminal", ship.transform, new Vector3(-4f, 0f, 6f)).AddComponent<Terminal>();
        terminal.buyableItemsList = new[] { StunGrenade };

        var dropship = Make("ItemShip", Scene.transform, new Vector3(30f, 0f, -20f));
        dropship.AddComponent<NetworkObject>();
        var itemShip = dropship.AddComponent<ItemDropship>();
        for (int i = 0; i < 4; i++)
            itemShip.itemSpawnPositions[i] = Make($"ItemSpawnPosition{i}", dropship.transform, new Vector3(i % 2 * 2f - 1f, 0.5f, i / 2 * 2f - 1f)).transform;

        var tvObject = Make("Television", ship.transform, new Vector3(4f, 1f, 6f));
        var tv = tvObject.AddComponent<TVScript>();
        tv.tvSFX = tvObject.AddComponent<AudioSource>();
        tv.video = tvObject.AddComponent<VideoPlayer>();
        tv.tvAudioClips = new[] { Clip("TVAudio1", 20f), Clip("TVAudio2", 30f) };
        tv.tvClips = new[] { Video("TVClip1", 20f), Video("TVClip2", 30f) };

        var hud = Make("HUD", Scene.transform);
        hud.AddComponent<HUDManager>().playerScreenTexture = Make("PlayerScreen", hud.transform).AddComponent<RawImage>();

        var playersContainer = Make("PlayersContainer", ship.transform).transform;
        Players = Enumerable.Range(0, playerCount).Select(i => CreatePlayer(i, playersContainer)).ToArray();
        round.allPlayerScripts = Players;
        round.localPlayerController = LocalPlayer;
        GameNetworkManager.Instance.localPlayerController = LocalPlayer;
        if (LocalPlayer != null) hud.GetComponentInChildren<RawImage>(true).texture = LocalPlayer.gameplayCamera.targetTexture;
    }

    /// <summary>One frame (GameNetworkManager.Start), the ship scene activated (Awake), its network
    /// objects spawned, one more frame (Start).</summary>
    public static void LoadScene()
    {
        EngineLoop.Step();
        Scene.SetActive(true);
        foreach (var networkObject in Scene.GetComponentsInChildren<NetworkObject>(true))
            if (!networkObject.IsSpawned) networkObject.Spawn(destroyWithScene: true);
        EngineLoop.Step();
    }

    /// <summary>Lands on the level with that id: its floor generated and its scrap spawned.</summary>
    public static void Land(int levelId)
    {
        var round = StartOfRound.Instance;
        var roundManager = RoundManager.Instance;
        var level = round.levels.First(l => l.levelID == levelId);
        round.currentLevel = roundManager.currentLevel = level;
        round.currentLevelID = levelId;
        round.inShipPhase = false;
        roundManager.AnomalyRandom = new System.Random(round.randomMapSeed + 5);
        roundManager.ScrapRandom = new System.Random(round.randomMapSeed);
        roundManager.GenerateNewFloor();
        roundManager.SpawnScrapInLevel();
        round.shipHasLanded = true;
        round.hangarDoorsClosed = false;
    }

    /// <summary>Back to orbit: the scrap left on the moon is gone, the dead are revived, the next seed is taken.</summary>
    public static void Leave()
    {
        var round = StartOfRound.Instance;
        round.shipHasLanded = false;
        round.hangarDoorsClosed = true;
        RoundManager.Instance.DespawnLooseScrap();
        round.inShipPhase = true;
        round.ReviveDeadPlayers();
        round.randomMapSeed++;
    }

    // A child object on its parent's layer, an asset when its parent is one.
    private static GameObject Make(string name, Transform parent, Vector3 localPosition = default)
    {
        var go = new GameObject(name) { layer = parent.gameObject.layer };
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        if (parent.gameObject.isAsset) go.MarkAsAsset();
        return go;
    }

    // A wall/floor collider on layer 8 whose top is at the given local position.
    private static void Floor(string name, Transform parent, Vector3 top, Vector3 size)
    {
        var floor = Make(name, parent, top);
        floor.layer = 8;
        var box = floor.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0f, -size.y / 2f, 0f);
    }

    private static GameObject[] Nodes(string name, Transform parent, Vector3 center, int count, float radius) =>
        Enumerable.Range(0, count).Select(i => Make(name, parent, center + Quaternion.Euler(0f, 360f * i / count, 0f) * new Vector3(0f, 0f, radius))).ToArray();

    private static AudioClip Clip(string name, float length) => new() { name = name, length = length };

    private static VideoClip Video(string name, double length) => new() { name = name, length = length };

    private static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.MarkAsAsset();
        return go;
    }

    private static Item NewItem(string name, int minValue, int maxValue, bool scrap, System.Func<GameObject, GrabbableObject> add)
    {
        var item = ScriptableObject.CreateInstance<Item>();
        item.name = item.itemName = name;
        item.minValue = minValue;
        item.maxValue = maxValue;
        item.toolTips = scrap ? new string[0] : new[] { "Pull pin : [LMB]" };
        item.spawnPrefab = Prefab(name);
        item.spawnPrefab.AddComponent<NetworkObject>();
        item.spawnPrefab.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        item.spawnPrefab.AddComponent<AudioSource>();
        add(item.spawnPrefab).itemProperties = item;
        return item;
    }

    // The vanilla scrap every moon but the company and Liquidation draws from, and the stun grenade.
    private static void BuildItems(StartOfRound round)
    {
        (string name, int min, int max)[] scrap =
            { ("Large axle", 36, 56), ("V-type engine", 20, 56), ("Metal sheet", 10, 22), ("Bottles", 20, 48), ("Cash register", 80, 160), ("Gold bar", 102, 210) };
        foreach (var (name, min, max) in scrap)
            VanillaScrap.Add(NewItem(name, min, max, true, go => go.AddComponent<PhysicsProp>()));

        var explosion = Prefab("StunGrenadeExplosion");
        explosion.AddComponent<Light>();
        explosion.AddComponent<AudioSource>();
        StunGrenade = NewItem("Stun grenade", 0, 0, false, go =>
        {
            var grenade = go.AddComponent<StunGrenadeItem>();
            grenade.explodeSFX = Clip("StunGrenadeExplode", 2f);
            grenade.stunGrenadeExplosion = explosion;
            grenade.itemAudio = go.GetComponent<AudioSource>();
            return grenade;
        });

        round.allItemsList = ScriptableObject.CreateInstance<AllItemsList>();
        round.allItemsList.itemsList.AddRange(VanillaScrap);
        round.allItemsList.itemsList.Add(StunGrenade);
    }

    private static SelectableLevel BuildLevel(int id)
    {
        var level = ScriptableObject.CreateInstance<SelectableLevel>();
        level.name = level.PlanetName = LevelNames[id];
        level.levelID = id;
        level.videoReel = Video(LevelNames[id] + "Reel", 10f);
        level.levelAmbienceLibrary = ScriptableObject.CreateInstance<LevelAmbienceLibrary>();
        level.levelAmbienceLibrary.insideAmbience = new[] { Clip(LevelNames[id] + "Inside1", 8f), Clip(LevelNames[id] + "Inside2", 12f) };
        level.spawnEnemiesAndScrap = id != 3;
        if (id == 3 || id == 11) return level;
        for (int i = 0; i < VanillaScrap.Count; i++)
            level.spawnableScrap.Add(new SpawnableItemWithRarity { spawnableItem = VanillaScrap[i], rarity = 10 + (id * 7 + i * 13) % 40 });
        return level;
    }

    // Root (AutoParentToShip) > 0 "SpotLamps" (CozyLights, its Animator and music) > 0 "LampStand"
    // (MeshRenderer) > two lamps (Light); 1 "Balls". CozyLights sits on a direct child of the root,
    // so under a player its parent.parent is the player, where DiscoComponent lives.
    private static GameObject BuildDiscoBall()
    {
        var root = Prefab("DiscoBallContainer");
        root.AddComponent<AutoParentToShip>().positionOffset = new Vector3(0f, 4f, 0f);
        var spotLamps = Make("SpotLamps", root.transform);
        var lights = spotLamps.AddComponent<CozyLights>();
        lights.cozyLightsAnimator = spotLamps.AddComponent<Animator>();
        lights.turnOnAudio = spotLamps.AddComponent<AudioSource>();
        lights.turnOnAudio.clip = Clip("DiscoBallMusic", 60f);
        lights.turnOnAudio.loop = true;
        var stand = Make("LampStand", spotLamps.transform);
        stand.AddComponent<MeshRenderer>();
        Make("Lamp1", stand.transform, new Vector3(0.3f, 0f, 0f)).AddComponent<Light>();
        Make("Lamp2", stand.transform, new Vector3(-0.3f, 0f, 0f)).AddComponent<Light>();
        var balls = Make("Balls", root.transform);
        balls.AddComponent<MeshRenderer>();
        return root;
    }
}
