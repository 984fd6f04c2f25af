// Stand-in for DunGen (the dungeon generator): src/ names the namespace in two usings
// (TerminalPatch, AssassinAI) and uses nothing from it, so it only has to exist.
namespace DunGen
{
    internal static class NamespacePlaceholder { }
}
