/*
 * Defines a tarot card for the LCTarrotCard system that supplies its material, burn material and
 * name. Its effect spawns oysters at the player who drew it. CardPullingCoroutine plays the draw
 * sounds, burns the card's three materials and shrinks the card away.
 */
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Utils;
using LCTarrotCard.Cards;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    public class TheMoolCard : Card
    {
        public TheMoolCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.TheMoolMat;
        }
        public override Material GetCardBurn()
        {
            return LCTarrotCard.Ressource.Assets.Materials.BurnAqua;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // Random.Range with integers excludes the maximum, so 20 to 59 oysters spawn.
            Miscs.SpawnItemAtPlayer(Assets.OysterItem, UnityEngine.Random.Range(20, 60), playerWhoDrew);
            return "J'ai eu : "+GetCardName();
        }

        public override string GetCardName()
        {
            return "The Mool";
        }

        public override System.Collections.IEnumerator CardPullingCoroutine()
        {
            // The integer range excludes Count, so any index into PullCardClips is valid.
            this.cardAudio.PlayOneShot(LCTarrotCard.Ressource.Assets.PullCardClips[UnityEngine.Random.Range(0, LCTarrotCard.Ressource.Assets.PullCardClips.Count)]);

            yield return new WaitForSeconds(1.5f);

            this.cardAudio.Stop();

            yield return new WaitForSeconds(0.7f);

            this.cardAudio.PlayOneShot(Assets.TheMoolClip);
            var cardRenderer = cardPrefab.GetComponent<Renderer>();
            var initMat0 = cardRenderer.materials[0];
            var initMat1 = cardRenderer.materials[1];
            var initMat2 = cardRenderer.materials[2];
            // The lerp factor burnTime / 0.3 runs from 0 toward 1 over about 0.3 seconds,
            // advancing once per frame.
            float burnTime = 0;
            while (burnTime < 0.3f)
            {
                cardRenderer.materials[0].Lerp(initMat0, GetCardBurn(), burnTime / 0.3f);
                cardRenderer.materials[1].Lerp(initMat1, GetCardBurn(), burnTime / 0.3f);
                cardRenderer.materials[2].Lerp(initMat2, GetCardBurn(), burnTime / 0.3f);
                burnTime += UnityEngine.Time.deltaTime;
                yield return null;
            }
            yield return new WaitForSeconds(0.2f);

            Vector3 initScale = cardPrefab.transform.localScale;

            float shrinkTime = 0;
            while (shrinkTime < 0.3f)
            {
                // Scale shrinks by ControlCurve over 0.3 seconds; the loop can stop before the
                // factor reaches 1, so the scale is set to zero afterwards.
                cardPrefab.transform.localScale = initScale * (1 - Card.ControlCurve.Evaluate(shrinkTime / 0.3f));
                shrinkTime += UnityEngine.Time.deltaTime;
                yield return null;
            }
            cardPrefab.transform.localScale = Vector3.zero;
        }
    }
}
