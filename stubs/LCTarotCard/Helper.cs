// Stand-in for the LCTarotCard plug-in's Helper (LCTarrotCard.Util): the current level's AI nodes.
using UnityEngine;

namespace LCTarrotCard.Util
{
    public static class Helper
    {
        public static GameObject[] GetAllInsideAINodes() => RoundManager.Instance.insideAINodes;

        public static GameObject[] GetAllOutsideAINodes() => RoundManager.Instance.outsideAINodes;
    }
}
