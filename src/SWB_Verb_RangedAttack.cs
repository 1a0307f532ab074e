/*
 * Fires a projectile for a ranged weapon whose def is a SlayerWeaponBase, and falls back to the
 * base verb when the def isn't one. The first call caches traits, secondary skills and slayer
 * ratios, records any cooldown stat and the def's burst size, then sets that stat to 0.1 and the
 * burst and warmup to zero. From then on this method meters the shots itself. Each call picks
 * slayer or normal mode and counts down a slot counter that restarts when the caster moves. It
 * scales a cloned projectile def's damage for matching targets and launches along a forced-miss,
 * wild, cover or direct path.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;
using Verse.Sound;
using UnityEngine;

namespace SlayerWeaponBase
{
    public class SWB_Verb_RangedAttack : SWB_Verb_RangedAttackBase
    {
        /// <summary>
        /// Returns true whenever a projectile is launched and false for aborts and waiting slots.
        /// The BEFORE_EVAL hook runs before the map, projectile and line-of-sight checks, so it
        /// also runs on calls that end up not firing.
        /// </summary>
        protected override bool TryCastShotImpl()
        {
            Pawn casterPawn = base.CasterPawn;
            if (casterPawn.equipment.Primary == null)
                return false;
            SlayerWeaponBase slayerWeaponBase = this.ownerEquipment.def as SlayerWeaponBase;

            if (slayerWeaponBase == null)
            {
                Log.Warning("SlayerRangedWeaponBase property get method is missing... so call default method!");
                return base.TryCastShotImpl();
            }

            List<SlayerSpecialMove> specialMoves = slayerWeaponBase.rg_specialMoves;
            SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationRG.BEFORE_EVAL, specialMoves);
            if (currentTarget.HasThing && currentTarget.Thing.Map != caster.Map)
            {
                return false;
            }

            ThingDef projectile = Projectile;
            if (projectile == null)
            {
                return false;
            }

            ShootLine shootLine;
            bool hasLineOfSight = base.TryFindShootLineFromTo(caster.Position, currentTarget, out shootLine);
            // Without line of sight the call stops only when the verb is set to stop bursts in
            // that case; otherwise it goes on with the line found.
            if (verbProps.stopBurstWithoutLos && !hasLineOfSight)
            {
                return false;
            }

            if (casterPawn.equipment.Primary == null)
                return false;

            m_skillBonusRatio = (int)slayerWeaponBase.rg_skillBonusRatio;
            m_ColonistOnly = slayerWeaponBase.rg_colonistOnly;

            bool isNormal = false;
            List<TraitSet> traits = null;
            List<SecondarySkill> secondSkills = null;
            Thing thing; int skillBonusNum; float power, cooldown; bool getHunt;

            if (m_InitConfigured)
            {
                traits = m_Traits;
                secondSkills = m_SecondarySkills;
            }
            else
            {
                List<TraitInfo> traitInfos = slayerWeaponBase.rg_traitInfos;
                if (traitInfos == null)
                    traitInfos = new List<TraitInfo>();

                if (slayerWeaponBase.rg_traitAliases != null)
                {
                    SlayerWeaponBase.AddTraitInfoByAlias(ref traitInfos, slayerWeaponBase.rg_traitAliases.ToArray());
                }

                traits = new List<TraitSet>();
                foreach (TraitInfo traitInfo in traitInfos)
                {
                    TraitSet traitSet = new TraitSet();
                    traitSet.traitDef = TraitDef.Named(traitInfo.traitDefName);
                    traitSet.degree = traitInfo.degree;
                    if (traitSet.traitDef != null)
                        traits.Add(traitSet);
                }
                m_Traits = traits;

                secondSkills = slayerWeaponBase.rg_secondarySkills;
                if (secondSkills == null)
                    secondSkills = new List<SecondarySkill>();
                m_SecondarySkills = secondSkills;

                m_Slayers = new Dictionary<string, float>();
                List<SlayerProperty> slayerProps = slayerWeaponBase.rg_slayerProps;
                if (slayerProps != null)
                {
                    foreach (SlayerProperty slayer in slayerProps)
                    {
                        if (object.Equals(null, slayer.targetDefName))
                            break;
                        m_Slayers[slayer.targetDefName] = slayer.slayerRatio;
                    }
                }
                // The stat entry belongs to the equipment's def, which every item of that def
                // shares, so the overwrite reaches all of them; SetCooldownDefault keeps the value
                // found.
                ThingDef casterDef = casterPawn.equipment.Primary.def;
                for (int i = 0; i < casterDef.statBases.Count; i++)
                {
                    if (casterDef.statBases[i].stat.defName == PROP_BASE_RGW_COOLDOWN)
                    {
                        SetCooldownDefault(casterDef.statBases[i].value);
                        casterDef.statBases[i].value = 0.1f;
                    }
                }
                // Recorded after the stat, so the tools' times stand in only without a cooldown stat.
                SetCooldown(slayerWeaponBase, 0.1f);
                // The def burst is stored minus its first shot, once per def, and then turned off,
                // with warmup cleared, so extra shots come only from the slot counter. Example: a
                // burst of 3 stores 2, and a burst of 0 stores 0.
                if (!m_BurstShotCountDefaults.ContainsKey(slayerWeaponBase.defName))
                    m_BurstShotCountDefaults[slayerWeaponBase.defName] = System.Math.Max(0, verbProps.burstShotCount - 1);
                // Later calls read the stored value per def, since the burst count on verbProps is
                // zeroed just below.
                m_BurstShotCountDefault = m_BurstShotCountDefaults[slayerWeaponBase.defName];
                verbProps.burstShotCount = 0;
                verbProps.warmupTime = 0f;
                m_InitConfigured = true;
            }

            m_skillBonusRatio = (int)slayerWeaponBase.rg_skillBonusRatio;
            m_ColonistOnly = slayerWeaponBase.rg_colonistOnly;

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

            thing = currentTarget.Thing;

            Utility.AddDebug("ここまで大丈夫だよ！！＠１");

            // The skill bonus is worked out in both modes but only used in slayer mode. Example:
            // shooting 10, no secondary skills and a bonus ratio of 5 give 2.
            skillBonusNum = 0;
            if (m_skillBonusRatio >= 1 && m_skillBonusRatio <= 20)
            {
                SkillRecord shootingSkillLevel = casterPawn.skills.GetSkill(SkillDefOf.Shooting);
                if (shootingSkillLevel != null)
                {
                    int rawSkillLevel = shootingSkillLevel.Level;

                    foreach (SecondarySkill secondarySkill in secondSkills)
                    {
                        SkillRecord skillRecord = casterPawn.skills.GetSkill(secondarySkill.skill);
                        if (skillRecord == null)
                            continue;
                        rawSkillLevel += (int)(skillRecord.Level * secondarySkill.ratio);
                    }

                    skillBonusNum += rawSkillLevel / m_skillBonusRatio;
                }
            }

            // Example: 1 extra attack, a skill bonus of 2 and a stored burst of 2 give 5 in slayer
            // mode; normal mode gives 0.
            m_AddAttackNum = isNormal ? 0 : slayerWeaponBase.rg_addAttackNum + skillBonusNum + m_BurstShotCountDefault;

            Utility.AddDebug("ここまで大丈夫だよ！！＠２");

            // Normal mode's cycle is the cooldown slots plus the stored burst; slayer mode's is
            // the slots plus all extra shots. Example: a 2.0 cooldown and a stored burst of 2 give
            // 22 in normal mode, and with 5 extra shots they give 25 in slayer mode.
            cooldown = GetCooldownDefault();
            int baseNum = (int)(cooldown / 0.1f);
            int attackCountMax = baseNum + m_BurstShotCountDefault;
            if (!isNormal)
                attackCountMax = baseNum + m_AddAttackNum;

            m_AttackCountMax = attackCountMax;
            m_AddAttackNum++;

            // Any change in the caster's x, y or z restarts the countdown at the maximum, so shots
            // come only after standing still through the waiting slots.
            CasterPos currentPos = m_PrevPos;
            int cpx = caster.Position.x;
            int cpy = caster.Position.y;
            int cpz = caster.Position.z;

            if (!(currentPos.x == cpx && currentPos.y == cpy) || !(currentPos.z == cpz))
            {
                m_AttackCount = m_AttackCountMax;
                m_PrevPos.x = cpx;
                m_PrevPos.y = cpy;
                m_PrevPos.z = cpz;
            }
            // A call fires only when the decremented count lies between 0 and m_AddAttackNum - 1,
            // and -1 restarts the cycle without firing. Example: with a maximum of 25 and 6 shots,
            // counts 24 to 6 wait, 5 to 0 fire, and -1 resets to 25.
            m_AttackCount--;
            if (m_AttackCount >= m_AddAttackNum)
            {
                return false;
            }
            if (m_AttackCount < 0)
            {
                m_AttackCount = m_AttackCountMax;
                return false;
            }
            getHunt = !isNormal && thing != null && m_Slayers.ContainsKey(thing.def.defName);

            // power is a plain multiplier that stays 1 in normal mode or with no match. Race
            // ratios stack with the def-name ratio, e.g. 2 and 1.5 give 3.
            power = 1f;
            if (!isNormal && thing != null)
            {
                if (getHunt)
                {
                    power *= m_Slayers[thing.def.defName];
                }

                if (thing.def.race != null)
                {
                    if (m_Slayers.ContainsKey(RACE_HUMANLIKE) && thing.def.race.Humanlike)
                    {
                        power *= m_Slayers[RACE_HUMANLIKE];
                        getHunt = true;
                    }
                    if (m_Slayers.ContainsKey(RACE_ANIMAL) && thing.def.race.Animal)
                    {
                        power *= m_Slayers[RACE_ANIMAL];
                        getHunt = true;
                    }
                    if (m_Slayers.ContainsKey(RACE_MECHANOID) && thing.def.race.IsMechanoid)
                    {
                        power *= m_Slayers[RACE_MECHANOID];
                        getHunt = true;
                    }
                    if (m_Slayers.ContainsKey(RACE_INSECTOID) && thing.def.race.FleshType == FleshTypeDefOf.Insectoid)
                    {
                        power *= m_Slayers[RACE_INSECTOID];
                        getHunt = true;
                    }
                }
            }
            Utility.AddDebug("ここまで大丈夫だよ！！＠３");

            // Only the secondary skills gain experience here, and only against targets that aren't
            // immobile.
            if (!IsTargetImmobile(currentTarget) && casterPawn.skills != null)
            {
                foreach (SecondarySkill secondarySkill in secondSkills)
                {
                    casterPawn.skills.Learn(secondarySkill.skill, secondarySkill.lernValue, false);
                }
            }
            Utility.AddDebug("ここまで大丈夫だよ！！＠４");

            if (ownerEquipment != null)
            {
                CompChangeableProjectile comp = ownerEquipment.GetComp<CompChangeableProjectile>();
                if (comp != null)
                {
                    comp.Notify_ProjectileLaunched();
                }
            }
            Thing launcher = caster;
            Thing equipmentSource = ownerEquipment;
            // When the caster is manned, the manning pawn becomes the launcher and the caster
            // becomes the equipment source.
            CompMannable compMannable = caster.TryGetComp<CompMannable>();
            if (compMannable != null && compMannable.ManningPawn != null)
            {
                launcher = compMannable.ManningPawn;
                equipmentSource = caster;
            }
            Vector3 drawPos = caster.DrawPos;

            // Damage is scaled on the def from GetClonedProjectileDef and truncated, e.g. a base
            // of 11 times 1.5 gives 16.
            ThingDef def = GetClonedProjectileDef(projectile);

            def.projectile.damageAmountBase = (int)(def.projectile.damageAmountBase * power);

            Projectile spawnedProjectile = (Projectile)GenSpawn.Spawn(def, shootLine.Source, caster.Map);

            // The damage hook runs after the projectile is spawned but before it is launched.
            SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationRG.BEFORE_DAM, specialMoves);

            spawnedProjectile.FreeIntercept = canFreeInterceptNow && !spawnedProjectile.def.projectile.flyOverhead;
            // The forced-miss radius grows with squared distance: under 9 there is none, under 25
            // half, under 49 80 percent, and beyond that the full radius. Example: a radius of 4
            // at squared distance 30 gives 3.2.
            if (verbProps.forcedMissRadius > 0.5f)
            {
                float distanceSquared = (currentTarget.Cell - caster.Position).LengthHorizontalSquared;
                float missRadius;
                if (distanceSquared < 9f)
                {
                    missRadius = 0f;
                }
                else
                {
                    if (distanceSquared < 25f)
                    {
                        missRadius = verbProps.forcedMissRadius * 0.5f;
                    }
                    else
                    {
                        if (distanceSquared < 49f)
                        {
                            missRadius = verbProps.forcedMissRadius * 0.8f;
                        }
                        else
                        {
                            missRadius = verbProps.forcedMissRadius * 1f;
                        }
                    }
                }
                if (missRadius > 0.5f)
                {
                    int numCellsInRadius = GenRadial.NumCellsInRadius(missRadius);
                    // Index 0 is the target cell itself, so it falls through to the accuracy
                    // rolls; any other index sends the shot to an offset cell.
                    int radialIndex = Rand.Range(0, numCellsInRadius);
                    if (radialIndex > 0)
                    {
                        if (DebugViewSettings.drawShooting)
                        {
                            MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToForRad", -1f);
                        }
                        IntVec3 missCell = currentTarget.Cell + GenRadial.RadialPattern[radialIndex];

                        if (currentTarget.HasThing)
                        {
                            spawnedProjectile.ThingToNeverIntercept = currentTarget.Thing;
                        }
                        if (!spawnedProjectile.def.projectile.flyOverhead)
                        {
                            spawnedProjectile.InterceptWalls = true;
                        }
                        spawnedProjectile.Launch(launcher, drawPos, missCell, equipmentSource, currentTarget.Thing);
                        SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationRG.BEFORE_END, specialMoves);
                        return true;
                    }
                }
            }
            ShotReport shotReport = ShotReport.HitReportFor(caster, this, currentTarget);
            // A wild shot goes to a changed destination and is set never to intercept the target
            // itself.
            if (Rand.Value > shotReport.ChanceToNotGoWild_IgnoringPosture)
            {
                if (DebugViewSettings.drawShooting)
                {
                    MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToWild", -1f);
                }
                shootLine.ChangeDestToMissWild();
                if (currentTarget.HasThing)
                {
                    spawnedProjectile.ThingToNeverIntercept = currentTarget.Thing;
                }
                if (!spawnedProjectile.def.projectile.flyOverhead)
                {
                    spawnedProjectile.InterceptWalls = true;
                }
                spawnedProjectile.Launch(launcher, drawPos, shootLine.Dest, equipmentSource, currentTarget.Thing);

                SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationRG.BEFORE_END, specialMoves);
                return true;
            }

            // Cover only catches shots at pawn targets; for any other target a failed roll still
            // goes on to the direct launch.
            if (Rand.Value > shotReport.ChanceToNotHitCover)
            {
                if (DebugViewSettings.drawShooting)
                {
                    MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToCover", -1f);
                }
                if (currentTarget.Thing != null && currentTarget.Thing.def.category == ThingCategory.Pawn)
                {
                    Thing randomCoverToMissInto = shotReport.GetRandomCoverToMissInto();
                    if (!spawnedProjectile.def.projectile.flyOverhead)
                    {
                        spawnedProjectile.InterceptWalls = true;
                    }
                    spawnedProjectile.Launch(launcher, drawPos, randomCoverToMissInto, equipmentSource, currentTarget.Thing);
                    SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationRG.BEFORE_END, specialMoves);
                    return true;
                }
            }
            if (DebugViewSettings.drawShooting)
            {
                MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToHit", -1f);
            }
            // A direct shot at a thing stops at walls on the way only when that thing fills its
            // cell fully; a shot at a bare cell always does.
            if (!spawnedProjectile.def.projectile.flyOverhead)
            {
                spawnedProjectile.InterceptWalls = (!currentTarget.HasThing || currentTarget.Thing.def.Fillage == FillCategory.Full);
            }
            // A thing target is launched at directly, while a bare cell uses the shoot line's
            // destination.
            if (currentTarget.Thing != null)
            {
                spawnedProjectile.Launch(launcher, drawPos, currentTarget, equipmentSource, currentTarget.Thing);
            }
            else
            {
                spawnedProjectile.Launch(launcher, drawPos, shootLine.Dest, equipmentSource, currentTarget.Thing);
            }
            SpecialMoveController.DoSpecialMove(this, SpecialMoveLocationRG.BEFORE_END, specialMoves);
            return true;
        }
    }
}
