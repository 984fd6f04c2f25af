/*
 * Supplies this card's materials from Assets and, when it is drawn, passes the drawer's client id
 * to Networker's scare RPC, which carries out the effect.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that jumpscares the drawing player some time later.
    /// </summary>
    public class NWordCard : Card
    {
        public NWordCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.NWordMat;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // A ServerRpc, so a client that draws the card can send it; the id, narrowed from
            // ulong to int, tells the server who drew.
            Networker.Instance.NScareServerRpc((int)playerWhoDrew.playerClientId);
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "N Word";
        }
    }
}
