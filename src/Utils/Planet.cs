/*
 * Lists planet identifiers whose underlying values run from 0 for EXPERIMENTATION to 12 for
 * EMBRION.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace LCGarriDor.Utils
{
    public enum Planet
    {
        EXPERIMENTATION,
        ASSURANCE,
        VOW,
        GORDION,
        MARCH,
        ADAMANCE,
        REND,
        DINE,
        OFFENSE,
        TITAN,
        ARTIFICE,
        LIQUIDATION,
        EMBRION
    }
}
