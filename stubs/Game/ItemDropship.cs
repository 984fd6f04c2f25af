// Stand-in for the host game's ItemDropship (Assembly-CSharp): on the server, once the ship has
// landed and the terminal holds orders, it counts down, lands, opens its doors a few seconds later
// and spawns the orders at its four spawn positions, then leaves after a while on the ground.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public class ItemDropship : NetworkBehaviour
{
    public const float FirstOrderWait = 20f, OrderWait = 40f, DoorsOpenDelay = 3f, StayOnGround = 30f;

    public bool deliveringOrder;
    public bool playersFirstOrder = true;
    public float shipTimer;
    public bool shipLanded;
    public bool shipDoorsOpened;
    public Transform[] itemSpawnPositions = new Transform[4];
    private Terminal terminalScript;
    private StartOfRound playersManager;
    private List<int> itemsToDeliver = new();

    private void Start()
    {
        terminalScript = FindObjectOfType<Terminal>();
        playersManager = FindObjectOfType<StartOfRound>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (!IsServer || terminalScript == null || playersManager == null) return;
        if (!deliveringOrder)
        {
            if (terminalScript.orderedItemsFromTerminal.Count == 0 || !playersManager.shipHasLanded) return;
            shipTimer += Time.deltaTime;
            if (shipTimer > (playersFirstOrder ? FirstOrderWait : OrderWait)) LandShipOnServer();
            return;
        }
        if (!shipLanded) return;
        shipTimer += Time.deltaTime;
        if (shipTimer > StayOnGround || !playersManager.shipHasLanded) ShipLeave();
    }

    private void LandShipOnServer()
    {
        shipTimer = 0f;
        itemsToDeliver.Clear();
        itemsToDeliver.AddRange(terminalScript.orderedItemsFromTerminal);
        terminalScript.orderedItemsFromTerminal.Clear();
        playersFirstOrder = false;
        deliveringOrder = true;
        LandShipClientRpc();
    }

    /// <summary>
    /// LandShipClientRpc has no [ClientRpc] attribute here, so it runs only on the calling server
    /// instance and Netcode sends no landing message to clients, unlike the game's dropship.
    /// </summary>
    public void LandShipClientRpc()
    {
        shipLanded = true;
        shipDoorsOpened = false;
        StartCoroutine(OpenDoorsAfterLanding());
    }

    private IEnumerator OpenDoorsAfterLanding()
    {
        yield return new WaitForSeconds(DoorsOpenDelay);
        if (IsServer && shipLanded) OpenShipDoorsOnServer();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenShipDoorsOnServer()
    {
        for (int i = 0; i < itemsToDeliver.Count; i++)
        {
            var item = terminalScript.buyableItemsList[itemsToDeliver[i]];
            var go = Instantiate(item.spawnPrefab, itemSpawnPositions[i % 4].position, Quaternion.identity);
            go.GetComponent<GrabbableObject>().fallTime = 0f;
            go.GetComponent<NetworkObject>().Spawn(destroyWithScene: true);
        }
        itemsToDeliver.Clear();
        shipDoorsOpened = true;
    }

    public void ShipLeave()
    {
        StopAllCoroutines();
        shipLanded = false;
        shipDoorsOpened = false;
        deliveringOrder = false;
        shipTimer = 0f;
    }
}
