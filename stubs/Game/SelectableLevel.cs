// Stand-in for the host game's level data (Assembly-CSharp): SelectableLevel, SpawnableItemWithRarity
// and LevelAmbienceLibrary, plain data the session fills and RoundManager reads.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

public class SelectableLevel : ScriptableObject
{
    public int levelID;
    public string PlanetName = "";
    public List<SpawnableItemWithRarity> spawnableScrap = new();
    public int minScrap = 3;
    public int maxScrap = 6;
    public bool spawnEnemiesAndScrap = true;
    public VideoClip videoReel;
    public LevelAmbienceLibrary levelAmbienceLibrary;
}

[Serializable]
public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
}

public class LevelAmbienceLibrary : ScriptableObject
{
    public AudioClip[] insideAmbience = new AudioClip[0];
}
