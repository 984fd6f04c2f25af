// Stand-in for the LCTarotCard plug-in's TarotDeckBaseBehaviour (LCTarrotCard.Items): a tarot deck
// item. Used by its holder, the server draws a card type by weight from GetCardPool, makes the card
// with the deck's card object (child "Card", a renderer with three material slots) and its
// AudioSource, runs the card's effect for the holder, shows the returned line to that player when
// that player is the local one, and plays the card's pulling coroutine. The host is one process, so
// no RPC carries the draw to the server or the line to the player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using LCTarrotCard.Cards;
using UnityEngine;

namespace LCTarrotCard.Items
{
    public abstract class TarotDeckBaseBehaviour : GrabbableObject
    {
        protected GameObject cardObject;
        protected AudioSource deckAudio;
        private Vector3 cardScale = Vector3.one;
        private bool pulling;

        // Card type (a Card with a (GameObject, AudioSource) constructor) to its draw weight.
        protected abstract Dictionary<Type, int> GetCardPool();

        protected abstract Material GetCardBack();

        public override void Start()
        {
            base.Start();
            deckAudio = GetComponent<AudioSource>();
            Transform card = transform.Find("Card");
            if (card == null)
            {
                Debug.LogError($"Tarot deck {name} has no \"Card\" child");
                return;
            }
            cardObject = card.gameObject;
            cardScale = cardObject.transform.localScale;
            cardObject.SetActive(false);
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (!buttonDown || pulling || playerHeldBy == null || cardObject == null || !IsServer) return;
            PullCard(playerHeldBy);
        }

        private void PullCard(PlayerControllerB playerWhoDrew)
        {
            Type cardType = DrawCardType();
            if (cardType == null) return;
            Card card = (Card)Activator.CreateInstance(cardType, cardObject, deckAudio);

            cardObject.transform.localScale = cardScale;
            Material back = GetCardBack();
            cardObject.GetComponent<Renderer>().materials = new[] { new Material(card.GetCardMaterial()), new Material(back), new Material(back) };
            cardObject.SetActive(true);

            string line = card.ExecuteEffect(playerWhoDrew);
            if (playerWhoDrew == GameNetworkManager.Instance.localPlayerController && HUDManager.Instance != null)
                HUDManager.Instance.DisplayTip(card.GetCardName(), line);

            pulling = true;
            StartCoroutine(PullingCoroutine(card));
        }

        private Type DrawCardType()
        {
            List<KeyValuePair<Type, int>> pool = GetCardPool().Where(entry => entry.Value > 0).ToList();
            int roll = UnityEngine.Random.Range(0, pool.Sum(entry => entry.Value));
            foreach (KeyValuePair<Type, int> entry in pool)
            {
                if (roll < entry.Value) return entry.Key;
                roll -= entry.Value;
            }
            return null;
        }

        private IEnumerator PullingCoroutine(Card card)
        {
            yield return card.CardPullingCoroutine();
            cardObject.SetActive(false);
            cardObject.transform.localScale = cardScale;
            pulling = false;
        }
    }
}
