/*
 * Runs a melee strike for a weapon whose def is a SlayerWeaponBase, and falls back to the base
 * verb when the weapon or its def doesn't fit. The first call builds and caches the required
 * traits, secondary skills and slayer ratios. Each call then picks slayer or normal mode and uses
 * a counter to let some calls strike while the rest wait. It scales the tool's power against
 * matching targets, rolls for a hit, dodge or miss, and puts the power back. Special-move hooks
 * run before evaluation, before damage and before the end.
 */
using System.Collections.Generic;
using HarmonyLib;
using Verse;
using Verse.Sound;
using RimWorld;
using UnityEngine;

namespace SlayerWeaponBase
{
    public class SWB_Verb_MeleeAttack : SWB_Verb_MeleeAttackBase
    {
        /// <summary>
        /// Returns true only when a strike lands; waiting calls, dodges and misses return false.
        /// The BEFORE_EVAL hook runs on every call that gets past the equipment checks. BEFORE_DAM
        /// and BEFORE_END run only on calls that actually strike.
        /// </summary>
        protected override bool TryCastShot()
        {
            Pawn casterPawn = base.CasterPawn;
            if (casterPawn.stances.FullBodyBusy)
            {
                return false;
            }

            Thing thing = currentTarget.Thing;
            if (casterPawn.equipment.Primary == null)
                return false;

            if (ownerEquipment == null)
            {
                return base.TryCastShot();
            }

            SlayerWeaponBase slayerWeaponBase = ownerEquipment.def as SlayerWeaponBase;

            if (slayerWeaponBase == null)
            {
                Log.Warning("SlayerMeleeWeaponBase property get method is missing... so call default method!");
                return base.TryCastShot();
            }
            List<SlayerSpecialMove> specialMoves = slayerWeaponBase.ml_specialMoves;
            SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationML.BEFORE_EVAL, specialMoves);

            bool isNormal = false;
            List<TraitSet> traits = null;
            List<SecondarySkill> secondSkills = null;
            Thing target; bool getHunt; float backupPower; bool isHit; SoundDef soundDef; Pawn p;

            // The cached lists are built once per verb instance, guarded by m_InitConfigured, so
            // later calls reuse them instead of reading the def's lists again.
            if (m_InitConfigured)
            {
                traits = m_Traits;
                secondSkills = m_SecondarySkills;
            }
            else
            {
                List<TraitInfo> traitInfos = slayerWeaponBase.ml_traitInfos;
                if (traitInfos == null)
                    traitInfos = new List<TraitInfo>();

                if (slayerWeaponBase.ml_traitAliases != null)
                {
                    SlayerWeaponBase.AddTraitInfoByAlias(ref traitInfos, slayerWeaponBase.ml_traitAliases.ToArray());
                }

                traits = new List<TraitSet>();
                // Entries whose TraitDef lookup yields null are dropped, so they set no
                // requirement.
                foreach (TraitInfo traitInfo in traitInfos)
                {
                    TraitSet traitSet = new TraitSet();
                    traitSet.traitDef = TraitDef.Named(traitInfo.traitDefName);
                    traitSet.degree = traitInfo.degree;
                    if (traitSet.traitDef != null)
                        traits.Add(traitSet);
                }
                m_Traits = traits;

                Utility.AddDebug("ここまで大丈夫だよ！！＠１");

                secondSkills = slayerWeaponBase.ml_secondarySkills;
                if (secondSkills == null)
                    secondSkills = new List<SecondarySkill>();
                m_SecondarySkills = secondSkills;

                SetCooldown(slayerWeaponBase, 0.1f);

                Utility.AddDebug("ここまで大丈夫だよ！！＠２");

                m_Slayers = new Dictionary<string, float>();
                List<SlayerProperty> slayerProps = slayerWeaponBase.ml_slayerProps;
                if (slayerProps != null)
                {
                    // A null targetDefName ends the scan, so later entries are ignored; a repeated
                    // name keeps the last ratio.
                    foreach (SlayerProperty slayer in slayerProps)
                    {
                        if (object.Equals(null, slayer.targetDefName))
                            break;
                        m_Slayers[slayer.targetDefName] = slayer.slayerRatio;
                    }
                }
                m_InitConfigured = true;
            }

            // Unlike the cached lists, these are re-read from the def on every call, and the ratio
            // is truncated to an int.
            m_skillBonusRatio = (int)slayerWeaponBase.ml_skillBonusRatio;
            m_ColonistOnly = slayerWeaponBase.ml_colonistOnly;

            // Slayer mode needs every configured trait: the first entry for which HasTrait fails
            // switches the call to normal mode. With no configured traits nothing is set, so every
            // pawn qualifies.
            foreach (TraitSet traitSet in traits)
            {
                Trait trait = casterPawn.story.traits.GetTrait(traitSet.traitDef);
                Utility.AddDebug("trait={0}", trait);
                if (trait != null)
                    Utility.AddDebug("defName={0}, degree={1}", trait.def.defName, trait.Degree);
                if (!HasTrait(trait, traitSet.degree))
                {
                    isNormal = true;
                    break;
                }
            }
            Utility.AddDebug("isNormal={0}", isNormal);

            if (!isNormal)
            {
                if (m_ColonistOnly)
                {
                    if (!casterPawn.IsColonist)
                        isNormal = true;
                }
            }
            m_AddAttackNum = isNormal ? 0 : slayerWeaponBase.ml_addAttackNum;
            Utility.AddDebug("ここまで大丈夫だよ！！＠３");
            if (!isNormal)
            {
                // Ratios outside 1 to 20 turn the skill bonus off. Example: melee 12 plus a
                // secondary skill at level 10 with ratio 0.5 gives 12 + 5 = 17, and a bonus ratio
                // of 5 adds 17 / 5 = 3 extra attacks by integer division.
                if (m_skillBonusRatio >= 1 && m_skillBonusRatio <= 20)
                {
                    SkillRecord meleeSkillLevel = casterPawn.skills.GetSkill(SkillDefOf.Melee);
                    if (!object.Equals(null, meleeSkillLevel))
                    {
                        int rawSkillLevel = meleeSkillLevel.Level;

                        foreach (SecondarySkill secondarySkill in secondSkills)
                        {
                            SkillRecord skillRecord = casterPawn.skills.GetSkill(secondarySkill.skill);
                            if (skillRecord == null)
                                continue;
                            // Each weighted secondary level is truncated on its own before it is
                            // added.
                            rawSkillLevel += (int)(skillRecord.Level * secondarySkill.ratio);
                        }

                        m_AddAttackNum += rawSkillLevel / m_skillBonusRatio;
                    }
                }
            }
            Utility.AddDebug("ここまで大丈夫だよ！！＠４");
            target = thing;
            // The cooldown is split into 0.1 slots, so a 2.0 cooldown gives 20, and slayer mode
            // adds its extra attacks on top.
            float cooldown = GetCooldownDefault();
            int baseNum = (int)(cooldown / 0.1f);
            if (!isNormal)
                baseNum += m_AddAttackNum;

            // Each call advances m_AttackCount. After the increment below, the first
            // m_AddAttackNum calls strike and the rest wait until the count passes the maximum and
            // ResetCount runs. Example, counting from zero: 2 extra attacks and a 2.0 cooldown
            // give a maximum of 22. Calls one to three strike, calls four to 22 wait, and call 23
            // resets.
            m_AttackCountMax = baseNum;
            m_AddAttackNum++;
            m_AttackCount++;
            if (m_AttackCount > m_AddAttackNum)
            {
                Utility.AddDebug(string.Format("{0}、あなたは今待ち時間なので攻撃しちゃだめ。m_AttackCount={1}, m_AddAttackNum={2}, m_AttackCountMax={3}", casterPawn.Name, m_AttackCount, m_AddAttackNum, m_AttackCountMax));
                if (m_AttackCount > m_AttackCountMax)
                {
                    ResetCount();
                }
                return false;
            }
            // Every multiplication below also sets getHunt, and getHunt is what later tells the
            // method to restore the tool's power.
            getHunt = !isNormal && m_Slayers.ContainsKey(target.def.defName);

            // tool.power is changed in place for this strike and set back from backupPower after
            // the damage.
            backupPower = tool.power;
            if (!isNormal)
            {

                if (getHunt)
                {
                    tool.power *= m_Slayers[target.def.defName];
                }

                // Race ratios stack with the def-name ratio and with each other, e.g. a def ratio
                // of 2 and a humanlike ratio of 1.5 give three times the power.
                if (target.def.race != null)
                {
                    if (m_Slayers.ContainsKey(RACE_HUMANLIKE) && target.def.race.Humanlike)
                    {
                        tool.power *= m_Slayers[RACE_HUMANLIKE];
                        getHunt = true;
                    }
                    if (m_Slayers.ContainsKey(RACE_ANIMAL) && target.def.race.Animal)
                    {
                        tool.power *= m_Slayers[RACE_ANIMAL];
                        getHunt = true;
                    }
                    if (m_Slayers.ContainsKey(RACE_MECHANOID) && target.def.race.IsMechanoid)
                    {
                        tool.power *= m_Slayers[RACE_MECHANOID];
                        getHunt = true;
                    }
                    if (m_Slayers.ContainsKey(RACE_INSECTOID) && target.def.race.FleshType == FleshTypeDefOf.Insectoid)
                    {
                        tool.power *= m_Slayers[RACE_INSECTOID];
                        getHunt = true;
                    }
                }
            }
            // A target out of melee position is only logged; the strike still goes ahead.
            if (!CanHitTarget(target))
            {
                Log.Warning(casterPawn + " meleed " + target + " from out of melee position.");
            }
            casterPawn.rotationTracker.Face(target.DrawPos);
            Utility.AddDebug("ここまで大丈夫だよ！！＠５");
            // Against targets that aren't immobile, the pawn gains 250 melee experience plus each
            // secondary skill's lernValue.
            if (!IsTargetImmobile(currentTarget) && casterPawn.skills != null)
            {
                casterPawn.skills.Learn(SkillDefOf.Melee, 250f, false);
                foreach (SecondarySkill secondarySkill in secondSkills)
                {
                    casterPawn.skills.Learn(secondarySkill.skill, secondarySkill.lernValue, false);
                }
            }
            Utility.AddDebug("ここまで大丈夫だよ！！＠６");
            SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationML.BEFORE_DAM, specialMoves);

            // A hit needs two rolls: the first must fall under the non-miss chance and the second
            // above the dodge chance.
            if (Rand.Value < GetNonMissChance(target))
            {
                if (Rand.Value > GetDodgeChance(target))
                {
                    BattleLogEntry_MeleeCombat battleLogEntry_MeleeCombat = base.CreateCombatLog(RulePackDefOf.Combat_Hit);
                    isHit = true;
                    ApplyMeleeDamageToTarget(currentTarget).InsertIntoLog(battleLogEntry_MeleeCombat);
                    // Buildings use the building hit sound; every other hit target uses the pawn
                    // hit sound.
                    if (target.def.category == ThingCategory.Building)
                    {
                        soundDef = this.SoundHitBuilding();
                    }
                    else
                    {
                        soundDef = SoundHitPawn();
                    }
                }
                else
                {
                    isHit = false;

                    soundDef = SoundMiss();
                    MoteMaker.ThrowText(target.DrawPos, target.Map, "TextMote_Dodge".Translate(), 1.9f);
                    base.CreateCombatLog(RulePackDefOf.Combat_Dodge);
                }
            }
            else
            {
                isHit = false;

                soundDef = SoundMiss();
                base.CreateCombatLog(RulePackDefOf.Combat_Miss);
            }
            // The chosen sound plays at the target's cell for every outcome.
            soundDef.PlayOneShot(new TargetInfo(target.Position, casterPawn.Map));

            casterPawn.Drawer.Notify_MeleeAttackOn(target);

            p = target as Pawn;
            // A living pawn target is staggered for 95 ticks whatever the outcome. It records the
            // caster as its melee threat unless both pawns are social fighting.
            if (p != null && !p.Dead)
            {
                p.stances.StaggerFor(95);
                if (casterPawn.MentalStateDef != MentalStateDefOf.SocialFighting || p.MentalStateDef != MentalStateDefOf.SocialFighting)
                {
                    p.mindState.meleeThreat = casterPawn;
                    p.mindState.lastMeleeThreatHarmTick = Find.TickManager.TicksGame;
                }
            }
            casterPawn.rotationTracker.FaceCell(target.Position);
            if (casterPawn.caller != null)
            {
                casterPawn.caller.Notify_DidMeleeAttack();
            }

            // The power goes back to the saved value before the end hook, so the next strike
            // starts unscaled.
            if (getHunt)
            {
                tool.power = backupPower;
            }

            SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationML.BEFORE_END, specialMoves);

            return isHit;
        }
    }
}
