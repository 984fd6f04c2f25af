using System.Collections.Generic;
using System.Linq;
using LCGarriDor.Utils;

namespace LCGarriDor.Bep;

/// <summary>
/// An item's spawn rarity per moon. Each of the eleven moons with scrap holds its own value or -1;
/// a -1 moon, like any level outside the eleven, takes the default rarity.
/// </summary>
public class SpawnRarity
{
    /// <summary>
    /// The moons SetValues fills, in its parameter order: the Planet enum without GORDION and
    /// LIQUIDATION. A Planet's value is the game's level id.
    /// </summary>
    private static readonly Planet[] Moons =
    [
        Planet.EXPERIMENTATION, Planet.ASSURANCE, Planet.VOW, Planet.MARCH, Planet.ADAMANCE, Planet.REND,
        Planet.DINE, Planet.OFFENSE, Planet.TITAN, Planet.ARTIFICE, Planet.EMBRION
    ];

    private readonly int defaultRarity;
    private readonly Item item;
    private readonly int[] values = Enumerable.Repeat(-1, Moons.Length).ToArray();

    public SpawnRarity(int defaultRarity, Item item)
    {
        this.defaultRarity = defaultRarity;
        this.item = item;
    }

    public void SetValues(int experimentation, int assurance, int vow, int march, int adamance, int rend, int dine,
        int offense, int titan, int artifice, int embrion)
    {
        int[] set = [experimentation, assurance, vow, march, adamance, rend, dine, offense, titan, artifice, embrion];
        set.CopyTo(values, 0);
    }

    public void CopyRaritiesFrom(SpawnRarity other) => other.values.CopyTo(values, 0);

    public void Multiply(float factor)
    {
        for (int i = 0; i < values.Length; i++)
            if (values[i] != -1) values[i] = (int)(values[i] * factor);
    }

    /// <summary>
    /// Adds the item to the level's scrap with its rarity there; a level that already lists the
    /// item is left as it is.
    /// </summary>
    public void ApplySpawnRarity(SelectableLevel level)
    {
        if (level.spawnableScrap.Any(scrap => scrap.spawnableItem == item)) return;
        level.spawnableScrap.Add(new SpawnableItemWithRarity { spawnableItem = item, rarity = GetRarity(level.levelID) });
    }

    public SpawnableItemWithRarity GetSpawnableItemForPlanet(Planet planet) =>
        new() { spawnableItem = item, rarity = GetRarity((int)planet) };

    private int GetRarity(int levelId)
    {
        int index = System.Array.IndexOf(Moons, (Planet)levelId);
        return index >= 0 && values[index] != -1 ? values[index] : defaultRarity;
    }
}
