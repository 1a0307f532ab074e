/*
 * An abstract shooting verb that gives subclasses per-caster attack counters and per-weapon-def
 * settings, and fires projectiles with its own accuracy logic. Per-pawn values are kept in
 * dictionaries keyed by CasterPawn, so one verb instance can track several shooters. Per-weapon
 * values are keyed by the owning equipment's def name. Static tables hold each def's burst count
 * and cooldown defaults for all instances. TryCastShot wraps TryCastShotImpl, which spawns the
 * projectile and picks a forced-miss cell, a wild miss, a cover hit or a direct shot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace SlayerWeaponBase
{
    public abstract class SWB_Verb_RangedAttackBase : Verb_Shoot
    {
        public const string PROP_BASE_RGW_COOLDOWN = "RangedWeapon_Cooldown";
        public const string ADD_ATTACK_NUM = "addAttackNum";
        public const string RACE_HUMANLIKE = "Humanlike";
        public const string RACE_ANIMAL = "Animal";
        public const string RACE_MECHANOID = "Mechanoid";
        public const string RACE_INSECTOID = "Insectoid";

        /// <summary>
        /// Instance copy of a burst shot count; this class only declares it and does not set it.
        /// </summary>
        public int m_BurstShotCountDefault;

        /// <summary>
        /// The stored burst per def name: the def's verb is shared and its burst is 0 after the
        /// first setup.
        /// </summary>
        [Unsaved]
        public static Dictionary<string, int> m_BurstShotCountDefaults = new Dictionary<string, int>();

        /// <summary>
        /// Read-only view of the base verb's protected currentTarget, for callers outside the verb
        /// hierarchy.
        /// </summary>
        public LocalTargetInfo CurrentTarget { get { return currentTarget; } }

        /// <summary>
        /// Plain instance settings with the defaults shown: a ratio of 10 and no colonist-only
        /// restriction.
        /// </summary>
        public int m_skillBonusRatio = 10;
        public bool m_ColonistOnly = false;

        /// <summary>
        /// Backing store for m_AttackCountMax, with one entry per caster pawn.
        /// </summary>
        private Dictionary<Pawn, int> _AttackCountMax = new Dictionary<Pawn, int>();
        /// <summary>
        /// Gets or sets the value for the current CasterPawn. With no caster it returns 0 and
        /// stores nothing. A pawn seen for the first time gets an entry of 0. Setting needs a
        /// non-null CasterPawn, because it is used as the dictionary key.
        /// </summary>
        public int m_AttackCountMax
        {
            get
            {
                if (CasterPawn == null)
                {
                    return 0;
                }
                if (!_AttackCountMax.ContainsKey(CasterPawn))
                {
                    _AttackCountMax[CasterPawn] = 0;
                }
                return _AttackCountMax[CasterPawn];
            }
            set
            {
                _AttackCountMax[CasterPawn] = value;
            }
        }

        /// <summary>
        /// Backing store for m_AttackCount, with one entry per caster pawn; ResetCount sets the
        /// current pawn's entry to 0.
        /// </summary>
        private Dictionary<Pawn, int> _AttackCount = new Dictionary<Pawn, int>();
        /// <summary>
        /// Same lazy per-pawn pattern as m_AttackCountMax: 0 with no caster, and a 0 entry added
        /// the first time a pawn is read.
        /// </summary>
        public int m_AttackCount
        {
            get
            {
                if (CasterPawn == null)
                {
                    return 0;
                }
                if (!_AttackCount.ContainsKey(CasterPawn))
                {
                    _AttackCount[CasterPawn] = 0;
                }
                return _AttackCount[CasterPawn];
            }
            set
            {
                _AttackCount[CasterPawn] = value;
            }
        }

        /// <summary>
        /// Backing store for m_AddAttackNum, keyed by caster pawn.
        /// </summary>
        private Dictionary<Pawn, int> _AddAttackNum = new Dictionary<Pawn, int>();
        /// <summary>
        /// Per-pawn value with the same rules as the other counters: 0 with no caster, and a setter
        /// that needs a caster.
        /// </summary>
        public int m_AddAttackNum
        {
            get
            {
                if (CasterPawn == null)
                {
                    return 0;
                }
                if (!_AddAttackNum.ContainsKey(CasterPawn))
                {
                    _AddAttackNum[CasterPawn] = 0;
                }
                return _AddAttackNum[CasterPawn];
            }
            set
            {
                _AddAttackNum[CasterPawn] = value;
            }
        }

        /// <summary>
        /// Setup flag per weapon def name, so every item of the same def shares one flag inside
        /// this verb instance.
        /// </summary>
        private Dictionary<string, bool> _InitConfigured = new Dictionary<string, bool>();
        /// <summary>
        /// False when the verb has no owning equipment or the def has no entry yet. Setting it with
        /// no equipment does nothing.
        /// </summary>
        public bool m_InitConfigured
        {
            get
            {
                if (ownerEquipment == null)
                {
                    return false;
                }
                var key = ownerEquipment.def.defName;
                if (!_InitConfigured.ContainsKey(key))
                {
                    _InitConfigured[key] = false;
                }
                return _InitConfigured[key];
            }
            set
            {
                if (ownerEquipment == null)
                {
                    return;
                }
                var key = ownerEquipment.def.defName;
                _InitConfigured[key] = value;
            }
        }

        /// <summary>
        /// Slayer values per weapon def name; each inner dictionary maps a string key to a float.
        /// </summary>
        private Dictionary<string, Dictionary<string, float>> _Slayers = new Dictionary<string, Dictionary<string, float>>();
        /// <summary>
        /// Returns null when there is no owning equipment. Otherwise it creates an empty dictionary
        /// the first time and returns that stored object, so a caller who adds to it changes the
        /// shared per-def entry.
        /// </summary>
        public Dictionary<string, float> m_Slayers
        {
            get
            {
                if (ownerEquipment == null)
                {
                    return null;
                }
                var key = ownerEquipment.def.defName;
                if (!_Slayers.ContainsKey(key))
                {
                    _Slayers[key] = new Dictionary<string, float>();
                }
                return _Slayers[key];
            }
            set
            {
                if (ownerEquipment == null)
                {
                    return;
                }
                var key = ownerEquipment.def.defName;
                _Slayers[key] = value;
            }
        }

        /// <summary>
        /// Trait lists per weapon def name.
        /// </summary>
        private Dictionary<string, List<TraitSet>> _Traits = new Dictionary<string, List<TraitSet>>();
        /// <summary>
        /// Same rules as m_Slayers. The getter gives null without equipment and otherwise returns
        /// the stored list itself, which it creates empty on first access.
        /// </summary>
        public List<TraitSet> m_Traits
        {
            get
            {
                if (ownerEquipment == null)
                {
                    return null;
                }
                var key = ownerEquipment.def.defName;
                if (!_Traits.ContainsKey(key))
                {
                    _Traits[key] = new List<TraitSet>();
                }
                return _Traits[key];
            }
            set
            {
                if (ownerEquipment == null)
                {
                    return;
                }
                var key = ownerEquipment.def.defName;
                _Traits[key] = value;
            }
        }

        /// <summary>
        /// Secondary-skill lists per weapon def name.
        /// </summary>
        private Dictionary<string, List<SecondarySkill>> _SecondarySkills = new Dictionary<string, List<SecondarySkill>>();
        /// <summary>
        /// Null without owning equipment; otherwise the stored per-def list, created empty on first
        /// read. Changes made to it persist for that def.
        /// </summary>
        public List<SecondarySkill> m_SecondarySkills
        {
            get
            {
                if (ownerEquipment == null)
                {
                    return null;
                }
                var key = ownerEquipment.def.defName;
                if (!_SecondarySkills.ContainsKey(key))
                {
                    _SecondarySkills[key] = new List<SecondarySkill>();
                }
                return _SecondarySkills[key];
            }
            set
            {
                if (ownerEquipment == null)
                {
                    return;
                }
                var key = ownerEquipment.def.defName;
                _SecondarySkills[key] = value;
            }
        }

        /// <summary>
        /// Protected so subclasses can reach the per-pawn previous positions directly.
        /// </summary>
        protected Dictionary<Pawn, CasterPos> _PrevPos = new Dictionary<Pawn, CasterPos>();
        /// <summary>
        /// Null with no caster. A new pawn starts at (0, 0, 0). The stored CasterPos object is
        /// returned, so changing its fields updates the entry without using the setter.
        /// </summary>
        public CasterPos m_PrevPos
        {
            get
            {
                if (CasterPawn == null)
                {
                    return null;
                }
                if (!_PrevPos.ContainsKey(CasterPawn))
                {
                    _PrevPos[CasterPawn] = new CasterPos { x = 0, y = 0, z = 0 };
                }
                return _PrevPos[CasterPawn];
            }
            set
            {
                _PrevPos[CasterPawn] = value;
            }
        }

        /// <summary>
        /// Builds a new ThingDef from org with an object initializer. Almost every field is
        /// assigned by reference, so the clone shares comps, statBases, graphicData, modExtensions
        /// and similar objects with org. Only projectile gets a fresh ProjectileProperties, so the
        /// projectile fields listed here can be changed on the clone without touching org's
        /// projectile. Fields not listed keep new ThingDef defaults. defName, shortHash and index
        /// are copied, so the clone has the same identifying values as org. org.projectile must not
        /// be null, because it is read directly.
        /// </summary>
        protected ThingDef GetClonedProjectileDef(ThingDef org)
        {
            ThingDef clone = new ThingDef
            {
                affectsRegions = org.affectsRegions,
                altitudeLayer = org.altitudeLayer,
                alwaysHaulable = org.alwaysHaulable,
                apparel = org.apparel,
                blockLight = org.blockLight,
                blockPlants = org.blockPlants,
                blockWind = org.blockWind,
                blueprintClass = org.blueprintClass,
                blueprintDef = org.blueprintDef,
                blueprintGraphicData = org.blueprintGraphicData,
                building = org.building,
                buildingPrerequisites = org.buildingPrerequisites,
                butcherProducts = org.butcherProducts,
                canBeSpawningInventory = org.canBeSpawningInventory,
                castEdgeShadows = org.castEdgeShadows,
                category = org.category,
                colorGenerator = org.colorGenerator,
                colorGeneratorInTraderStock = org.colorGeneratorInTraderStock,
                comps = org.comps,
                constructEffect = org.constructEffect,
                costList = org.costList,
                costStuffCount = org.costStuffCount,
                coversFloor = org.coversFloor,
                damageMultipliers = org.damageMultipliers,
                debugRandomId = org.debugRandomId,
                deepCommonality = org.deepCommonality,
                deepCountPerCell = org.deepCountPerCell,
                defaultPlacingRot = org.defaultPlacingRot,
                defName = org.defName,
                description = org.description,
                designateHaulable = org.designateHaulable,
                designationCategory = org.designationCategory,
                designationHotKey = org.designationHotKey,
                destroyable = org.destroyable,
                destroyOnDrop = org.destroyOnDrop,
                drawDamagedOverlay = org.drawDamagedOverlay,
                drawerType = org.drawerType,
                drawGUIOverlay = org.drawGUIOverlay,
                drawOffscreen = org.drawOffscreen,
                drawPlaceWorkersWhileSelected = org.drawPlaceWorkersWhileSelected,
                entityDefToBuild = org.entityDefToBuild,
                equipmentType = org.equipmentType,
                equippedAngleOffset = org.equippedAngleOffset,
                equippedStatOffsets = org.equippedStatOffsets,
                fertility = org.fertility,
                fillPercent = org.fillPercent,
                filth = org.filth,
                filthLeaving = org.filthLeaving,
                forceDebugSpawnable = org.forceDebugSpawnable,
                frameDef = org.frameDef,
                gas = org.gas,
                generateAllowChance = org.generateAllowChance,
                generateCommonality = org.generateCommonality,
                graphic = org.graphic,
                graphicData = org.graphicData,
                hasInteractionCell = org.hasInteractionCell,
                hasTooltip = org.hasTooltip,
                hideAtSnowDepth = org.hideAtSnowDepth,
                holdsRoof = org.holdsRoof,
                iconDrawScale = org.iconDrawScale,
                index = org.index,
                ingestible = org.ingestible,
                inspectorTabs = org.inspectorTabs,
                inspectorTabsResolved = org.inspectorTabsResolved,
                installBlueprintDef = org.installBlueprintDef,
                interactionCellOffset = org.interactionCellOffset,
                intricate = org.intricate,
                isAutoAttackableMapObject = org.isAutoAttackableMapObject,
                isBodyPartOrImplant = org.isBodyPartOrImplant,
                isFrame = org.isFrame,
                isSaveable = org.isSaveable,
                isUnfinishedThing = org.isUnfinishedThing,
                killedLeavings = org.killedLeavings,
                label = org.label,
                leaveResourcesWhenKilled = org.leaveResourcesWhenKilled,
                leaveTerrain = org.leaveTerrain,
                menuHidden = org.menuHidden,
                mineable = org.mineable,
                minifiedDef = org.minifiedDef,
                modExtensions = org.modExtensions,
                mote = org.mote,
                naturalTerrain = org.naturalTerrain,
                neverMultiSelect = org.neverMultiSelect,
                neverOverlapFloors = org.neverOverlapFloors,
                passability = org.passability,
                pathCost = org.pathCost,
                pathCostIgnoreRepeat = org.pathCostIgnoreRepeat,
                placeWorkers = org.placeWorkers,
                placingDraggableDimensions = org.placingDraggableDimensions,
                plant = org.plant,
                projectile = new ProjectileProperties
                {
                    alwaysFreeIntercept = org.projectile.alwaysFreeIntercept,
                    damageAmountBase = org.projectile.damageAmountBase,
                    damageDef = org.projectile.damageDef,
                    explosionDelay = org.projectile.explosionDelay,
                    explosionRadius = org.projectile.explosionRadius,
                    flyOverhead = org.projectile.flyOverhead,
                    postExplosionSpawnThingDef = org.projectile.postExplosionSpawnThingDef,
                    preExplosionSpawnThingDef = org.projectile.preExplosionSpawnThingDef,
                    soundAmbient = org.projectile.soundAmbient,
                    soundExplode = org.projectile.soundExplode,
                    soundHitThickRoof = org.projectile.soundHitThickRoof,
                    soundImpactAnticipate = org.projectile.soundImpactAnticipate,
                    speed = org.projectile.speed,
                    ai_IsIncendiary = org.projectile.ai_IsIncendiary,
                    applyDamageToExplosionCellsNeighbors = org.projectile.applyDamageToExplosionCellsNeighbors,
                    explosionChanceToStartFire = org.projectile.explosionChanceToStartFire,
                    explosionDealMoreDamageAtCenter = org.projectile.explosionDealMoreDamageAtCenter,
                    explosionEffect = org.projectile.explosionEffect,
                    postExplosionSpawnChance = org.projectile.postExplosionSpawnChance,
                    postExplosionSpawnThingCount = org.projectile.postExplosionSpawnThingCount,
                    preExplosionSpawnChance = org.projectile.preExplosionSpawnChance,
                    preExplosionSpawnThingCount = org.projectile.preExplosionSpawnThingCount,
                },
                race = org.race,
                randomizeRotationOnSpawn = org.randomizeRotationOnSpawn,
                recipeMaker = org.recipeMaker,
                recipes = org.recipes,
                repairEffect = org.repairEffect,
                researchPrerequisites = org.researchPrerequisites,
                resourceReadoutAlwaysShow = org.resourceReadoutAlwaysShow,
                resourceReadoutPriority = org.resourceReadoutPriority,
                resourcesFractionWhenDeconstructed = org.resourcesFractionWhenDeconstructed,
                rotatable = org.rotatable,
                saveCompressible = org.saveCompressible,
                scatterableOnMapGen = org.scatterableOnMapGen,
                seeThroughFog = org.seeThroughFog,
                selectable = org.selectable,
                shortHash = org.shortHash,
                size = org.size,
                slagDef = org.slagDef,
                smallVolume = org.smallVolume,
                smeltable = org.smeltable,
                smeltProducts = org.smeltProducts,
                socialPropernessMatters = org.socialPropernessMatters,
                soundDrop = org.soundDrop,
                soundImpactDefault = org.soundImpactDefault,
                soundInteract = org.soundInteract,
                soundPickup = org.soundPickup,
                specialDisplayRadius = org.specialDisplayRadius,
                stackLimit = org.stackLimit,
                startingHpRange = org.startingHpRange,
                statBases = org.statBases,
                staticSunShadowHeight = org.staticSunShadowHeight,
                stealable = org.stealable,
                storedConceptLearnOpportunity = org.storedConceptLearnOpportunity,
                stuffCategories = org.stuffCategories,
                stuffProps = org.stuffProps,
                surfaceType = org.surfaceType,
                techHediffsTags = org.techHediffsTags,
                techLevel = org.techLevel,
                terrainAffordanceNeeded = org.terrainAffordanceNeeded,
                thingCategories = org.thingCategories,
                thingClass = org.thingClass,
                tickerType = org.tickerType,
                tradeability = org.tradeability,
                tradeNeverStack = org.tradeNeverStack,
                tradeTags = org.tradeTags,
                uiIcon = org.uiIcon,
                uiIconPath = org.uiIconPath,
                useHitPoints = org.useHitPoints,
                weaponTags = org.weaponTags,
            };
            // The clone is not registered anywhere here; callers decide how it is used.
            return clone;
        }

        /// <summary>
        /// True for any non-pawn thing, or for a pawn that is downed or not standing. For example,
        /// a wall target returns true and a standing, conscious pawn returns false. target.Thing is
        /// read without a check, so the target must hold a thing.
        /// </summary>
        protected bool IsTargetImmobile(LocalTargetInfo target)
        {
            Thing thing = target.Thing;
            Pawn pawn = thing as Pawn;
            return thing.def.category != ThingCategory.Pawn || pawn.Downed || pawn.GetPosture() != PawnPosture.Standing;
        }

        /// <summary>
        /// Default cooldown per weapon def name, shared by all instances of this verb type and
        /// never written to save files.
        /// </summary>
        [Unsaved]
        public static Dictionary<string, float> m_CooldownDefaults = new Dictionary<string, float>();

        /// <summary>
        /// First write wins. A def that already has an entry keeps its original default. Needs
        /// ownerEquipment.
        /// </summary>
        protected void SetCooldownDefault(float defaultCooldown)
        {
            var def = ownerEquipment.def;
            if (!m_CooldownDefaults.ContainsKey(def.defName))
            {
                m_CooldownDefaults[def.defName] = defaultCooldown;
            }
        }

        /// <summary>
        /// Returns the stored default for the owning equipment's def, or 2.0 if none has been
        /// stored.
        /// </summary>
        protected float GetCooldownDefault()
        {
            var defaultCooldown = 2.0f;

            var def = ownerEquipment.def;
            if (m_CooldownDefaults.ContainsKey(def.defName))
            {
                defaultCooldown = m_CooldownDefaults[def.defName];
            }
            return defaultCooldown;
        }

        /// <summary>
        /// Clears only the current caster's attack count. The maximum and the added count stay as
        /// they are.
        /// </summary>
        protected void ResetCount()
        {
            m_AttackCount = 0;
        }

        /// <summary>
        /// For each equipped item whose def name matches uniqueProperties.defName, sets every
        /// tool's cooldownTime to coolDown. The tools belong to the def, so this changes every item
        /// of that weapon def, not only the equipped one.
        /// </summary>
        protected void SetCooldown(SlayerWeaponBase uniqueProperties, float coolDown)
        {
            foreach (ThingWithComps thingWithComps in CasterPawn.equipment.AllEquipmentListForReading)
            {
                if (thingWithComps.def.defName == uniqueProperties.defName)
                {
                    // The starting value is the stored default or 2.0. The loop raises it to the
                    // largest tool cooldown seen before overwriting.
                    var defaultCooldown = GetCooldownDefault();

                    foreach (Tool tool in thingWithComps.def.tools)
                    {
                        // Example: no stored value (2.0), with tools at 1.5 and 2.6, gives 2.6
                        // before both tools are set to coolDown.
                        defaultCooldown = Math.Max(defaultCooldown, tool.cooldownTime);
                        tool.cooldownTime = coolDown;
                    }
                    // Stored only if the def has no entry yet, so the value from the first call
                    // stays as the default even after later calls.
                    SetCooldownDefault(defaultCooldown);
                }
            }
        }

        /// <summary>
        /// True only when the trait exists and its Degree equals degree, which is 0 by default.
        /// </summary>
        protected bool HasTrait(Trait trait, int degree = 0)
        {
            if (null == trait) return false;
            return (trait.Degree == degree);
        }

        /// <summary>
        /// Adds the ShotsFired record for a pawn caster only when the implementation reports a
        /// shot. Subclasses override TryCastShotImpl, not this method, so the record keeping stays
        /// in one place.
        /// </summary>
        protected override bool TryCastShot()
        {
            bool result = TryCastShotImpl();
            if (result && CasterIsPawn)
            {
                CasterPawn.records.Increment(RecordDefOf.ShotsFired);
            }
            return result;
        }

        /// <summary>
        /// Returns false with no effect when the target thing is on another map, there is no
        /// projectile def, or the verb must stop without line of sight. After these checks a
        /// projectile is always spawned and launched, and the method returns true.
        /// </summary>
        protected virtual bool TryCastShotImpl()
        {
            if (currentTarget.HasThing && currentTarget.Thing.Map != caster.Map)
            {
                return false;
            }
            ThingDef projectile = Projectile;
            if (projectile == null)
            {
                return false;
            }
            ShootLine resultingLine;
            // With no line of sight and stopBurstWithoutLos off, the shot still fires along the
            // line the search produced.
            bool hasLineOfSight = TryFindShootLineFromTo(caster.Position, currentTarget, out resultingLine);
            if (verbProps.stopBurstWithoutLos && !hasLineOfSight)
            {
                return false;
            }
            if (ownerEquipment != null)
            {
                CompChangeableProjectile comp = ownerEquipment.GetComp<CompChangeableProjectile>();
                if (comp != null)
                {
                    // Lets a changeable-projectile comp, such as a loaded shell, know that its
                    // projectile has been used.
                    comp.Notify_ProjectileLaunched();
                }
            }
            Thing launcher = caster;
            Thing equipment = ownerEquipment;
            // For a manned turret, the manning pawn is credited as the launcher and the turret
            // counts as the equipment.
            CompMannable compMannable = caster.TryGetComp<CompMannable>();
            if (compMannable != null && compMannable.ManningPawn != null)
            {
                launcher = compMannable.ManningPawn;
                equipment = caster;
            }
            Vector3 drawPos = caster.DrawPos;
            Projectile spawnedProjectile = (Projectile)GenSpawn.Spawn(projectile, resultingLine.Source, caster.Map);
            // Free interception is only allowed for projectiles that do not fly overhead.
            spawnedProjectile.FreeIntercept = (canFreeInterceptNow && !spawnedProjectile.def.projectile.flyOverhead);
            if (verbProps.forcedMissRadius > 0.5f)
            {
                // Squared cell distance, compared with 9, 25 and 49, which are 3, 5 and 7 cells.
                // Example: forcedMissRadius 2 at 6 cells gives 36, so the radius is 1.6.
                float distanceSquared = (currentTarget.Cell - caster.Position).LengthHorizontalSquared;
                float missRadius;
                if (distanceSquared < 9f)
                {
                    missRadius = 0f;
                }
                else if (distanceSquared < 25f)
                {
                    missRadius = verbProps.forcedMissRadius * 0.5f;
                }
                else if (distanceSquared < 49f)
                {
                    missRadius = verbProps.forcedMissRadius * 0.8f;
                }
                else
                {
                    missRadius = verbProps.forcedMissRadius * 1f;
                }
                // A scaled radius of 0.5 or less skips the forced miss, so the shot goes through
                // the normal accuracy checks below.
                if (missRadius > 0.5f)
                {
                    // The spread uses the distance scaled missRadius for the cell count.
                    int numCellsInRadius = GenRadial.NumCellsInRadius(missRadius);
                    // Index 0 of the radial pattern is the target cell itself, so rolling 0 also
                    // falls through to the normal checks instead of counting as a miss.
                    int radialIndex = Rand.Range(0, numCellsInRadius);
                    if (radialIndex > 0)
                    {
                        if (DebugViewSettings.drawShooting)
                        {
                            // These debug-only texts label which branch fired the shot.
                            MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToForRad");
                        }
                        IntVec3 missCell = currentTarget.Cell + GenRadial.RadialPattern[radialIndex];
                        if (currentTarget.HasThing)
                        {
                            // The projectile must not hit the original target on its way to the
                            // miss cell.
                            spawnedProjectile.ThingToNeverIntercept = currentTarget.Thing;
                        }
                        if (!spawnedProjectile.def.projectile.flyOverhead)
                        {
                            // Ground-level stray shots can be stopped by walls along the way.
                            spawnedProjectile.InterceptWalls = true;
                        }
                        spawnedProjectile.Launch(launcher, drawPos, missCell, equipment, currentTarget.Thing);
                        return true;
                    }
                }
            }
            ShotReport shotReport = ShotReport.HitReportFor(caster, this, currentTarget);
            // The wild-miss roll uses the chance that ignores target posture. On a miss, the
            // destination is moved to a random nearby cell.
            if (Rand.Value > shotReport.ChanceToNotGoWild_IgnoringPosture)
            {
                if (DebugViewSettings.drawShooting)
                {
                    MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToWild");
                }
                resultingLine.ChangeDestToMissWild();
                if (currentTarget.HasThing)
                {
                    spawnedProjectile.ThingToNeverIntercept = currentTarget.Thing;
                }
                if (!spawnedProjectile.def.projectile.flyOverhead)
                {
                    spawnedProjectile.InterceptWalls = true;
                }
                spawnedProjectile.Launch(launcher, drawPos, resultingLine.Dest, equipment, currentTarget.Thing);
                return true;
            }
            // The cover roll redirects the shot only when the target is a pawn. For any other
            // target a failed roll falls through and the shot hits normally.
            if (Rand.Value > shotReport.ChanceToNotHitCover)
            {
                if (DebugViewSettings.drawShooting)
                {
                    MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToCover");
                }
                if (currentTarget.Thing != null && currentTarget.Thing.def.category == ThingCategory.Pawn)
                {
                    Thing randomCoverToMissInto = shotReport.GetRandomCoverToMissInto();
                    if (!spawnedProjectile.def.projectile.flyOverhead)
                    {
                        spawnedProjectile.InterceptWalls = true;
                    }
                    // The projectile is launched at a cover thing from the shot report, with the
                    // real target still passed as the intended one.
                    spawnedProjectile.Launch(launcher, drawPos, randomCoverToMissInto, equipment, currentTarget.Thing);
                    return true;
                }
            }
            if (DebugViewSettings.drawShooting)
            {
                MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToHit");
            }
            if (!spawnedProjectile.def.projectile.flyOverhead)
            {
                // On a direct shot, walls intercept only when there is no target thing or the
                // target fills its cell completely.
                spawnedProjectile.InterceptWalls = (!currentTarget.HasThing || currentTarget.Thing.def.Fillage == FillCategory.Full);
            }
            // A thing target is launched at directly, so the projectile follows it. A cell-only
            // target uses the shoot line's destination.
            if (currentTarget.Thing != null)
            {
                spawnedProjectile.Launch(launcher, drawPos, currentTarget, equipment, currentTarget.Thing);
            }
            else
            {
                spawnedProjectile.Launch(launcher, drawPos, resultingLine.Dest, equipment, currentTarget.Thing);
            }
            return true;
        }
    }
}
