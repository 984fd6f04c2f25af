using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using Unity.Netcode;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that makes the deck play the "plus tard" clip for every player.
    /// </summary>
    public class PlusTardCard : Card
    {
        public PlusTardCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.PlusTardMat;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // The card object is a child of the deck, whose NetworkObject names the deck to play on.
            Networker.Instance.PlayPlusTardClipClientRpc(cardPrefab.GetComponentInParent<NetworkObject>().NetworkObjectId);
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "Plus Tard";
        }
    }
}
