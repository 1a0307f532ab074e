/*
 * Names the hook points where special moves run, melee and ranged apart, with value ranges that
 * never overlap.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using UnityEngine;
using Verse.Sound;
using System.Reflection.Emit;

namespace SlayerWeaponBase
{
    public enum SpecialMoveLocationML
    {
        NONE = 0,
        BEFORE_EVAL = 1,
        BEFORE_DAM = 101,
        BEFORE_END = 201
    }
    public enum SpecialMoveLocationRG
    {
        NONE = 1000,
        BEFORE_EVAL = 1001,
        BEFORE_DAM = 1101,
        BEFORE_END = 1201
    }
}
