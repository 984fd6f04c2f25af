/*
 * Supplies this card's materials from Assets and, when it is drawn, passes the drawer's client id
 * to Networker's spectrum RPC, which carries out the effect.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that makes music follow the drawing player.
    /// </summary>
    public class SpectrumCard : Card
    {
        public SpectrumCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.SpectrumMat;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // A ServerRpc, so a client that draws the card can send it; the id, narrowed from
            // ulong to int, tells the server who drew.
            Networker.Instance.SpectrumServerRpc((int)playerWhoDrew.playerClientId);
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "Spectrum";
        }
    }
}
