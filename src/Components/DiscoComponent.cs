using LCGarriDor.AssetLoader;
using LCGarriDor.Patchers;
using System.Linq;
using UnityEngine;

namespace LCGarriDor.Components;

/// <summary>
/// Spawns a spinning disco ball above its player and makes the local player keep dancing while
/// active.
/// </summary>
public class DiscoComponent : MonoBehaviour {
    public bool DiscoActive { get; private set; }

    private GameObject discoBall;
    private CozyLights discoController;

    private GameNetcodeStuff.PlayerControllerB player;

    private void Awake() {
        // Keeps world position, then localPosition puts the ball 3 units above the player.
        discoBall = Instantiate(Assets.DiscoBall, gameObject.transform, true);

        discoController = discoBall.GetComponentInChildren<CozyLights>();
        discoBall.transform.localPosition = new Vector3(0, 3f, 0);

        DiscoActive = false;
    }

    private void Start() {
        this.player = GetComponent<GameNetcodeStuff.PlayerControllerB>();

        SetLights(false);
    }

    public void StartDisco() {
        if(discoController == null) return;

        SetLights(true);

        DiscoActive = true;
    }

    public void StopDisco() {
        if(discoController == null) return;

        SetLights(false);

        DiscoActive = false;
    }

    private void SetLights(bool state) {
        // Relies on the prefab layout: the two lights are the first two grandchildren under child
        // 0.
        var light1 = discoBall.transform.GetChild(0).GetChild(0).GetChild(0);
        var light2 = discoBall.transform.GetChild(0).GetChild(0).GetChild(1);

        light1.gameObject.GetComponent<Light>().enabled = state;
        light2.gameObject.GetComponent<Light>().enabled = state;
    }

    private void Update() {
        if(discoController == null) return;     // We don't have a disco controller, so we can't do anything
        if(player == null || player.isPlayerDead || !player.isPlayerControlled || !StartOfRound.Instance.shipHasLanded)   // Stop, no player
            StopDisco();
        if(StartOfRound.Instance.inShipPhase) StopDisco();   // Stop, we are in ship phase

        // Spins at 18 degrees per second, one turn every 20 seconds.
        if(DiscoActive) discoBall.transform.localEulerAngles += new Vector3(0, 18f * Time.deltaTime, 0);

        // The music follows the disco state every frame, before the dance check can return.
        discoController.SetAudio();


    
        // Only the local player starts its own emote, since the emote goes through the server RPC.
        if(DiscoActive && player == GameNetworkManager.Instance.localPlayerController) {
            if(PlayerControllerBPatch.ConditionForEmoteDict.ContainsKey(player.playerClientId)) {
                if(PlayerControllerBPatch.ConditionForEmoteDict[player.playerClientId]) {
                    // Doesn't restart the dance while emote 1 is playing or any emote began less
                    // than a second ago.
                    if(player.performingEmote && (player.playerBodyAnimator.GetInteger("emoteNumber") == 1 || player.timeSinceStartingEmote < 1f)) return;

                    player.playerBodyAnimator.SetInteger("emoteNumber", 1);
                    player.StartPerformingEmoteServerRpc();
                    player.performingEmote = true;
                    player.timeSinceStartingEmote = 0;
                }
            }
        }
    }

    /// <summary>
    /// Builds a text tree of the object and its children, each with its Behaviour components and
    /// enabled state.
    /// </summary>
    private static string GetObjectHierarchyDebug(GameObject obj) {
        var text = "";
        
        text += $"{obj.name}, {obj.activeInHierarchy}, {obj.GetComponents<Behaviour>().Length} components\n"; // Debug the activity status of the object
        text += $"Components: ";
        text = obj.GetComponents<Behaviour>().Aggregate(text, (current, component) => current + $"{component.GetType().Name} - {component.enabled}, "); // Debug the components of the object. shows the type and if it's enabled
        text += "\n";

        if(obj.transform.childCount == 0) return text;       // We don't have any children, so we're done
        else return obj.transform.Cast<Transform>().Aggregate(text, (current, child) => current + "-- " + GetObjectHierarchyDebug(child.gameObject));     // Recursively get the hierarchy of the children
    }
}
