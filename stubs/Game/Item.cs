// Stand-in for the host game's Item asset (a ScriptableObject): what an item is — its name, spawn
// prefab, value range, resting rotation and how it is held and used.
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public GameObject spawnPrefab;
    public int minValue;
    public int maxValue;
    public bool twoHanded;
    public bool holdButtonUse;
    public Vector3 restingRotation;
    public float verticalOffset;
    public string[] toolTips;
}
