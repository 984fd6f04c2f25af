// Stand-in for the host game's RoundManager (Assembly-CSharp): the moon's floor and scrap, the AI
// nodes, and the audible noises (each one recorded in audibleNoises, for a run or a test to read).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public class RoundManager : MonoBehaviour
{
    public class AudibleNoise
    {
        public Vector3 position;
        public float range, loudness, time;
    }

    public static RoundManager Instance { get; private set; }

    public Transform spawnedScrapContainer;
    public GameObject[] insideAINodes = new GameObject[0];
    public GameObject[] outsideAINodes = new GameObject[0];
    public SelectableLevel currentLevel;
    public System.Random AnomalyRandom = new(0);
    public System.Random ScrapRandom = new(0);
    public readonly List<AudibleNoise> audibleNoises = new();
    public readonly List<GrabbableObject> spawnedScrap = new();

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange = 10f, float noiseLoudness = 0.5f,
        int timesPlayedInSameSpot = 0, bool noiseIsInsideClosedShip = false, int noiseID = 0)
    {
        audibleNoises.Add(new AudibleNoise
        {
            position = noisePosition, range = noiseRange, loudness = noiseLoudness, time = Time.time,
        });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateNewFloor()
    {
        if (currentLevel != null && SoundManager.Instance != null)
            SoundManager.Instance.currentLevelAmbience = currentLevel.levelAmbienceLibrary;
    }

    /// <summary>Spawns a few of the level's scrap, drawn by rarity, at the inside AI nodes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel()
    {
        if (currentLevel == null || !currentLevel.spawnEnemiesAndScrap || insideAINodes.Length == 0) return;
        var table = currentLevel.spawnableScrap.Where(s => s.rarity > 0 && s.spawnableItem?.spawnPrefab != null).ToList();
        int total = table.Sum(s => s.rarity);
        if (total == 0) return;
        int count = ScrapRandom.Next(currentLevel.minScrap, currentLevel.maxScrap + 1);
        for (int i = 0; i < count; i++)
        {
            int roll = ScrapRandom.Next(total);
            var pick = table.First(s => (roll -= s.rarity) < 0).spawnableItem;
            var node = insideAINodes[ScrapRandom.Next(insideAINodes.Length)].transform.position;
            var go = Instantiate(pick.spawnPrefab, node + new Vector3(0f, 0.5f, 0f), Quaternion.identity, spawnedScrapContainer);
            var grabbable = go.GetComponent<GrabbableObject>();
            if (grabbable != null)
            {
                grabbable.SetScrapValue(ScrapRandom.Next(pick.minValue, Mathf.Max(pick.minValue, pick.maxValue) + 1));
                spawnedScrap.Add(grabbable);
            }
            go.GetComponent<NetworkObject>()?.Spawn();
        }
    }

    /// <summary>Removes the items left lying on the moon (what the ship leaves behind): those in the
    /// scrap container and the props container that nobody holds.</summary>
    internal void DespawnLooseScrap()
    {
        var props = StartOfRound.Instance != null ? StartOfRound.Instance.propsContainer : null;
        foreach (var container in new[] { spawnedScrapContainer, props })
        {
            if (container == null) continue;
            foreach (var item in container.GetComponentsInChildren<GrabbableObject>(true))
                if (item.playerHeldBy == null)
                {
                    spawnedScrap.Remove(item);
                    Destroy(item.gameObject);
                }
        }
    }
}
