/*
 * A bag that bursts into between 4 and 14 networked copies of the KkItem prefab. It bursts when
 * the owner uses it or, checked on the server, with a 1 in 20 chance when it is dropped. The
 * server spawns each copy, picks a landing point and tells clients to finish setting the copy up
 * once it reaches them. Every client then destroys the bag in hand and disables this component,
 * after which the drop logic and drop sound are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.Items;

public class BourseBehaviour : GrabbableObject
{
    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        if (!buttonDown || !enabled || deactivated || playerHeldBy == null) return;
        if (!IsOwner) return;

        BagExplodeServerRpc();
    }

    public override void DiscardItem()
    {
        // After the burst the component is disabled, so this only clears the holder's inspect and
        // activate flags instead of doing a normal drop.
        if (!enabled || deactivated)
        {
            if (playerHeldBy == null) return;
            playerHeldBy.IsInspectingItem = false;
            playerHeldBy.activatingItem = false;
            playerHeldBy = null;
            return;
        }
        
        base.DiscardItem();
        
        if (!IsServer && !IsHost) return;
        // Integer Range excludes 20 and gives 0 to 19, so exactly one value in 20 triggers the
        // burst.
        if (UnityEngine.Random.Range(0, 20) == 5)
        {
            BagExplodeServerRpc();
        }
    }
    
    public override void PlayDropSFX()
    {
        if (!enabled || deactivated) return;
        base.PlayDropSFX();
    }

    GameObject SpawnOneItem()
    {
        if (!NetworkManager.Singleton.IsHost && !NetworkManager.Singleton.IsServer) return null;
        Vector3 pos = transform.position;
        GameObject spawnedObject = Instantiate(Assets.KkItem.spawnPrefab, pos, Quaternion.identity);
        var behaviour = spawnedObject.GetComponent<GrabbableObject>();
        behaviour.transform.rotation = Quaternion.Euler(behaviour.itemProperties.restingRotation);
        behaviour.fallTime = 0f;
        // Values run from 0 to 5 because the upper bound is exclusive.
        int scrapValue = UnityEngine.Random.Range(0, 6);
        behaviour.scrapValue = scrapValue;
        spawnedObject.GetComponent<NetworkObject>().Spawn(false);
        return spawnedObject;
    }
    
    [ServerRpc(RequireOwnership = false)]
    void BagExplodeServerRpc()
    {
        for (int i = 0; i < UnityEngine.Random.Range(4, 15); i++)
        {
            GameObject newItem = SpawnOneItem();
            var grabbable = newItem.GetComponent<GrabbableObject>();
		
            // The vertical part lies between −0.4 and 0, so throws go level or downward, never up.
            Vector3 direction = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-0.4f, 0f), UnityEngine.Random.Range(-1f, 1f));
            direction.Normalize();
            Vector3 targetPos = KkBehaviour.ThrowRaycast(transform.position, direction, 15f);
            BourseFinishItemSpawningClientRpc(newItem.GetComponent<NetworkObject>(), grabbable.scrapValue, targetPos);
        }
        DisableItemClientRpc();
    }
    
    [ClientRpc]
    void DisableItemClientRpc()
    {
        DestroyObjectInHand(playerHeldBy);
        enabled = false;
    }

    [ClientRpc]
    public void BourseFinishItemSpawningClientRpc(NetworkObjectReference netRef, int scrapVal, Vector3 targetPos)
    {
        // Each client reads the holder's elevator state when the RPC arrives; with no holder, the
        // items go to the props container.
        StartCoroutine(BourseWaitForItemToSpawnOnClient(netRef, scrapVal, targetPos, playerHeldBy?.isInElevator ?? false));
    }
    
    static IEnumerator BourseWaitForItemToSpawnOnClient(NetworkObjectReference netRef, int scrapValue, Vector3 targetPos, bool inElevator)
    {
        NetworkObject networkObject = null;
        float startTime = Time.realtimeSinceStartup;
        // Polls every 0.1 s for up to 8 s of real time until the spawned object resolves on this
        // client; if it never does, setup is skipped.
        while (Time.realtimeSinceStartup - startTime < 8f && !netRef.TryGet(out networkObject))
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (networkObject == null) yield break;
        yield return new WaitForEndOfFrame();

        GrabbableObject obj = networkObject.GetComponent<GrabbableObject>();
        obj.transform.SetParent(inElevator ? StartOfRound.Instance.elevatorTransform : StartOfRound.Instance.propsContainer, true);
        obj.EnablePhysics(true);
        obj.EnableItemMeshes(true);
        obj.SetScrapValue(scrapValue);
        obj.fallTime = 0f;
        obj.hasHitGround = false;
        obj.reachedFloorTarget = false;
        // Both fall points are stored in the new parent's local space, so the item falls from
        // where it spawned to the raycast target.
        obj.startFallingPosition = obj.transform.parent.InverseTransformPoint(obj.transform.position);
        obj.targetFloorPosition = obj.transform.parent.InverseTransformPoint(targetPos);
    }
}
