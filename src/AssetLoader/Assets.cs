/*
 * Loads two Unity asset bundles, one embedded in the mod assembly as a manifest resource and one
 * read from a file beside the DLL, and exposes their contents through static fields that other
 * code reads. LoadBundles is the only entry point: once both bundles load, it runs LoadTarotCards,
 * LoadAssets and InitScraps in that order. LoadAssets fills the item, audio, video and material
 * fields, attaches a behaviour component to each item's spawn prefab, and appends clips to shared
 * lists. InitScraps then builds one SpawnRarity per item from those item fields. No code here
 * clears the lists or the card dictionary before filling them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using LCGarriDor.Bep;
using LCGarriDor.Items;
using LCGarriDor.TarotCard;
using LCGarriDor.UI;
using LCGarriDor.Utils;
using UnityEngine;
using UnityEngine.Video;

namespace LCGarriDor.AssetLoader;

internal static class Assets
{
    /// <summary>
    /// Bundle loaded from the resource stream embedded in the assembly. Most assets in LoadAssets
    /// come from it.
    /// </summary>
    internal static AssetBundle planBundle;
    /// <summary>
    /// Bundle loaded from the "planHeavyBundle" file in the DLL's folder. LoadAssets reads only the
    /// screen clips, LetsGoOnmyouji and the numbered soundboard clips from it.
    /// </summary>
    internal static AssetBundle heavyBundle;

    /// <summary>
    /// The single clips and materials below are assigned once in LoadAssets. A field stays null if
    /// LoadAsset finds no asset at its path, because Unity's LoadAsset returns null rather than
    /// throwing.
    /// </summary>
    public static AudioClip EatClip;
    public static AudioClip LowFan;
    public static AudioClip HighFan;
    public static AudioClip MowStartClip;
    public static AudioClip MowLoopClip;
    public static AudioClip MowEndClip;

    /// <summary>
    /// ScreenOffMat and ScreenOnMat are loaded together from the Screen folder, next to the
    /// transition video.
    /// </summary>
    public static Material ScreenOffMat;

    public static Material ScreenOnMat;
    public static VideoClip TransitionClip;

    //Call
    public static AudioClip Comsau;
    /// <summary>
    /// The ringtone and the two telephone materials are loaded right after the TelephoneItem prefab
    /// is set up.
    /// </summary>
    public static AudioClip RingtoneClip;
    public static Material TelMat;
    public static Material CallingMat;

    //Lie
    public static AudioClip RightClip;
    /// <summary>
    /// Both result clips and both result materials come from the Lie folder and are loaded right
    /// after LieDetectorItem.
    /// </summary>
    public static AudioClip WrongClip;
    public static Material WrongMat;
    public static Material RightMat;

    //Aspi
    public static AudioClip VacuumStartClip;
    /// <summary>
    /// The start, loop and end vacuum clips are loaded near the end of the item section, after
    /// BourseItem, not beside VacuumItem.
    /// </summary>
    public static AudioClip VacuumLoopClip;
    public static AudioClip VacuumEndClip;
    
    //Cheese
    public static AudioClip SplatClip;
    
    //Flute
    public static AudioClip FluteClip;
    /// <summary>
    /// Loaded from an .mp3 path, while FluteClip uses .ogg.
    /// </summary>
    public static AudioClip BacteriaClip;
    
    //Booster
    public static AudioClip JetpackBroken;
    /// <summary>
    /// Both booster clips are .wav assets under Evderel/Booster.
    /// </summary>
    public static AudioClip JetPackThrustStart;
    
    //Tarot assasin =================
    public static Material OrangeBurn;
    /// <summary>
    /// These two clips and OrangeBurn are loaded inside the tarot section of LoadAssets.
    /// </summary>
    public static AudioClip JeSuisOuClip;
    public static AudioClip TheMoolClip;
    
    /// <summary>
    /// The videos are loaded from the root of planBundle. Each field maps to one fixed asset path
    /// in LoadAssets.
    /// </summary>
    public static VideoClip GordionClip;
    public static VideoClip OtherClip;
    public static VideoClip Valo1;
    public static VideoClip Valo2;
    public static VideoClip Planet;
    public static VideoClip TintinClip;
    public static AudioClip TintinAudio;
    
    /// <summary>
    /// Prefab loaded from PlanTarot/Jumpscare. LoadAssets adds a Jumpscare component to the prefab
    /// itself, so any instance made from it carries one.
    /// </summary>
    internal static GameObject JumpscareCanvas;
    /// <summary>
    /// Not assigned anywhere in this class.
    /// </summary>
    public static GameObject JumpscareObj;
    
    //End ==============


    public static Item GarriDor { get; private set; }
    /// <summary>
    /// Each Item here is loaded from planBundle. Its spawnPrefab gets the matching behaviour, with
    /// itemProperties pointing back at the same Item, except LeftHeadsetItem and RightHeadsetItem,
    /// which get no component here.
    /// </summary>
    public static Item SausageTicket { get; private set; }
    public static Item Sausage { get; private set; }
    public static Item PCEvderel { get; private set; }
    public static Item MicroLorrabex { get; private set; }
    public static Item LeftHeadsetItem { get; private set; }
    public static Item RightHeadsetItem { get; private set; }
    public static Item HandItem { get; private set; }
    public static Item KeyboardItem { get; private set; }
    public static Item KakahuetItem { get; private set; }
    public static Item MowerItem { get; private set; }
    public static Item ScreenItem { get; private set; }
    /// <summary>
    /// Some items are plain public fields and others are properties with a private setter. Both
    /// kinds are written only by LoadAssets in this class.
    /// </summary>
    public static Item RouterItem;
    public static Item OysterItem;
    public static Item RavcamItem { get; private set; }
    public static Item TelephoneItem { get; private set; }
    public static Item LieDetectorItem;
    public static Item VacuumItem { get; private set; }
    public static Item CheeseItem;
    public static Item KkItem;
    public static Item ChopstickItem;
    public static Item FluteItem;
    public static Item BolItem;
    public static Item BoosterItem;
    public static Item AtiItem;
    public static Item ChapeauItem;
    /// <summary>
    /// Comes from heavyBundle, unlike the rest of the hat's assets.
    /// </summary>
    public static AudioClip LetsGoOnmyouji;
    
    /// <summary>
    /// Loaded as a plain GameObject prefab, with no component added here.
    /// </summary>
    public static GameObject HatPrefab;

    public static Item BourseItem;

    public static AudioClip LeFauxClip;
    
    // Tarot assassin part (Things that are required to be in the heavy bundle are out of this region)
    public static Item TarotAssassin;
    /// <summary>
    /// These card materials are filled in the tarot section of LoadAssets. Each SpawnRarity-free
    /// card type registered in LoadTarotCards is separate from these fields.
    /// </summary>
    public static Material TarotAssassinBack;
    public static Material JsuiouMat;
    public static Material NWordMat;
    public static Material TheMoolMat;
    public static Material SpectrumMat;
    public static Material RotateMat;
    public static Material PlusTardMat;
    public static AudioClip PlusTardClip;
    public static Material DiscoMat;
    public static Material CookingCard;
    public static Material FlashCard;
    public static Material MelodieCard;
    public static Material GarriDorCard;
    public static Material WoofCard;
    public static AudioClip BarkClip;
    public static AudioClip FartClip;
    
    //End ===
 
    public static readonly List<AudioClip> PlanClips = new();
    /// <summary>
    /// Seven clips, p1 to p7, so index 0 holds p1.
    /// </summary>
    public static readonly List<AudioClip> LorrabexClips = new(); 
    /// <summary>
    /// Five clips, cl1 to cl5, at indices 0 to 4.
    /// </summary>
    public static readonly List<AudioClip> KeyboardClips = new();
    /// <summary>
    /// Twenty-five videos from heavyBundle, cg1 to cg25. Index i holds cg(i+1), so index 24 is
    /// cg25.
    /// </summary>
    public static readonly List<VideoClip> ScreenClips = new();
    /// <summary>
    /// Three clips, sp0 to sp2. Here the file number equals the list index.
    /// </summary>
    public static List<AudioClip> SpringClips = new();
    /// <summary>
    /// Five videos, v0 to v4, with zero-based numbering like SpringClips.
    /// </summary>
    public static List<VideoClip> TelClips = new();
    /// <summary>
    /// Gets two entries in LoadAssets.
    /// </summary>
    public static List<AudioClip> FartClips = new();
    /// <summary>
    /// Two clips, aso36 then tomo36.
    /// </summary>
    public static List<AudioClip> RotateClips = new();
    /// <summary>
    /// Six clips, s1 to s6 from PlanTarot/Spectrum, at indices 0 to 5.
    /// </summary>
    public static List<AudioClip> SpectrumMusics = new();

    /// <summary>
    /// Four jumpscare videos, added in a fixed order.
    /// </summary>
    public static readonly List<VideoClip> NClips = new(); 
    /// <summary>
    /// Six clips, s1 to s6 from the Scream folder.
    /// </summary>
    public static readonly List<AudioClip> ScreamClips = new();
    /// <summary>
    /// Three clips, s1 to s3 from the Cheese folder.
    /// </summary>
    public static List<AudioClip> StomachacheClips = new();

    /// <summary>
    /// Not assigned anywhere in this class.
    /// </summary>
    public static GameObject DiscoBall;

    /// <summary>
    /// Each rarity is built in InitScraps after LoadAssets has set its item. Several of them copy
    /// values from another rarity defined earlier.
    /// </summary>
    public static SpawnRarity PlanRarity;
    public static SpawnRarity SausageTicketRarity;
    public static SpawnRarity PCRarity;
    public static SpawnRarity CasqueRarity;
    public static SpawnRarity HandRarity;
    public static SpawnRarity KeyboardRarity;
    public static SpawnRarity KakahuetRarity;
    public static SpawnRarity MowerRarity;
    public static SpawnRarity ScreenRarity;
    public static SpawnRarity RouterRarity;
    public static SpawnRarity RavcamRarity;
    public static SpawnRarity TelephoneRarity;
    public static SpawnRarity LieDetectorRarity;
    public static SpawnRarity VacuumRarity;
    public static SpawnRarity CheeseRarity;
    public static SpawnRarity FluteRarity;
    public static SpawnRarity ChopstickRarity;
    public static SpawnRarity BolRarity;
    public static SpawnRarity BoosterRarity;
    public static SpawnRarity AtiRarity;
    public static SpawnRarity TarotAssassinRarity;
    public static SpawnRarity ChapeauSpawnRarity;
    public static SpawnRarity BourseSpawnRarity;

    /// <summary>
    /// Maps each tarot card type to its draw weight. The pairs are added by LoadTarotCards, which
    /// runs before any asset is loaded.
    /// </summary>
    public static Dictionary<Type, int> TarotAssassinCards = new Dictionary<Type, int>();
    /// <summary>
    /// After LoadAssets it holds 43 entries: s1 to s41 from heavyBundle at indices 0 to 40, then
    /// BarkClip at 41 and FartClip at 42.
    /// </summary>
    public static List<AudioClip> Soundboards = new List<AudioClip>();

    /// <summary>
    /// Loads both bundles and then fills every asset field. A missing heavy or plan bundle (or no
    /// folder to read the heavy one from) sets HasError and returns before any asset, item or
    /// rarity is set, which leaves all fields below null.
    /// </summary>
    public static void LoadBundles()
    {
        // The stream is fetched first but only checked after the heavy bundle has loaded.
        var planBundleStream =
            Assembly.GetExecutingAssembly().
                GetManifestResourceStream("LCGarriDor.Resources.planbundle");
        
        // The heavy bundle path is built from the folder of the running assembly, so the file must
        // sit beside the DLL.
        string dllFolderPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // A null folder sets HasError without logging anything, unlike the other failure branches.
        if(dllFolderPath != null)
        {
            // LoadFromFile returns null instead of throwing when the file is missing or
            // unreadable, which the check below relies on.
            heavyBundle = AssetBundle.LoadFromFile(Path.Combine(dllFolderPath, "planHeavyBundle"));
            if (heavyBundle == null)
            {
                ModBase.Instance.logger.LogError("Cannot load heavy assets bundle, bundle is null");
                ModBase.HasError = true;

                return;
            }
        }
        else
        {
            // No folder means the heavy bundle cannot be located, so loading stops before the plan
            // bundle is opened.
            ModBase.HasError = true;

            return;
        }
        

        // Checked once the heavy bundle has loaded; a missing plan bundle stops the load here.
        if (planBundleStream == null)
        {
            ModBase.Instance.logger.LogError("Cannot load assets bundle, stream is null");
            ModBase.HasError = true;

            return;
        }

        // If this fails, heavyBundle is already loaded and stays assigned while HasError is set.
        planBundle = AssetBundle.LoadFromStream(planBundleStream);
        
        if (planBundle == null)
        {
            ModBase.Instance.logger.LogError("Cannot load assets bundle, bundle is null");
            ModBase.HasError = true;

            return;
        }
        // LoadAssets must run before InitScraps, because each SpawnRarity is constructed from an
        // item field that is null until LoadAssets sets it.
        LoadTarotCards();
        LoadAssets();
        InitScraps();
    }

    /// <summary>
    /// Loads every asset by its exact bundle path. A missing item asset leaves its field null, and
    /// the following spawnPrefab access throws NullReferenceException. Nothing in LoadBundles
    /// catches that, so the remaining assets and InitScraps are skipped.
    /// </summary>
    private static void LoadAssets()
    {
        // Every item block follows the same steps: load the Item, add its behaviour to the shared
        // spawn prefab, then set grabbable, grabbableToEnemies and itemProperties on that
        // component.
        GarriDor = planBundle.LoadAsset<Item>("Assets/GarriDor.asset");
        // Adding the component to the prefab rather than to an instance means every object spawned
        // from it already has the behaviour.
        var planA = GarriDor.spawnPrefab.AddComponent<GarriDorBehaviour>();
        planA.grabbable = true;
        // GarriDor is the only item here whose behaviour sets grabbableToEnemies to false. Every
        // other item sets it to true.
        planA.grabbableToEnemies = false;
        planA.itemProperties = GarriDor;

        // These ten clips go into PlanClips in this order, so an index into the list depends on
        // these lines staying in sequence.
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/ballon.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/cabane.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/camion.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/harbor.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/garridor.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/temaplan.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/vandal.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/chien.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/monde.ogg"));
        PlanClips.Add(planBundle.LoadAsset<AudioClip>("Assets/SFX/pigeon.ogg"));

        // The sausage Item is loaded before the ticket, but nothing in this method depends on that
        // order.
        Sausage = planBundle.LoadAsset<Item>("Assets/Sausage.asset");
        var sausage = Sausage.spawnPrefab.AddComponent<SausageBehaviour>();
        sausage.grabbable = true;
        sausage.grabbableToEnemies = true;
        sausage.itemProperties = Sausage;

        PCEvderel = planBundle.LoadAsset<Item>("Assets/PC/pc_evderel.asset");
        var pc = PCEvderel.spawnPrefab.AddComponent<PcEvderelBehaviour>();
        pc.grabbable = true;
        pc.grabbableToEnemies = true;
        pc.itemProperties = PCEvderel;

        SausageTicket = planBundle.LoadAsset<Item>("Assets/Ticket/ticket.asset");
        var ticket = SausageTicket.spawnPrefab.AddComponent<SausageTicketBehaviour>();
        ticket.grabbable = true;
        ticket.grabbableToEnemies = true;
        ticket.itemProperties = SausageTicket;

        MicroLorrabex = planBundle.LoadAsset<Item>("Assets/Micro/casque.asset");
        var casque = MicroLorrabex.spawnPrefab.AddComponent<CasqueBehaviour>();
        casque.grabbable = true;
        casque.grabbableToEnemies = true;
        casque.itemProperties = MicroLorrabex;

        // The two headset halves are loaded as Items only. No behaviour is attached and no rarity
        // is built for them in InitScraps.
        LeftHeadsetItem = planBundle.LoadAsset<Item>("Assets/Micro/casql.asset");
        RightHeadsetItem = planBundle.LoadAsset<Item>("Assets/Micro/casqr.asset");

        HandItem = planBundle.LoadAsset<Item>("Assets/Hand/Hand.asset");
        var hd = HandItem.spawnPrefab.AddComponent<HandBehaviour>();
        hd.grabbable = true;
        hd.grabbableToEnemies = true;
        hd.itemProperties = HandItem;

        KeyboardItem = planBundle.LoadAsset<Item>("Assets/Clavier/keyboard.asset");
        var kb = KeyboardItem.spawnPrefab.AddComponent<KeyboardBehaviour>();
        kb.grabbable = true;
        kb.grabbableToEnemies = true;
        kb.itemProperties = KeyboardItem;

        KakahuetItem = planBundle.LoadAsset<Item>("Assets/kakahuet/kakahuet.asset");
        var kh = KakahuetItem.spawnPrefab.AddComponent<KakahuetBehaviour>();
        kh.grabbable = true;
        kh.grabbableToEnemies = true;
        kh.itemProperties = KakahuetItem;

        MowerItem = planBundle.LoadAsset<Item>("Assets/mower/mower.asset");
        var mw = MowerItem.spawnPrefab.AddComponent<MowerBehaviour>();
        mw.grabbable = true;
        mw.grabbableToEnemies = true;
        mw.itemProperties = MowerItem;

        ScreenItem = planBundle.LoadAsset<Item>("Assets/Screen/screen.asset");
        var scr = ScreenItem.spawnPrefab.AddComponent<ScreenBehaviour>();
        scr.grabbable = true;
        scr.grabbableToEnemies = true;
        scr.itemProperties = ScreenItem;

        // These screen assets are loaded right after ScreenItem's behaviour is attached.
        ScreenOffMat = planBundle.LoadAsset<Material>("Assets/Screen/ScreenOff.mat");
        ScreenOnMat = planBundle.LoadAsset<Material>("Assets/Screen/ScreenRenderMat.mat");
        TransitionClip = planBundle.LoadAsset<VideoClip>("Assets/Screen/transition.mp4");

        // The loop counts 0 to 24 and loads cg1 to cg25 through the i + 1 offset. A missing file
        // adds a null entry rather than shortening the list.
        for (var i = 0; i < 25; i++)
        {
            var path = "Assets/Screen/Clips/cg" + (i + 1) + ".mp4";
            // Read from heavyBundle, not planBundle.
            var clip = heavyBundle.LoadAsset<VideoClip>(path);
            ScreenClips.Add(clip);
        }

        RouterItem = planBundle.LoadAsset<Item>("Assets/Router/router.asset");
        var r = RouterItem.spawnPrefab.AddComponent<RouterBehaviour>();
        r.grabbable = true;
        r.grabbableToEnemies = true;
        r.itemProperties = RouterItem;

        OysterItem = planBundle.LoadAsset<Item>("Assets/PlanTarot/Oyster/themool.asset");
        var o = OysterItem.spawnPrefab.AddComponent<OysterBehaviour>();
        o.grabbable = true;
        o.grabbableToEnemies = true;
        o.itemProperties = OysterItem;

        RavcamItem = planBundle.LoadAsset<Item>("Assets/Ravcam/ravixcam.asset");
        var srav = RavcamItem.spawnPrefab.AddComponent<RavcamBehaviour>();
        srav.grabbable = true;
        srav.grabbableToEnemies = true;
        srav.itemProperties = RavcamItem;

        // Unlike the loops above, this one uses i directly in the path, so it loads sp0, sp1 and
        // sp2.
        for (var i = 0; i < 3; i++)
            SpringClips.Add(planBundle.LoadAsset<AudioClip>("Assets/Ravcam/sp" + i + ".mp3"));

        TelephoneItem = planBundle.LoadAsset<Item>("Assets/Telephone/telephone.asset");
        var tel = TelephoneItem.spawnPrefab.AddComponent<TelephoneBehaviour>();
        tel.grabbable = true;
        tel.grabbableToEnemies = true;
        tel.itemProperties = TelephoneItem;

        RingtoneClip = planBundle.LoadAsset<AudioClip>("Assets/Telephone/Clips/ling.mp3");
        // Also zero-based: loads v0.mp4 to v4.mp4.
        for (var i = 0; i < 5; i++)
            TelClips.Add(planBundle.LoadAsset<VideoClip>("Assets/Telephone/Clips/v" + i + ".mp4"));

        TelMat = planBundle.LoadAsset<Material>("Assets/Telephone/TelScreenMat.mat");
        CallingMat = planBundle.LoadAsset<Material>("Assets/Telephone/calling.mat");

        LieDetectorItem = planBundle.LoadAsset<Item>("Assets/Lie/liedetec.asset");
        var lie = LieDetectorItem.spawnPrefab.AddComponent<LieDetectorBehaviour>();
        lie.grabbable = true;
        lie.grabbableToEnemies = true;
        lie.itemProperties = LieDetectorItem;

        RightClip = planBundle.LoadAsset<AudioClip>("Assets/Lie/correct.ogg");
        WrongClip = planBundle.LoadAsset<AudioClip>("Assets/Lie/wrong.ogg");
        WrongMat = planBundle.LoadAsset<Material>("Assets/Lie/wrong.mat");
        RightMat = planBundle.LoadAsset<Material>("Assets/Lie/right.mat");


        VacuumItem = planBundle.LoadAsset<Item>("Assets/Aspi/aspi.asset");
        var aspi = VacuumItem.spawnPrefab.AddComponent<AspiBehaviour>();
        aspi.grabbable = true;
        aspi.grabbableToEnemies = true;
        aspi.itemProperties = VacuumItem;
        
        CheeseItem = planBundle.LoadAsset<Item>("Assets/Cheese/cheese_item.asset");
        var cheese = CheeseItem.spawnPrefab.AddComponent<CheeseBehaviour>();
        cheese.grabbable = true;
        cheese.grabbableToEnemies = true;
        cheese.itemProperties = CheeseItem;
        
        KkItem = planBundle.LoadAsset<Item>("Assets/Cheese/kk_item.asset");
        var kk = KkItem.spawnPrefab.AddComponent<KkBehaviour>();
        kk.grabbable = true;
        kk.grabbableToEnemies = true;
        kk.itemProperties = KkItem;
        
        SplatClip = planBundle.LoadAsset<AudioClip>("Assets/Cheese/splat.ogg");

        ChopstickItem = planBundle.LoadAsset<Item>("Assets/ChopSticks/chopsticks.asset");
        var chop = ChopstickItem.spawnPrefab.AddComponent<ChopstickBehaviour>();
        chop.grabbable = true;
        chop.grabbableToEnemies = true;
        chop.itemProperties = ChopstickItem;
        
        FluteItem = planBundle.LoadAsset<Item>("Assets/Flute/flute_item.asset");
        var flute = FluteItem.spawnPrefab.AddComponent<FluteBehaviour>();
        flute.grabbable = true;
        flute.grabbableToEnemies = true;
        flute.itemProperties = FluteItem;
        FluteClip = planBundle.LoadAsset<AudioClip>("Assets/Flute/dj.ogg");
        BacteriaClip = planBundle.LoadAsset<AudioClip>("Assets/Flute/bacteria.mp3");
        
        BolItem = planBundle.LoadAsset<Item>("Assets/Evderel/Bol/bol.asset");
        var bol = BolItem.spawnPrefab.AddComponent<BolBehaviour>();
        bol.grabbable = true;
        bol.grabbableToEnemies = true;
        bol.itemProperties = BolItem;
        
        BoosterItem = planBundle.LoadAsset<Item>("Assets/Evderel/Booster/Booster.asset");
        var booster = BoosterItem.spawnPrefab.AddComponent<BoosterBehaviour>();
        booster.grabbable = true;
        booster.grabbableToEnemies = true;
        booster.itemProperties = BoosterItem;
        JetpackBroken = planBundle.LoadAsset<AudioClip>("Assets/Evderel/Booster/JetpackBroken.wav");
        JetPackThrustStart = planBundle.LoadAsset<AudioClip>("Assets/Evderel/Booster/JetPackThrustStart.wav");
        
        AtiItem = planBundle.LoadAsset<Item>("Assets/Evderel/ATI/ati.asset");
        var ati = AtiItem.spawnPrefab.AddComponent<AtiBehaviour>();
        ati.grabbable = true;
        ati.grabbableToEnemies = true;
        ati.itemProperties = AtiItem;
        
        ChapeauItem = planBundle.LoadAsset<Item>("Assets/Chapeau/ChapeauPointu.asset");
        var chapeau = ChapeauItem.spawnPrefab.AddComponent<ChapeauBehaviour>();
        chapeau.grabbable = true;
        chapeau.grabbableToEnemies = true;
        chapeau.itemProperties = ChapeauItem;
        // One of only three places that read from heavyBundle.
        LetsGoOnmyouji = heavyBundle.LoadAsset<AudioClip>("Assets/Chapeau/Let's go, onmyouji.mp3");
        HatPrefab = planBundle.LoadAsset<GameObject>("Assets/Chapeau/Chapeau.prefab");
        
        BourseItem = planBundle.LoadAsset<Item>("Assets/Bourse/Bourse.asset");
        var bourse = BourseItem.spawnPrefab.AddComponent<BourseBehaviour>();
        bourse.grabbable = true;
        bourse.grabbableToEnemies = true;
        bourse.itemProperties = BourseItem;

        VacuumStartClip = planBundle.LoadAsset<AudioClip>("Assets/Aspi/vac_start.ogg");
        VacuumLoopClip = planBundle.LoadAsset<AudioClip>("Assets/Aspi/vac_loop.ogg");
        VacuumEndClip = planBundle.LoadAsset<AudioClip>("Assets/Aspi/vac_end.ogg");
        
        //Tarot Assassin Assets ====
        TarotAssassin = planBundle.LoadAsset<Item>("Assets/PlanTarot/TarotAssassin.asset");
        // The tarot item follows the same prefab setup as the other items, then its card materials
        // are loaded.
        var assassin = TarotAssassin.spawnPrefab.AddComponent<TarotAssassinBehaviour>();
        assassin.grabbable = true;
        assassin.grabbableToEnemies = true;
        assassin.itemProperties = TarotAssassin;
        TarotAssassinBack = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/TarotAssassinBack.mat");
        JsuiouMat = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/JsuiouMat.mat");
        NWordMat = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/nwordMat.mat");
        TheMoolMat = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/themoolMat.mat");
        SpectrumMat = planBundle.LoadAsset<Material>("Assets/PlanTarot/Spectrum/SpecMat.mat");
        RotateMat = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/360Mat.mat");
        PlusTardMat = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/PlustardMat.mat");
        PlusTardClip = planBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Audio/plustard.mp3");
        DiscoMat = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/DiscoMat.mat");
        
        CookingCard = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/CookingCard.mat");
        FlashCard = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/FlashCard.mat");
        MelodieCard = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/MelodieCard.mat");
        
        // Starts at 1 with the bound 42, giving 41 loads: s1.ogg to s41.ogg from heavyBundle.
        for(var i = 1; i < 42; i++)
        {
            // A missing file still appends null, so Soundboards.Count stays 41 here whatever the
            // bundle contains.
            var clip = heavyBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Audio/soundboards/s"+i + ".ogg");
            Soundboards.Add(clip);
        }
        // Since nulls are kept in the list, this count is 41 even when files are absent. The next
        // line reports how many of those entries are null.
        ModBase.Instance.logger.LogDebug($"{Soundboards.Count} audioclips loaded for soundboard");
        ModBase.Instance.logger.LogDebug($"{Soundboards.Count(clip => clip == null)} audioclips are null");
        
        GarriDorCard = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/GarriDorCard.mat");
        WoofCard = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/WoofCard.mat");
        BarkClip = planBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Audio/bark.ogg");
        FartClip = planBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Audio/fart.ogg");
        // Bark and fart are appended after the 41 numbered clips, at indices 41 and 42.
        Soundboards.Add(BarkClip);
        Soundboards.Add(FartClip);

        // Index 0 is aso36 and index 1 is tomo36.
        RotateClips.Add(planBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Audio/aso36.ogg"));
        RotateClips.Add(planBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Audio/tomo36.ogg"));
        
        OrangeBurn = planBundle.LoadAsset<Material>("Assets/PlanTarot/Mats/OrangeBurn.mat");
        JeSuisOuClip = planBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Audio/jsuiou.ogg");
        TheMoolClip = planBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Audio/themool.ogg");
        
        // Counts 0 to 5 and loads s1.mp3 to s6.mp3 through the i + 1 offset.
        for(var i = 0; i < 6; i++)
        {
            SpectrumMusics.Add(planBundle.LoadAsset<AudioClip>("Assets/PlanTarot/Spectrum/s"+ (i+1) + ".mp3"));
        }
        
        //End =============

        EatClip = planBundle.LoadAsset<AudioClip>("Assets/nomnom.ogg");
        Comsau = planBundle.LoadAsset<AudioClip>("Assets/comsau.mp3");
        GordionClip = planBundle.LoadAsset<VideoClip>("Assets/scout.mp4");
        OtherClip = planBundle.LoadAsset<VideoClip>("Assets/roblox.mp4");
        Valo1 = planBundle.LoadAsset<VideoClip>("Assets/val1.mp4");
        Valo2 = planBundle.LoadAsset<VideoClip>("Assets/val2.mp4");
        Planet = planBundle.LoadAsset<VideoClip>("Assets/plan1.mp4");
        TintinClip = planBundle.LoadAsset<VideoClip>("Assets/dupon.mp4");
        TintinAudio = planBundle.LoadAsset<AudioClip>("Assets/tintin.mp3");
        LowFan = planBundle.LoadAsset<AudioClip>("Assets/PC/fan_low.ogg");
        HighFan = planBundle.LoadAsset<AudioClip>("Assets/PC/fan_high.ogg");
        // These assign static fields on HandBehaviour, so every hand instance shares the same
        // three clips.
        HandBehaviour.RiseSfx = planBundle.LoadAsset<AudioClip>("Assets/Hand/rise.ogg");
        HandBehaviour.FunnySfx = planBundle.LoadAsset<AudioClip>("Assets/Hand/funny.ogg");
        HandBehaviour.DownSfx = planBundle.LoadAsset<AudioClip>("Assets/Hand/down.ogg");

        // Loads p1 to p7 into LorrabexClips. The keyboard loop below loads cl1 to cl5 the same
        // way.
        for (var i = 0; i < 7; i++)
        {
            var path = "Assets/Micro/p" + (i + 1) + ".ogg";
            var clip = planBundle.LoadAsset<AudioClip>(path);
            LorrabexClips.Add(clip);
        }
        MowStartClip = planBundle.LoadAsset<AudioClip>("Assets/mower/mow_start.ogg");
        MowLoopClip = planBundle.LoadAsset<AudioClip>("Assets/mower/mow_loop.ogg");
        MowEndClip = planBundle.LoadAsset<AudioClip>("Assets/mower/mow_stop.ogg");

        for (var i = 0; i < 5; i++)
        {
            var path = "Assets/Clavier/cl" + (i + 1) + ".ogg";
            var clip = planBundle.LoadAsset<AudioClip>(path);
            KeyboardClips.Add(clip);
        }
        
        for (var i = 0; i < 3; i++)
        {
            var path = "Assets/Cheese/s" + (i + 1) + ".ogg";
            var clip = planBundle.LoadAsset<AudioClip>(path);
            StomachacheClips.Add(clip);
        }
        
        // Two entries are added, so FartClips.Count is 2.
        FartClips.Add(planBundle.LoadAsset<AudioClip>("Assets/Cheese/F1.mp3"));
        FartClips.Add(planBundle.LoadAsset<AudioClip>("Assets/Cheese/F1.mp3"));
        
        // The four videos keep this order in NClips, indices 0 to 3.
        NClips.Add(planBundle.LoadAsset<VideoClip>("Assets/PlanTarot/Jumpscare/nga.mp4"));
        NClips.Add(planBundle.LoadAsset<VideoClip>("Assets/PlanTarot/Jumpscare/nword.mp4"));
        NClips.Add(planBundle.LoadAsset<VideoClip>("Assets/PlanTarot/Jumpscare/nword1.mp4"));
        NClips.Add(planBundle.LoadAsset<VideoClip>("Assets/PlanTarot/Jumpscare/nword2.mp4"));
        
        // A missing prefab leaves JumpscareCanvas null, and the AddComponent call on the next line
        // then throws.
        JumpscareCanvas = planBundle.LoadAsset<GameObject>("Assets/PlanTarot/Jumpscare/JumpscareCanvas.prefab");
        // The component goes onto the loaded prefab asset, so instances made from it carry
        // Jumpscare.
        JumpscareCanvas.AddComponent<Jumpscare>();

        // Loads s1.ogg to s6.ogg from the Scream folder.
        for (var i = 0; i < 6; i++)
            ScreamClips.Add(planBundle.LoadAsset<AudioClip>("Assets/Scream/s" + (i + 1) + ".ogg"));

        LeFauxClip = planBundle.LoadAsset<AudioClip>("Assets/faux.ogg");
    }

    /// <summary>
    /// Builds one SpawnRarity per item from a first number and either eleven explicit values or
    /// another rarity's values. Statement order matters: each CopyRaritiesFrom source must already
    /// be constructed above, or it would pass a null field.
    /// </summary>
    private static void InitScraps()
    {
        // Every SetValues call in this method passes exactly eleven values, with -1 in some
        // positions.
        PlanRarity = new SpawnRarity(40, GarriDor);
        PlanRarity.SetValues(-1, -1, 15, 35, 20, -1, -1, -1, 60, 50, 25);
        
        SausageTicketRarity = new SpawnRarity(10, SausageTicket);
        SausageTicketRarity.SetValues(15, -1, -1, 25, -1, 17, 30, 33, 45, 50, -1);
        
        PCRarity = new SpawnRarity(9, PCEvderel);
        PCRarity.SetValues(-1, 10, -1, 15, -1, 13, 22, 25, 30, 33, 40);
        
        CasqueRarity = new SpawnRarity(15, MicroLorrabex);
        CasqueRarity.SetValues(10, -1, 13, 22, -1, 22, 20, 20, 40, 26, 33);

        HandRarity = new SpawnRarity(7, HandItem);
        HandRarity.SetValues(10, 15, 15, 40, -1, 30, 13, 10, 10, 35, 20);
        
        KeyboardRarity = new SpawnRarity(13, KeyboardItem);
        KeyboardRarity.SetValues(7, -1, 15, 20, 15, -1, 20, 25, 35, 35, 25);
        
        KakahuetRarity = new SpawnRarity(23, KakahuetItem);
        KakahuetRarity.SetValues(-1, -1, 25, 30, 30, -1, 30, 30, 35, 40, -1);
        
        MowerRarity = new SpawnRarity(10, MowerItem);
        MowerRarity.SetValues(4, -1, 15, 15, 11, -1, 20, 25, 30, 28, 20);
        
        ScreenRarity = new SpawnRarity(12, ScreenItem);
        ScreenRarity.SetValues(5, 13, 15, 18, -1, 18, 19, 25, 20, 30, -1);

        RouterRarity = new SpawnRarity(10, RouterItem);
        // Router takes Keyboard's values. Ati later copies Router, so Ati inherits Keyboard's
        // values through Router.
        RouterRarity.CopyRaritiesFrom(KeyboardRarity);

        RavcamRarity = new SpawnRarity(15, RavcamItem);
        RavcamRarity.SetValues(10, -1, 15, 20, 15, -1, 20, 25, 35, 35, 25);

        TelephoneRarity = new SpawnRarity(10, TelephoneItem);
        // Telephone and lie detector both copy Screen's values but keep their own first number of
        // 10 each.
        TelephoneRarity.CopyRaritiesFrom(ScreenRarity);
        
        LieDetectorRarity = new SpawnRarity(10, LieDetectorItem);
        LieDetectorRarity.CopyRaritiesFrom(ScreenRarity);
        
        VacuumRarity = new SpawnRarity(15, VacuumItem);
        VacuumRarity.CopyRaritiesFrom(MowerRarity);

        CheeseRarity = new SpawnRarity(20, CheeseItem);
        CheeseRarity.CopyRaritiesFrom(SausageTicketRarity);

        FluteRarity = new SpawnRarity(7, FluteItem);
        FluteRarity.CopyRaritiesFrom(HandRarity);
        
        ChopstickRarity = new SpawnRarity(5, ChopstickItem);
        ChopstickRarity.CopyRaritiesFrom(RavcamRarity);
        // Multiply(2f) is called on the chopstick rarity after the copy, so it acts on the values
        // taken from Ravcam.
        ChopstickRarity.Multiply(2f);
        
        BolRarity = new SpawnRarity(15, BolItem);
        BolRarity.CopyRaritiesFrom(HandRarity);

        BoosterRarity = new SpawnRarity(8, BoosterItem);
        BoosterRarity.SetValues(-1, -1, -1, 12, 15, 10, 15, 17, 35, 22, 35);
        
        AtiRarity = new SpawnRarity(10, AtiItem);
        // Depends on RouterRarity already holding Keyboard's values, which means it must stay
        // after the Router lines.
        AtiRarity.CopyRaritiesFrom(RouterRarity);
        
        TarotAssassinRarity = new SpawnRarity(20, TarotAssassin);
        TarotAssassinRarity.CopyRaritiesFrom(PCRarity);

        ChapeauSpawnRarity = new SpawnRarity(25, ChapeauItem);
        ChapeauSpawnRarity.SetValues(20, -1, 30, 30, -1, 30, -1, 30, 35, 40, -1);

        BourseSpawnRarity = new SpawnRarity(10, BourseItem);
        // A two-step chain: Bourse copies Cheese, which copied SausageTicket, so all three start
        // from the ticket's values.
        BourseSpawnRarity.CopyRaritiesFrom(CheeseRarity);
    }

    /// <summary>
    /// Registers each card type with a relative draw weight. The weights total 51, so the
    /// garridor card's 7 is about 14% of the total and the disco card's 3 is about 6%.
    /// Registering the same type twice throws, because this uses Add.
    /// </summary>
    private static void LoadTarotCards()
    {
        // The keys are card types and the values are weights. The same type must not appear twice
        // here.
        TarotAssassinCards.Add(typeof(JsuisouCard), 5);
        TarotAssassinCards.Add(typeof(NWordCard), 4);
        TarotAssassinCards.Add(typeof(SpectrumCard), 4);
        TarotAssassinCards.Add(typeof(RotateCard), 4);
        TarotAssassinCards.Add(typeof(PlusTardCard), 4);
        TarotAssassinCards.Add(typeof(DiscoCard), 3);
        TarotAssassinCards.Add(typeof(GarriDorCard), 7);
        TarotAssassinCards.Add(typeof(FlashCard), 5);
        TarotAssassinCards.Add(typeof(WoofCard), 4);
        TarotAssassinCards.Add(typeof(TheMoolCard), 6);
        TarotAssassinCards.Add(typeof(MelodieCard), 5);
    }
}
