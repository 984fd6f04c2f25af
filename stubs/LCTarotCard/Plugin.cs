// Stand-in for the LCTarotCard plug-in (LCTarotCard.dll): the plug-in class the Chainloader starts
// before LCGarriDor, which depends on it (GUID "LCTarotCard", version 1.2.0).
using BepInEx;

namespace LCTarrotCard
{
    [BepInPlugin("LCTarotCard", "LCTarotCard", "1.2.0")]
    public class TarotCardPlugin : BaseUnityPlugin { }
}
