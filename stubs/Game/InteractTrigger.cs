// Stand-in for the host game's InteractTrigger: an interaction that can hold a player in a special
// animation; cancelling it from outside lets the player go.
using GameNetcodeStuff;
using UnityEngine;

public class InteractTrigger : MonoBehaviour
{
    public void CancelAnimationExternally()
    {
        if (StartOfRound.Instance == null || StartOfRound.Instance.allPlayerScripts == null) return;
        foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
        {
            if (player == null || player.currentTriggerInAnimationWith != this) continue;
            player.currentTriggerInAnimationWith = null;
            player.inSpecialInteractAnimation = false;
        }
    }
}
