/*
 * Replaces the melee verb choice for pawns whose primary equipment def is a SlayerWeaponBase. At
 * startup the static constructor applies every Harmony patch in the assembly, including this
 * prefix on Pawn_MeleeVerbs.ChooseMeleeVerb. For any other pawn the prefix returns true and the
 * original method runs. For slayer weapons it picks only among SWB_Verb_MeleeAttack verbs, sets
 * the choice through reflection, and returns false so the original is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;


namespace SlayerWeaponBase
{
    [StaticConstructorOnStartup]
    [HarmonyPatch(typeof(Pawn_MeleeVerbs))]
    [HarmonyPatch("ChooseMeleeVerb")]
    static class Pawn_MeleeVerbs_Patch
    {
        static Pawn_MeleeVerbs_Patch()
        {
            Harmony harmony = new Harmony("com.github.harmony.rimworld.mod.SlayerWeaponBase");
            harmony.PatchAll(Assembly.GetExecutingAssembly());
        }

        static readonly System.Type[] m_SetCurMeleeVerbParamTypes = new System.Type[] { typeof(Verb) };
        static readonly MethodInfo m_SetCurMeleeVerbMethod = AccessTools.Method(typeof(Pawn_MeleeVerbs), "SetCurMeleeVerb", m_SetCurMeleeVerbParamTypes);

        /// <summary>
        /// These argument arrays are reused on every call. m_Null keeps its single element null,
        /// while m_Verb's element is overwritten with each new choice.
        /// </summary>
        static readonly object[] m_Null = new object[1];
        static readonly object[] m_Verb = new object[1];

        static bool Prefix(Pawn_MeleeVerbs __instance)
        {
            // SlayerWeaponを確認
            bool is_SlayerWeapon = false;
            Traverse trav = Traverse.Create(__instance);
            Pawn pawn = trav.Field("pawn").GetValue<Pawn>();
            if (pawn.equipment != null && pawn.equipment.Primary != null)
            {
                SlayerWeaponBase thingdef = pawn.equipment.Primary.def as SlayerWeaponBase;
                is_SlayerWeapon = !object.Equals(null, thingdef);
            }

            if (!is_SlayerWeapon) return true;

            // Only SWB_Verb_MeleeAttack verbs can be chosen. The deferred Where runs again when
            // RandomElementByWeight enumerates it.
            IEnumerable<VerbEntry> available = __instance.GetUpdatedAvailableVerbsList().Where(x => x.verb is SWB_Verb_MeleeAttack);
            if (available.IsEmpty())
            {
                Log.ErrorOnce(string.Format("{0} has no available melee attack", pawn), 1664289);
                m_SetCurMeleeVerbMethod.Invoke(__instance, m_Null);
            }
            else
            {
                // This is a weighted pick: with SelectionWeight values 1 and 3, the second verb is
                // chosen about three times in four.
                m_Verb[0] = available.RandomElementByWeight(ve => ve.SelectionWeight).verb;
                m_SetCurMeleeVerbMethod.Invoke(__instance, m_Verb);
            }
            return false;

        }
    }
}
