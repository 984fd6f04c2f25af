/*
 * Gives the local player a LowFPSComponent with a target of 10 while they hold the item, and
 * deactivates it when they drop it; other clients leave their own players unchanged.
 */
using LCGarriDor.Components;
using UnityEngine;
using GameNetcodeStuff;
using System.Collections;

namespace LCGarriDor.Items;

public class AtiBehaviour : GrabbableObject
{
    private PlayerControllerB previousHolder;
    
    public override void GrabItem()
    {
        base.GrabItem();
        if (!playerHeldBy || playerHeldBy.isPlayerDead || !playerHeldBy.isPlayerControlled 
            || playerHeldBy != GameNetworkManager.Instance.localPlayerController) return;
        // The component is added only once and is reused on later grabs.
        if (!playerHeldBy.gameObject.GetComponent<LowFPSComponent>()) playerHeldBy.gameObject.AddComponent<LowFPSComponent>();
        var lowFpsComp = playerHeldBy.gameObject.GetComponent<LowFPSComponent>();
        lowFpsComp.targetFPS = 10;
        StartCoroutine(LowFPSCoroutine(lowFpsComp));
        // Remembered so DiscardItem acts on the player who grabbed the item.
        previousHolder = playerHeldBy;
    }

    IEnumerator LowFPSCoroutine(LowFPSComponent component)
    {
        // Activation waits for the next fixed update after the grab.
        yield return new WaitForFixedUpdate();
        component.SetActive(true);
    }
    
    public override void DiscardItem()
    {
        base.DiscardItem();
        if (!previousHolder || previousHolder.isPlayerDead || !previousHolder.isPlayerControlled
            || previousHolder != GameNetworkManager.Instance.localPlayerController) return;
        var lowFpsComp = previousHolder.gameObject.GetComponent<LowFPSComponent>();
        if (!lowFpsComp) return;
        lowFpsComp.SetActive(false);
        previousHolder = null;
    }
}
