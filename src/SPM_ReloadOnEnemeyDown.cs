/*
 * A special move that acts for both melee and ranged attacks at BEFORE_END, but only when the
 * current target pawn is destroyed, dead or downed. It then writes the verb's m_AttackCount and
 * shows floating text beside the caster.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace SlayerWeaponBase
{
    /// <summary>
    /// RELOAD_ON_ENEMY_DOWN（リロード数加算）
    /// </summary>
    public class SPM_ReloadOnEnemeyDown : SpecialMoveBase
    {
        public override SpecialMoveLocationML GetLocationML { get { return SpecialMoveLocationML.BEFORE_END; } }
        public override SpecialMoveLocationRG GetLocationRG { get { return SpecialMoveLocationRG.BEFORE_END; } }

        public override void DoSpecialMove(SWB_Verb_MeleeAttack melee, List<string> args)
        {
            Pawn caster = melee.CasterPawn;
            if (caster == null) return;
            string showStr = "+Reload";
            // Only the first arg is used, and any further args are ignored.
            if (!args.NullOrEmpty())
            {
                showStr = args.First();
            }
            LocalTargetInfo target = melee.CurrentTarget;
            if (target == null) return;
            Pawn targetPawn = target.Thing as Pawn;
            if (targetPawn == null) return;
            // A target that was already downed also counts, so the effect fires on every attack
            // against a downed pawn.
            if(targetPawn.Destroyed || targetPawn.Dead || targetPawn.Downed)
            {
                // The melee overload resets m_AttackCount to 0, while the ranged overload sets it
                // to m_AddAttackNum.
                melee.m_AttackCount = 0;
                Utility.ShowEmote(caster, showStr);
            }
        }

        public override void DoSpecialMove(SWB_Verb_RangedAttack range, List<string> args)
        {
            Pawn caster = range.CasterPawn;
            if (caster == null) return;
            string showStr = "+Reload";
            if(!args.NullOrEmpty())
            {
                showStr = args.First();
            }

            LocalTargetInfo target = range.CurrentTarget;
            if (target == null) return;
            Pawn targetPawn = target.Thing as Pawn;
            if (targetPawn == null) return;
            if (targetPawn.Destroyed || targetPawn.Dead || targetPawn.Downed)
            {
                range.m_AttackCount = range.m_AddAttackNum;
                Utility.ShowEmote(caster, showStr);
            }
        }
    }

}
