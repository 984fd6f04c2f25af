// Stand-in for the LCTarotCard plug-in's Card (LCTarrotCard.Cards): a tarot card drawn from a deck. It
// is made with the deck's card object (a renderer with three material slots: face, back, edge) and
// the deck's AudioSource; the deck runs its effect on the server and then plays its pulling coroutine.
using System.Collections;
using GameNetcodeStuff;
using UnityEngine;

namespace LCTarrotCard.Cards
{
    public abstract class Card
    {
        public static AnimationCurve ControlCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        public GameObject cardPrefab;
        public AudioSource cardAudio;

        public Card(GameObject cardPrefab, AudioSource audioSource)
        {
            this.cardPrefab = cardPrefab;
            cardAudio = audioSource;
        }

        public abstract Material GetCardMaterial();
        public abstract Material GetCardBurn();
        public abstract string ExecuteEffect(PlayerControllerB playerWhoDrew);
        public abstract string GetCardName();

        // Pull clip, then the three slots burn toward GetCardBurn over 0.3 s, then the card shrinks
        // away over 0.3 s. The deck's source is not stopped, so a sound the effect started on it plays on.
        public virtual IEnumerator CardPullingCoroutine()
        {
            if (Ressource.Assets.PullCardClips.Count > 0)
                cardAudio.PlayOneShot(Ressource.Assets.PullCardClips[Random.Range(0, Ressource.Assets.PullCardClips.Count)]);
            yield return new WaitForSeconds(1.5f);

            Renderer cardRenderer = cardPrefab.GetComponent<Renderer>();
            Material[] initMats = System.Array.ConvertAll(cardRenderer.materials, mat => new Material(mat));
            for (float burn = 0f; burn < 0.3f; burn += Time.deltaTime)
            {
                for (int i = 0; i < initMats.Length; i++)
                    cardRenderer.materials[i].Lerp(initMats[i], GetCardBurn(), burn / 0.3f);
                yield return null;
            }
            yield return new WaitForSeconds(0.2f);

            Vector3 initScale = cardPrefab.transform.localScale;
            for (float shrink = 0f; shrink < 0.3f; shrink += Time.deltaTime)
            {
                cardPrefab.transform.localScale = initScale * (1 - ControlCurve.Evaluate(shrink / 0.3f));
                yield return null;
            }
            cardPrefab.transform.localScale = Vector3.zero;
        }
    }
}
