using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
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
            Miscs.SpawnItemAtPlayer(Assets.GarriDor, UnityEngine.Random.Range(Assets.GarriDor.minValue, Assets.GarriDor.maxValue), playerWhoDrew);
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "GarriDor";
        }
    }
}
