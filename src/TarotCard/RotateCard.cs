/*
 * Supplies this card's materials from Assets and, when it is drawn, passes the drawer's client id
 * to Networker's rotate RPC, which carries out the effect.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that makes the drawing player spin now and then.
    /// </summary>
    public class RotateCard : Card
    {
        public RotateCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.RotateMat;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // A ServerRpc, so a client that draws the card can send it; the client id is narrowed
            // from ulong to int.
            Networker.Instance.RotateServerRpc((int)playerWhoDrew.playerClientId);
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            // The shown name is "360", not the class name, and the returned draw text reuses it:
            // "J'ai eu : 360".
            return "360";
        }
    }
}
