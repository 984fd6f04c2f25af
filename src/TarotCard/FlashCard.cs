using System.Collections;
using GameNetcodeStuff;
using LCGarriDor.AssetLoader;
using LCGarriDor.Patchers;
using LCTarrotCard.Cards;
using UnityEngine;

namespace LCGarriDor.TarotCard
{
    /// <summary>
    /// Tarot card that sets off a stun grenade's flash and bang at the drawing player.
    /// </summary>
    public class FlashCard : Card
    {
        public FlashCard(GameObject cardPrefab, AudioSource audioSource) : base(cardPrefab, audioSource)
        {
        }

        public override Material GetCardMaterial()
        {
            return Assets.FlashCard;
        }
        public override Material GetCardBurn()
        {
            return Assets.OrangeBurn;
        }

        public override string ExecuteEffect(PlayerControllerB playerWhoDrew)
        {
            // The grenade parts are cached once a stun grenade has started; the one spawned here
            // starts on a later frame, so the flash waits for it.
            if (StunGrenadePatch.StunGrenadeExplosion == null) StunGrenadePatch.TrySpawnToGetProperties();
            playerWhoDrew.StartCoroutine(FlashCoroutine(playerWhoDrew));
            return "J'ai eu : "+GetCardName();
        }

        private static IEnumerator FlashCoroutine(PlayerControllerB player)
        {
            float startTime = Time.realtimeSinceStartup;
            while (StunGrenadePatch.StunGrenadeExplosion == null && Time.realtimeSinceStartup - startTime < 2f)
                yield return null;
            if (StunGrenadePatch.StunGrenadeExplosion == null) yield break;
            Vector3 position = player.transform.position;
            UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(StunGrenadePatch.StunGrenadeExplosion, position, Quaternion.identity), 5f);
            if (StunGrenadePatch.StunGrenadeExplodeSFX != null) AudioSource.PlayClipAtPoint(StunGrenadePatch.StunGrenadeExplodeSFX, position);
        }

        public override string GetCardName()
        {
            return "Flash";
        }
    }
}
