/*
 * Supplies this card's materials from Assets and, when it is drawn, asks Networker for the
 * soundboard RPC; unlike the other cards here, it sends nothing about the drawer.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that plays soundboard clips around the players.
    /// </summary>
    public class MelodieCard : Card
    {
        public MelodieCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.MelodieCard;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // No player id goes along, so the effect does not depend on who drew; Netcode sends a
            // ClientRpc only when the server or host calls it.
            Networker.Instance.AddSoundboardClientRpc();
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "Melodie";
        }
    }
}
