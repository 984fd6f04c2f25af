/*
 * Supplies this card's materials from Assets and, when it is drawn, passes the drawer's client id
 * to Networker's bark RPC, which carries out the effect.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that makes the drawing player bark and fart at random.
    /// </summary>
    public class WoofCard : Card
    {
        public WoofCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.WoofCard;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // Netcode sends a ClientRpc only when the server or host calls it; the ulong client id
            // is narrowed to int.
            Networker.Instance.BarkClientRpc((int)playerWhoDrew.playerClientId);
            // The returned text ends with the card's name, e.g. "J'ai eu : Woof".
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "Woof";
        }
    }
}
