/*
 * Entry point of the BepInEx plugin. Awake claims the static Instance, creates the Harmony
 * instance and log source, binds the backquote test shortcut and loads the asset bundles. HasError
 * is checked only after bundle loading, so an error flagged by then skips patching and RPC
 * registration. Other classes reach the logger through Instance.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace LCGarriDor;

[BepInPlugin("LCGarriDor", "Plan d'assassin", "2.9.1")]
[BepInDependency("LCTarotCard", "1.2.0")]
public class ModBase : BaseUnityPlugin
{
    public static ModBase Instance = null;
    public ManualLogSource logger;
    internal Harmony harmony = null;

    internal static bool HasError = false;

    public static KeyboardShortcut TestKey;
    private void Awake()
    {
        // A second plugin instance returns here before any setup, so only the first one's Harmony
        // and logger are ever used.
        if (Instance != null) return;
        Instance = this;

        harmony = new Harmony("LCGarriDor");
        logger = BepInEx.Logging.Logger.CreateLogSource("LCGarriDor");
        TestKey = new KeyboardShortcut(KeyCode.BackQuote);

        AssetLoader.Assets.LoadBundles();

        // If HasError is set, patches and RPC setup are skipped while the plugin object stays
        // loaded.
        if (HasError) return;
        harmony.PatchAll();
        RPC_Init();

        logger.LogInfo("LCGarriDor correctly loaded");
        
        if (ModConstants.TestMode)
        {
            for (int i = 0; i < 5; i++) {logger.LogError("----------------------------------------------------------------");}
            logger.LogError("Test mode is enabled, please disable it before releasing the mod");
            for (int i = 0; i < 5; i++) {logger.LogError("----------------------------------------------------------------");}
        }
    }

    /// <summary>
    /// Scans every type in this assembly for non-public methods carrying
    /// RuntimeInitializeOnLoadMethod and runs them once.
    /// </summary>
    internal static void RPC_Init()
    {
        foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
        {
            foreach (var method in 
                     type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
            {
                if (method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false).Length > 0)
                {
                    // The null target works only for static methods.
                    method.Invoke(null, null);
                }
            }
        }
    }

    /// <summary>
    /// Instance must already be set by Awake; before that, this call throws.
    /// </summary>
    internal static void LogDebug(object msg)
    {
        Instance.logger.LogDebug(msg.ToString());
    }
}
