// Stand-in for the host game's GrabbableObject (Assembly-CSharp): an item players hold in their
// slots. The host's work on it: a loose item falls from startFallingPosition to targetFloorPosition
// (in its parent's space) through FallWithCurve, then lands once (PlayDropSFX, OnHitGround); a held
// item follows its holder; using it goes through the use cooldown; DestroyObjectInHand takes it out
// of the hands and despawns it.
using System.Collections;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GrabbableObject : NetworkBehaviour
{
    // Floors and walls: the plug-in's throw mask without the Default layer, so an item never lands
    // on its own collider.
    internal const int FloorMask = 268437760;

    public Item itemProperties;
    public bool grabbable = true;
    public bool grabbableToEnemies = true;
    public bool deactivated;

    public bool isHeld;
    public bool isPocketed;
    public bool heldByPlayerOnServer;
    public PlayerControllerB playerHeldBy;
    public Transform parentObject;
    public bool isInElevator;
    public bool isInShipRoom;

    public int scrapValue;

    public float fallTime;
    public bool hasHitGround;
    public bool reachedFloorTarget;
    public Vector3 startFallingPosition;
    public Vector3 targetFloorPosition;
    public int floorYRot = -1;

    public float useCooldown;
    public float currentUseCooldown;
    public bool isBeingUsed;

    public virtual void Start()
    {
        // A loose item that was given no fall yet drops to the floor below it.
        if (!isHeld && !hasHitGround && startFallingPosition == Vector3.zero && targetFloorPosition == Vector3.zero)
            FallToGround();
    }

    public virtual void Update()
    {
        if (currentUseCooldown > 0f) currentUseCooldown = Mathf.Max(0f, currentUseCooldown - Time.deltaTime);
        if (isHeld || parentObject != null || hasHitGround) return;
        if (fallTime < 1f)
        {
            reachedFloorTarget = false;
            FallWithCurve();
        }
        if (fallTime < 1f) return;
        reachedFloorTarget = true;
        transform.localPosition = targetFloorPosition;
        PlayDropSFX();
        hasHitGround = true;
        OnHitGround();
    }

    // A held item sits at its holder's hand.
    public virtual void LateUpdate()
    {
        if (parentObject == null) return;
        transform.position = parentObject.position;
        transform.rotation = parentObject.rotation;
    }

    // Straight fall at 10 units a second (at least a tenth of a second), turning to its resting
    // rotation.
    public virtual void FallWithCurve()
    {
        float distance = (startFallingPosition - targetFloorPosition).magnitude;
        transform.localPosition = Vector3.Lerp(startFallingPosition, targetFloorPosition, fallTime);
        if (itemProperties != null)
        {
            float y = floorYRot == -1 ? transform.eulerAngles.y : floorYRot;
            Quaternion resting = Quaternion.Euler(itemProperties.restingRotation.x, y, itemProperties.restingRotation.z);
            transform.rotation = Quaternion.Lerp(transform.rotation, resting, Mathf.Clamp01(fallTime));
        }
        fallTime += Time.deltaTime * 10f / Mathf.Max(distance, 1f);
    }

    public virtual void OnHitGround() { }

    public virtual void PlayDropSFX()
    {
        hasHitGround = true;
    }

    // The floor below startPosition (or below the item), raised by the item's vertical offset; the
    // start itself when there is no floor within 80 units.
    public Vector3 GetItemFloorPosition(Vector3 startPosition = default)
    {
        if (startPosition == Vector3.zero) startPosition = transform.position + Vector3.up * 0.15f;
        if (Physics.Raycast(startPosition, Vector3.down, out RaycastHit hit, 80f, FloorMask, QueryTriggerInteraction.Ignore))
            return hit.point + Vector3.up * (itemProperties != null ? itemProperties.verticalOffset : 0f);
        return startPosition;
    }

    public void FallToGround(bool randomizePosition = false, bool isThrow = false, Vector3 customStartPosition = default)
    {
        fallTime = 0f;
        hasHitGround = false;
        reachedFloorTarget = false;
        Vector3 start = customStartPosition != Vector3.zero ? customStartPosition : transform.position;
        Vector3 floor = GetItemFloorPosition(start);
        if (randomizePosition) floor += new Vector3(Random.Range(-0.3f, 0.3f), 0f, Random.Range(-0.3f, 0.3f));
        Transform parent = transform.parent;
        startFallingPosition = parent != null ? parent.InverseTransformPoint(start) : start;
        targetFloorPosition = parent != null ? parent.InverseTransformPoint(floor) : floor;
    }

    public void SetScrapValue(int setValueTo)
    {
        scrapValue = setValueTo;
        ScanNodeProperties node = GetComponentInChildren<ScanNodeProperties>(true);
        if (node == null) return;
        node.scrapValue = setValueTo;
        node.subText = $"Value: ${setValueTo}";
    }

    // The use button: a press is refused while the cooldown runs, and starts it (useCooldown
    // seconds); a hold-to-use item is in use, and its holder activating it, while the button is
    // down; another one toggles.
    public void UseItemOnClient(bool buttonDown = true)
    {
        if (buttonDown)
        {
            if (currentUseCooldown > 0f) return;
            if (useCooldown > 0f) currentUseCooldown = useCooldown;
        }
        if (itemProperties != null && itemProperties.holdButtonUse)
        {
            isBeingUsed = buttonDown;
            if (playerHeldBy != null) playerHeldBy.activatingItem = buttonDown;
        }
        else if (buttonDown) isBeingUsed = !isBeingUsed;
        ItemActivate(isBeingUsed, buttonDown);
    }

    public virtual void ItemActivate(bool used, bool buttonDown = true) { }

    public virtual void ItemInteractLeftRight(bool right) { }

    public virtual void GrabItem() { }

    public virtual void EquipItem()
    {
        isPocketed = false;
        EnableItemMeshes(true);
        if (playerHeldBy != null && playerHeldBy.IsLocalController()) SetControlTipsForItem();
    }

    public virtual void PocketItem()
    {
        isPocketed = true;
        EnableItemMeshes(false);
    }

    public virtual void DiscardItem()
    {
        if (playerHeldBy != null)
        {
            playerHeldBy.IsInspectingItem = false;
            playerHeldBy.activatingItem = false;
        }
        playerHeldBy = null;
    }

    public virtual void SetControlTipsForItem()
    {
        if (HUDManager.Instance == null || itemProperties == null) return;
        HUDManager.Instance.ChangeControlTipMultiple(itemProperties.toolTips, true, itemProperties);
    }

    public void EnablePhysics(bool enable)
    {
        foreach (Collider c in GetComponentsInChildren<Collider>(true))
            if (!c.isTrigger) c.enabled = enable;
    }

    public void EnableItemMeshes(bool enable)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            r.enabled = enable;
    }

    // The item is used up: no one can grab it, its holder lets go of it (DiscardItem runs as on a
    // drop, while deactivated is already set), it is hidden, and a frame later the server despawns it.
    public void DestroyObjectInHand(PlayerControllerB playerHolding)
    {
        grabbable = false;
        grabbableToEnemies = false;
        deactivated = true;
        if (playerHolding != null)
        {
            playerHolding.activatingItem = false;
            if (System.Array.IndexOf(playerHolding.ItemSlots, this) >= 0)
                playerHolding.ReleaseItem(this, playerHolding.DropParent(), transform.position);
        }
        isHeld = false;
        isPocketed = false;
        heldByPlayerOnServer = false;
        parentObject = null;
        // It stays where it was let go, without a fall or a landing.
        fallTime = 1f;
        reachedFloorTarget = true;
        hasHitGround = true;
        EnableItemMeshes(false);
        EnablePhysics(false);
        if (gameObject.activeInHierarchy) StartCoroutine(RemoveNextFrame());
        else RemoveNow();
    }

    private IEnumerator RemoveNextFrame()
    {
        yield return null;
        RemoveNow();
    }

    private void RemoveNow()
    {
        if (this == null) return;
        NetworkObject networkObject = GetComponent<NetworkObject>();
        if (networkObject != null && networkObject.IsSpawned)
        {
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer) networkObject.Despawn(true);
        }
        else Destroy(gameObject);
    }
}
