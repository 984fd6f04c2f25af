/*
 * Checks SpawnRarity's per-planet rarities. A constructor default is combined with eleven values
 * set in a fixed planet order, and -1 falls back to that default. The tests also cover copying and
 * scaling those values and adding the item to a level's scrap list.
 */
using LCGarriDor.Bep;
using LCGarriDor.Utils;
using UnityEngine;
using Xunit;

namespace LCGarriDor.Tests;

public class SpawnRarityTests
{
    private static readonly Item Item = ScriptableObject.CreateInstance<Item>();

    private static SelectableLevel Level(int id) => new() { levelID = id };

    [Fact]
    public void OwnValuesAndDefault()
    {
        // The default here is 40. The asserts below show the third, fourth, ninth and eleventh
        // values belong to Vow, March, Titan and Embrion. Experimentation's -1 and planets outside
        // the eleven both resolve to 40.
        var rarity = new SpawnRarity(40, Item);
        rarity.SetValues(-1, -1, 15, 35, 20, -1, -1, -1, 60, 50, 25);

        Assert.Equal(40, rarity.GetSpawnableItemForPlanet(Planet.EXPERIMENTATION).rarity);
        Assert.Equal(15, rarity.GetSpawnableItemForPlanet(Planet.VOW).rarity);
        Assert.Equal(35, rarity.GetSpawnableItemForPlanet(Planet.MARCH).rarity);
        Assert.Equal(60, rarity.GetSpawnableItemForPlanet(Planet.TITAN).rarity);
        Assert.Equal(25, rarity.GetSpawnableItemForPlanet(Planet.EMBRION).rarity);
        Assert.Equal(40, rarity.GetSpawnableItemForPlanet(Planet.GORDION).rarity);
        Assert.Equal(40, rarity.GetSpawnableItemForPlanet(Planet.LIQUIDATION).rarity);
        Assert.Same(Item, rarity.GetSpawnableItemForPlanet(Planet.VOW).spawnableItem);
    }

    [Fact]
    public void CopyTakesTheValuesAtTheCallAndMultiplyKeepsMinusOne()
    {
        var source = new SpawnRarity(15, Item);
        source.SetValues(10, -1, 15, 20, 15, -1, 20, 25, 35, 35, 25);
        var copy = new SpawnRarity(5, Item);
        // The copy's own default is 5. Titan's 35 is doubled to 70. Assurance's -1 survives
        // Multiply and resolves to 5, not 10. Resetting the source afterwards does not reach the
        // copy.
        copy.CopyRaritiesFrom(source);
        copy.Multiply(2f);
        source.SetValues(1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);

        Assert.Equal(70, copy.GetSpawnableItemForPlanet(Planet.TITAN).rarity);
        Assert.Equal(5, copy.GetSpawnableItemForPlanet(Planet.ASSURANCE).rarity);
        Assert.Equal(1, source.GetSpawnableItemForPlanet(Planet.TITAN).rarity);
    }

    [Fact]
    public void ApplyAddsTheItemOncePerLevel()
    {
        var rarity = new SpawnRarity(9, Item);
        rarity.SetValues(-1, 10, -1, 15, -1, 13, 22, 25, 30, 33, 40);
        var offense = Level((int)Planet.OFFENSE);
        var outside = Level(20);

        // Applying twice to Offense must still leave a single entry, with the eighth value, 25.
        // Level id 20 is outside the planets set, so it gets the default 9.
        rarity.ApplySpawnRarity(offense);
        rarity.ApplySpawnRarity(offense);
        rarity.ApplySpawnRarity(outside);

        var entry = Assert.Single(offense.spawnableScrap);
        Assert.Equal(25, entry.rarity);
        Assert.Equal(9, Assert.Single(outside.spawnableScrap).rarity);
    }
}
