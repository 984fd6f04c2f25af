/*
 * Supplies this card's face and burn materials from Assets and, when it is drawn, passes the
 * drawer's client id to Networker, whose RPC carries out the effect.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that hangs a disco ball above the drawing player.
    /// </summary>
    public class DiscoCard : Card
    {
        public DiscoCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.DiscoMat;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // Netcode sends a ClientRpc only when the server or host invokes it; the ulong client
            // id is narrowed to int before it goes out.
            Networker.Instance.DiscoStartClientRpc((int)playerWhoDrew.playerClientId);
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "Disco";
        }
    }
}
