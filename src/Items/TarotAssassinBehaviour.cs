using System;
using System.Collections.Generic;
using LCGarriDor.AssetLoader;
using LCTarrotCard.Items;
using UnityEngine;

namespace LCGarriDor.Items;

/// <summary>
/// The mod's tarot deck: draws from the assassin card table and shows the assassin back.
/// </summary>
public class TarotAssassinBehaviour : TarotDeckBaseBehaviour
{
    protected override Dictionary<Type, int> GetCardPool() => Assets.TarotAssassinCards;

    protected override Material GetCardBack() => Assets.TarotAssassinBack;
}
