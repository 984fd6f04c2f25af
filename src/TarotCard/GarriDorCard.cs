using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that spawns a GarriDor scrap item at the drawing player's position.
    /// </summary>
    public class GarriDorCard : Card
    {
        public GarriDorCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.GarriDorCard;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // Spawned as TheMoolCard spawns the oyster, with a value from the item's own range.
            GameObject item = UnityEngine.Object.Instantiate<GameObject>(Assets.GarriDor.spawnPrefab, playerWhoDrew.transform.position, Quaternion.identity, Miscs.GetParentTransformForItem(playerWhoDrew));
            GrabbableObject component = item.GetComponent<GrabbableObject>();
            component.transform.rotation = Quaternion.Euler(component.itemProperties.restingRotation);
            component.fallTime = 0;
            int randomScrap = UnityEngine.Random.Range(Assets.GarriDor.minValue, Assets.GarriDor.maxValue);
            component.scrapValue = randomScrap;
            item.GetComponent<NetworkObject>().Spawn();
            component.FallToGround(false, true, default(Vector3));
            Networker.Instance.FinishItemSpawningClientRpc(component.GetComponent<NetworkObject>(), randomScrap, playerWhoDrew.transform.position);
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "GarriDor";
        }
    }
}
