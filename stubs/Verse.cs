// Stand-in for the host game's Verse and Verse.Sound namespaces, written from the mod's calls.
// Sounds play nowhere and text motes are printed to the console: there is no sound device or renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    public class UnsavedAttribute : Attribute { }

    public static class StaticConstructorOnStartupUtility
    {
        /// <summary>The host's startup step: runs the static constructor of every marked class in the loaded mods.</summary>
        public static void CallAll()
        {
            string host = typeof(Def).Assembly.GetName().Name;
            foreach (Assembly mod in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(n => n.Name == host)))
            {
                foreach (Type type in mod.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute), false)))
                {
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                }
            }
        }
    }

    public class Def
    {
        public string defName, label, description;
        public override string ToString() { return defName; }
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();
        public static void Add(T def) { defs[def.defName] = def; }
        public static T GetNamedSilentFail(string defName)
        {
            T def;
            defs.TryGetValue(defName, out def);
            return def;
        }
    }

    public enum ThingCategory { None, Pawn, Item, Building, Plant, Projectile }
    public enum FillCategory { None, Partial, Full }
    public enum PawnPosture { Standing, LayingOnGroundNormal }

    public class ThingDef : Def
    {
        public ThingCategory category;
        public Type thingClass = typeof(ThingWithComps);
        public float fillPercent;
        public ProjectileProperties projectile;
        public RaceProperties race;
        public StuffProperties stuffProps;
        public List<StatModifier> statBases = new List<StatModifier>();
        public List<Tool> tools;
        public List<VerbProperties> verbs;
        // Copied by the mod's projectile clone and read nowhere else.
        public object affectsRegions, altitudeLayer, alwaysHaulable, apparel, blockLight, blockPlants, blockWind,
            blueprintClass, blueprintDef, blueprintGraphicData, building, buildingPrerequisites, butcherProducts,
            canBeSpawningInventory, castEdgeShadows, colorGenerator, colorGeneratorInTraderStock, comps, constructEffect,
            costList, costStuffCount, coversFloor, damageMultipliers, debugRandomId, deepCommonality, deepCountPerCell,
            defaultPlacingRot, designateHaulable, designationCategory, designationHotKey, destroyable, destroyOnDrop,
            drawDamagedOverlay, drawerType, drawGUIOverlay, drawOffscreen, drawPlaceWorkersWhileSelected, entityDefToBuild,
            equipmentType, equippedAngleOffset, equippedStatOffsets, fertility, filth, filthLeaving, forceDebugSpawnable,
            frameDef, gas, generateAllowChance, generateCommonality, graphic, graphicData, hasInteractionCell, hasTooltip,
            hideAtSnowDepth, holdsRoof, iconDrawScale, index, ingestible, inspectorTabs, inspectorTabsResolved,
            installBlueprintDef, interactionCellOffset, intricate, isAutoAttackableMapObject, isBodyPartOrImplant, isFrame,
            isSaveable, isUnfinishedThing, killedLeavings, leaveResourcesWhenKilled, leaveTerrain, menuHidden, mineable,
            minifiedDef, modExtensions, mote, naturalTerrain, neverMultiSelect, neverOverlapFloors, passability, pathCost,
            pathCostIgnoreRepeat, placeWorkers, placingDraggableDimensions, plant, randomizeRotationOnSpawn, recipeMaker,
            recipes, repairEffect, researchPrerequisites, resourceReadoutAlwaysShow, resourceReadoutPriority,
            resourcesFractionWhenDeconstructed, rotatable, saveCompressible, scatterableOnMapGen, seeThroughFog, selectable,
            shortHash, size, slagDef, smallVolume, smeltable, smeltProducts, socialPropernessMatters, soundDrop,
            soundImpactDefault, soundInteract, soundPickup, specialDisplayRadius, stackLimit, startingHpRange,
            staticSunShadowHeight, stealable, storedConceptLearnOpportunity, stuffCategories, surfaceType, techHediffsTags,
            techLevel, terrainAffordanceNeeded, thingCategories, tickerType, tradeability, tradeNeverStack, tradeTags, uiIcon,
            uiIconPath, useHitPoints, weaponTags;

        public FillCategory Fillage
        {
            get { return fillPercent >= 0.99f ? FillCategory.Full : fillPercent < 0.01f ? FillCategory.None : FillCategory.Partial; }
        }
        public bool IsRangedWeapon { get { return verbs != null && verbs.Any(v => !v.MeleeRange); } }
    }

    public class ProjectileProperties
    {
        public int damageAmountBase;
        public bool flyOverhead;
        // Copied by the mod's projectile clone and read nowhere else.
        public object alwaysFreeIntercept, damageDef, explosionDelay, explosionRadius, postExplosionSpawnThingDef,
            preExplosionSpawnThingDef, soundAmbient, soundExplode, soundHitThickRoof, soundImpactAnticipate, speed,
            ai_IsIncendiary, applyDamageToExplosionCellsNeighbors, explosionChanceToStartFire,
            explosionDealMoreDamageAtCenter, explosionEffect, postExplosionSpawnChance, postExplosionSpawnThingCount,
            preExplosionSpawnChance, preExplosionSpawnThingCount;
    }

    public class RaceProperties
    {
        public bool Humanlike, Animal, IsMechanoid;
        public FleshTypeDef FleshType;
        public SoundDef soundMeleeHitPawn, soundMeleeHitBuilding, soundMeleeMiss;
    }

    public class StuffProperties { public SoundDef soundMeleeHitSharp, soundMeleeHitBlunt; }
    public class Tool { public float power, cooldownTime; }

    public class VerbProperties
    {
        public float range = 1.42f, warmupTime, forcedMissRadius;
        public int burstShotCount = 1;
        public bool stopBurstWithoutLos = true;
        public ThingDef defaultProjectile;
        public DamageDef meleeDamageDef;
        public bool MeleeRange { get { return range <= 1.42f; } }
    }

    public class FleshTypeDef : Def { }
    public class SoundDef : Def { }
    public class DamageArmorCategoryDef : Def { }
    public class DamageDef : Def { public DamageArmorCategoryDef armorCategory; }
    public class MentalStateDef : Def { }
    public class RulePackDef : Def { }

    public struct IntVec3
    {
        public int x, y, z;
        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public int LengthHorizontalSquared { get { return x * x + z * z; } }
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) { return new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) { return new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static bool operator ==(IntVec3 a, IntVec3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(IntVec3 a, IntVec3 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is IntVec3 && (IntVec3)obj == this; }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
    }

    public struct LocalTargetInfo
    {
        private readonly Thing thing;
        private readonly IntVec3 cell;
        public LocalTargetInfo(Thing thing) { this.thing = thing; cell = IntVec3.Invalid; }
        public LocalTargetInfo(IntVec3 cell) { thing = null; this.cell = cell; }
        public Thing Thing { get { return thing; } }
        public bool HasThing { get { return thing != null; } }
        public IntVec3 Cell { get { return thing != null ? thing.Position : cell; } }
        public static implicit operator LocalTargetInfo(Thing thing) { return new LocalTargetInfo(thing); }
        public static implicit operator LocalTargetInfo(IntVec3 cell) { return new LocalTargetInfo(cell); }
        public static bool operator ==(LocalTargetInfo a, LocalTargetInfo b) { return a.thing == b.thing && a.cell == b.cell; }
        public static bool operator !=(LocalTargetInfo a, LocalTargetInfo b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is LocalTargetInfo && (LocalTargetInfo)obj == this; }
        public override int GetHashCode() { return HashCode.Combine(thing, cell); }
    }

    public struct TargetInfo
    {
        public IntVec3 cell;
        public Map map;
        public TargetInfo(IntVec3 cell, Map map) { this.cell = cell; this.map = map; }
    }

    public class Map { }

    public class DamageResult
    {
        public float totalDamageDealt;
        public void InsertIntoLog(LogEntry log) { log.damageDealt = totalDamageDealt; }
    }

    public class Thing
    {
        public ThingDef def, Stuff;
        public IntVec3 Position;
        public Map Map;
        public int HitPoints = 100;
        public bool Destroyed;
        public Vector3 DrawPos { get { return new Vector3(Position.x, Position.y, Position.z); } }

        /// <summary>
        /// Damage here is a bare float rounded half to even and capped at the remaining hit points,
        /// so 12.5 takes 12 and a 100-point hit on 20 HP deals 20. RimWorld's TakeDamage takes a
        /// DamageInfo, applies armor, and routes pawn damage to health.
        /// </summary>
        public DamageResult TakeDamage(float amount)
        {
            int dealt = Math.Min(HitPoints, (int)Math.Round(amount));
            HitPoints -= dealt;
            return new DamageResult { totalDamageDealt = dealt };
        }
        public T TryGetComp<T>() where T : ThingComp
        {
            ThingWithComps withComps = this as ThingWithComps;
            return withComps == null ? null : withComps.GetComp<T>();
        }
        public override string ToString() { return def == null ? GetType().Name : def.defName; }
    }

    public class ThingComp { }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();
        public T GetComp<T>() where T : ThingComp { return comps.OfType<T>().FirstOrDefault(); }
    }

    public class Pawn : ThingWithComps
    {
        public string Name;
        public bool Downed, IsColonist;
        public MentalStateDef MentalStateDef;
        public Pawn_EquipmentTracker equipment = new Pawn_EquipmentTracker();
        public Pawn_StoryTracker story = new Pawn_StoryTracker();
        public Pawn_SkillTracker skills = new Pawn_SkillTracker();
        public Pawn_StanceTracker stances = new Pawn_StanceTracker();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public Pawn_RecordsTracker records = new Pawn_RecordsTracker();
        public Pawn_MindState mindState = new Pawn_MindState();
        public Pawn_RotationTracker rotationTracker = new Pawn_RotationTracker();
        public Pawn_DrawTracker Drawer = new Pawn_DrawTracker();
        public Pawn_CallTracker caller = new Pawn_CallTracker();
        public Pawn_MeleeVerbs meleeVerbs;

        public Pawn() { meleeVerbs = new Pawn_MeleeVerbs(this); }
        /// <summary>
        /// Death here is just HitPoints reaching zero and Downed is a plain field. In RimWorld both
        /// come from the pawn's health tracker.
        /// </summary>
        public bool Dead { get { return HitPoints <= 0; } }
        public RaceProperties RaceProps { get { return def.race; } }
        public PawnPosture GetPosture() { return Downed || Dead ? PawnPosture.LayingOnGroundNormal : PawnPosture.Standing; }
        public override string ToString() { return Name; }
    }

    public class Pawn_EquipmentTracker
    {
        private readonly List<ThingWithComps> equipment = new List<ThingWithComps>();
        /// <summary>
        /// Primary is simply the first item added, and AddEquipment accepts any number. RimWorld
        /// keeps one primary slot and rejects a second primary with an error.
        /// </summary>
        public ThingWithComps Primary { get { return equipment.FirstOrDefault(); } }
        public List<ThingWithComps> AllEquipmentListForReading { get { return equipment; } }
        public void AddEquipment(ThingWithComps eq) { equipment.Add(eq); }
    }

    public class Stance { }
    public class Stance_Busy : Stance { public Verb verb; }

    public class Pawn_StanceTracker
    {
        public Stance curStance = new Stance();
        public bool FullBodyBusy;
        public int staggerTicks;
        public void StaggerFor(int ticks) { staggerTicks = Math.Max(staggerTicks, ticks); }
    }

    public class Pawn_MindState
    {
        public Pawn meleeThreat;
        public int lastMeleeThreatHarmTick;
    }

    /// <summary>Only remembers where the pawn faces; there is no renderer.</summary>
    public class Pawn_RotationTracker
    {
        public Vector3 facing;
        public void Face(Vector3 p) { facing = p; }
        public void FaceCell(IntVec3 c) { facing = new Vector3(c.x, c.y, c.z); }
    }

    /// <summary>Drawing and call sounds: not rebuilt, so notices do nothing.</summary>
    public class Pawn_DrawTracker { public void Notify_MeleeAttackOn(Thing target) { } }
    public class Pawn_CallTracker { public void Notify_DidMeleeAttack() { } }

    public struct VerbEntry
    {
        public Verb verb;
        public VerbEntry(Verb verb) { this.verb = verb; }
        /// <summary>
        /// The weight is the tool's power, or 1 without a tool. RimWorld works the weight out from
        /// the verb's damage, cooldown and target.
        /// </summary>
        public float SelectionWeight { get { return verb.tool == null ? 1f : verb.tool.power; } }
    }

    public class Pawn_MeleeVerbs
    {
        private Pawn pawn;
        private Verb curMeleeVerb;
        /// <summary>The pawn's melee verbs, natural and from equipment.</summary>
        public List<Verb> verbs = new List<Verb>();

        public Pawn_MeleeVerbs(Pawn pawn) { this.pawn = pawn; }

        /// <summary>Verbs of equipment the pawn no longer holds are left out.</summary>
        public List<VerbEntry> GetUpdatedAvailableVerbsList()
        {
            return verbs.Where(v => v.ownerEquipment == null || pawn.equipment.AllEquipmentListForReading.Contains(v.ownerEquipment))
                .Select(v => new VerbEntry(v)).ToList();
        }

        /// <summary>
        /// Once made, the choice is kept for good. RimWorld picks again after a while or when the
        /// current verb can no longer be used.
        /// </summary>
        public Verb TryGetMeleeVerb()
        {
            if (curMeleeVerb == null) ChooseMeleeVerb();
            return curMeleeVerb;
        }

        /// <summary>The host's own pick: the available verb of the highest selection weight.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChooseMeleeVerb()
        {
            List<VerbEntry> available = GetUpdatedAvailableVerbsList();
            SetCurMeleeVerb(available.Count == 0 ? null : available.OrderByDescending(e => e.SelectionWeight).First().verb);
        }

        private void SetCurMeleeVerb(Verb v) { curMeleeVerb = v; }
    }

    public abstract class Verb
    {
        public Thing caster;
        public VerbProperties verbProps;
        public Tool tool;
        public ThingWithComps ownerEquipment;
        protected LocalTargetInfo currentTarget;
        protected bool surpriseAttack;

        public Pawn CasterPawn { get { return caster as Pawn; } }
        public bool CasterIsPawn { get { return caster is Pawn; } }
        /// <summary>
        /// Only squared horizontal distance is compared with range squared. RimWorld also checks
        /// line of sight and the target's validity.
        /// </summary>
        public bool CanHitTarget(LocalTargetInfo targ)
        {
            return (targ.Cell - caster.Position).LengthHorizontalSquared <= verbProps.range * verbProps.range;
        }

        protected abstract bool TryCastShot();

        /// <summary>The host's ticking reduced to one call: aims at the target and casts once.</summary>
        public bool TryStartCastOn(LocalTargetInfo castTarg)
        {
            currentTarget = castTarg;
            return TryCastShot();
        }
    }

    public class LogEntry { public float damageDealt; }
    public class BattleLogEntry_MeleeCombat : LogEntry { public RulePackDef ruleDef; }

    public class Verb_MeleeAttack : Verb
    {
        protected override bool TryCastShot()
        {
            ApplyMeleeDamageToTarget(currentTarget);
            return true;
        }
        protected BattleLogEntry_MeleeCombat CreateCombatLog(RulePackDef ruleDef) { return new BattleLogEntry_MeleeCombat { ruleDef = ruleDef }; }
        protected virtual DamageResult ApplyMeleeDamageToTarget(LocalTargetInfo target) { return target.Thing.TakeDamage(tool.power); }
    }

    public struct ShootLine
    {
        private IntVec3 source, dest;
        public ShootLine(IntVec3 source, IntVec3 dest) { this.source = source; this.dest = dest; }
        public IntVec3 Source { get { return source; } }
        public IntVec3 Dest { get { return dest; } }
        public void ChangeDestToMissWild() { dest += GenRadial.RadialPattern[Rand.Range(1, 9)]; }
    }

    public abstract class Verb_Shoot : Verb
    {
        protected bool canFreeInterceptNow = true;
        public virtual ThingDef Projectile { get { return verbProps.defaultProjectile; } }

        /// <summary>A straight line from the caster's cell to the target's; nothing blocks it.</summary>
        public bool TryFindShootLineFromTo(IntVec3 root, LocalTargetInfo targ, out ShootLine resultingLine)
        {
            resultingLine = new ShootLine(root, targ.Cell);
            return true;
        }
    }

    /// <summary>Arrives at once: a thing target takes damageAmountBase.</summary>
    public class Projectile : ThingWithComps
    {
        public bool FreeIntercept, InterceptWalls;
        public Thing ThingToNeverIntercept;

        public void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, Thing equipment, Thing intendedTarget)
        {
            Position = usedTarget.Cell;
            if (usedTarget.HasThing) usedTarget.Thing.TakeDamage(def.projectile.damageAmountBase);
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(ThingDef def, IntVec3 loc, Map map)
        {
            // Only builds the object from thingClass and sets def, position and map. RimWorld's
            // Spawn also registers the thing with the map and runs its spawn setup.
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.Position = loc;
            thing.Map = map;
            return thing;
        }
    }

    public static class GenRadial
    {
        /// <summary>Cell offsets ordered by distance, the centre first.</summary>
        public static readonly IntVec3[] RadialPattern = Enumerable.Range(-20, 41)
            .SelectMany(x => Enumerable.Range(-20, 41).Select(z => new IntVec3(x, 0, z)))
            .OrderBy(c => c.LengthHorizontalSquared).ToArray();

        public static int NumCellsInRadius(float radius) { return RadialPattern.Count(c => c.LengthHorizontalSquared <= radius * radius); }
    }

    public static class Rand
    {
        public static float Value { get { return (float)Random.Shared.NextDouble(); } }
        public static int Range(int min, int max) { return Random.Shared.Next(min, max); }
    }

    public static class Log
    {
        private static readonly HashSet<int> usedKeys = new HashSet<int>();
        public static void Warning(string text) { Console.WriteLine("Warning: " + text); }
        public static void ErrorOnce(string text, int key)
        {
            if (usedKeys.Add(key)) Console.WriteLine("Error: " + text);
        }
    }

    public class TickManager { public int TicksGame; }
    public static class Find { public static readonly TickManager TickManager = new TickManager(); }
    public static class DebugViewSettings { public static bool drawShooting; }

    public static class Translator
    {
        /// <summary>No language data: the key stands for its text.</summary>
        public static string Translate(this string key) { return key; }
    }

    public static class GenCollection
    {
        public static bool NullOrEmpty<T>(this IList<T> list) { return list == null || list.Count == 0; }

        public static T RandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector)
        {
            List<T> items = source.ToList();
            float roll = Rand.Value * items.Sum(weightSelector);
            foreach (T item in items)
            {
                roll -= weightSelector(item);
                if (roll < 0f) return item;
            }
            return items.Last();
        }
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static bool NullOrUndefined(this SoundDef def) { return def == null; }
        public static void PlayOneShot(this SoundDef def, TargetInfo info) { }
    }
}
