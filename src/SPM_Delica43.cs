/*
 * A special move that raises the attacker's food level when it is invoked for a melee attack on a
 * pawn that matches the move's args. It reports BEFORE_END for melee and NONE for ranged, and its
 * ranged overload does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace SlayerWeaponBase
{
    /// <summary>
    /// DELICA43
    /// </summary>
    public class SPM_Delica43 : SpecialMoveBase
    {
        public override SpecialMoveLocationML GetLocationML { get { return SpecialMoveLocationML.BEFORE_END; } }
        public override SpecialMoveLocationRG GetLocationRG { get { return SpecialMoveLocationRG.NONE; } }

        public override void DoSpecialMove(SWB_Verb_MeleeAttack melee, List<string> args)
        {
            Pawn caster = melee.CasterPawn;
            if (caster == null) return;
            LocalTargetInfo target = melee.CurrentTarget;
            if (target == null) return;
            Pawn targetPawn = target.Thing as Pawn;
            if (targetPawn == null) return;

            // With no args, every pawn target matches. Otherwise each arg may name the target's
            // def or one of the RACE_ categories inherited from SpecialMoveBase.
            bool isMatch = args == null || args.IsEmpty();
            if (!isMatch)
            {
                foreach (string arg in args)
                {
                    if (arg == targetPawn.def.defName)
                    {
                        isMatch = true;
                        break;
                    }
                    // If an arg misses the def name and the target has no RaceProps, the loop
                    // stops, so later args are not checked against the def name either.
                    if(targetPawn.RaceProps == null)
                    {
                        // RaceProps取得不能
                        break;
                    }
                    if(arg == RACE_HUMANLIKE && targetPawn.RaceProps.Humanlike)
                    {
                        isMatch = true;
                        break;
                    }
                    if (arg == RACE_ANIMAL && targetPawn.RaceProps.Animal)
                    {
                        isMatch = true;
                        break;
                    }
                    if (arg == RACE_MECHANOID && targetPawn.RaceProps.IsMechanoid)
                    {
                        isMatch = true;
                        break;
                    }
                    if (arg == RACE_INSECTOID && targetPawn.RaceProps.FleshType == FleshTypeDefOf.Insectoid)
                    {
                        isMatch = true;
                        break;
                    }

                }
            }

            // A match adds 0.05 food, clamped to MaxLevel: at a CurLevel of 0.98 and a MaxLevel of
            // 1.0, the result is 1.0 rather than 1.03.
            if(isMatch)
            {

                // 空腹値アップ
                caster.needs.food.CurLevel = Math.Min(caster.needs.food.MaxLevel, caster.needs.food.CurLevel + 0.05f);

            }
        }
        
        public override void DoSpecialMove(SWB_Verb_RangedAttack range, List<string> args)
        {
            // Do Nothing
        }
    }
}
