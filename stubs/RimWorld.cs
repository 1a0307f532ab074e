// Stand-in for the host game's RimWorld namespace, written from the mod's calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public class SkillDef : Def { }
    public class TraitDef : Def
    {
        /// <summary>Null for an unknown name.</summary>
        public static TraitDef Named(string defName) { return DefDatabase<TraitDef>.GetNamedSilentFail(defName); }
    }
    public class StatDef : Def { public float defaultBaseValue; }
    public class RecordDef : Def { }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public static class StatExtension
    {
        /// <summary>The def's base value for the stat, else the stat's default.</summary>
        public static float GetStatValue(this Thing thing, StatDef stat)
        {
            StatModifier modifier = thing.def.statBases.FirstOrDefault(m => m.stat == stat);
            return modifier == null ? stat.defaultBaseValue : modifier.value;
        }
    }

    public static class SkillDefOf
    {
        public static SkillDef Melee = new SkillDef { defName = "Melee" };
        public static SkillDef Shooting = new SkillDef { defName = "Shooting" };
    }
    public static class StatDefOf
    {
        public static StatDef MeleeHitChance = new StatDef { defName = "MeleeHitChance", defaultBaseValue = 1f };
        public static StatDef MeleeDodgeChance = new StatDef { defName = "MeleeDodgeChance" };
    }
    public static class FleshTypeDefOf { public static FleshTypeDef Insectoid = new FleshTypeDef { defName = "Insectoid" }; }
    public static class RecordDefOf { public static RecordDef ShotsFired = new RecordDef { defName = "ShotsFired" }; }
    public static class MentalStateDefOf { public static MentalStateDef SocialFighting = new MentalStateDef { defName = "SocialFighting" }; }
    public static class DamageArmorCategoryDefOf { public static DamageArmorCategoryDef Sharp = new DamageArmorCategoryDef { defName = "Sharp" }; }
    public static class RulePackDefOf
    {
        public static RulePackDef Combat_Hit = new RulePackDef { defName = "Combat_Hit" };
        public static RulePackDef Combat_Dodge = new RulePackDef { defName = "Combat_Dodge" };
        public static RulePackDef Combat_Miss = new RulePackDef { defName = "Combat_Miss" };
    }
    public static class SoundDefOf
    {
        public static SoundDef Pawn_Melee_Punch_HitPawn = new SoundDef { defName = "Pawn_Melee_Punch_HitPawn" };
        public static SoundDef Pawn_Melee_Punch_HitBuilding = new SoundDef { defName = "Pawn_Melee_Punch_HitBuilding" };
        public static SoundDef Pawn_Melee_Punch_Miss = new SoundDef { defName = "Pawn_Melee_Punch_Miss" };
    }

    public class Trait
    {
        public TraitDef def;
        public int Degree;
        public Trait(TraitDef def, int degree) { this.def = def; Degree = degree; }
    }

    public class TraitSet
    {
        public List<Trait> allTraits = new List<Trait>();
        public Trait GetTrait(TraitDef def) { return allTraits.FirstOrDefault(t => t.def == def); }
    }

    public class Pawn_StoryTracker { public TraitSet traits = new TraitSet(); }

    public class SkillRecord
    {
        public SkillDef def;
        public int Level;
        public float xpSinceLastLevel;
    }

    public class Pawn_SkillTracker
    {
        public List<SkillRecord> skills = new List<SkillRecord>();
        public SkillRecord GetSkill(SkillDef def) { return skills.FirstOrDefault(s => s.def == def); }
        /// <summary>
        /// Adds the raw xp to xpSinceLastLevel and never raises Level, and an unknown skill is
        /// ignored. RimWorld's Learn scales xp by the pawn's learning factors and levels the skill
        /// up.
        /// </summary>
        public void Learn(SkillDef def, float xp, bool direct = false)
        {
            SkillRecord record = GetSkill(def);
            if (record != null) record.xpSinceLastLevel += xp;
        }
    }

    public class Need_Food
    {
        public float CurLevel, MaxLevel = 1f;
    }
    public class Pawn_NeedsTracker { public Need_Food food = new Need_Food(); }

    public class Pawn_RecordsTracker
    {
        private readonly Dictionary<RecordDef, float> records = new Dictionary<RecordDef, float>();
        public void Increment(RecordDef def) { records[def] = GetValue(def) + 1f; }
        public float GetValue(RecordDef def)
        {
            float value;
            records.TryGetValue(def, out value);
            return value;
        }
    }

    public class CompMannable : ThingComp { public Pawn ManningPawn; }
    public class CompChangeableProjectile : ThingComp
    {
        public ThingDef loadedShell;
        public void Notify_ProjectileLaunched() { loadedShell = null; }
    }

    /// <summary>The stand-in has no cover and no aim model: every shot flies straight at its target.</summary>
    public struct ShotReport
    {
        public float ChanceToNotGoWild_IgnoringPosture, ChanceToNotHitCover;
        public static ShotReport HitReportFor(Thing caster, Verb verb, LocalTargetInfo target)
        {
            return new ShotReport { ChanceToNotGoWild_IgnoringPosture = 1f, ChanceToNotHitCover = 1f };
        }
        public Thing GetRandomCoverToMissInto() { return null; }
    }

    public static class MoteMaker
    {
        /// <summary>No renderer: the text is printed with its cell.</summary>
        public static void ThrowText(Vector3 loc, Map map, string text, float timeBeforeStartFadeout = -1f)
        {
            System.Console.WriteLine("mote \"{0}\" at ({1}, {2})", text, (int)loc.x, (int)loc.z);
        }
        public static void ThrowText(Vector3 loc, Map map, string text, Color color, float timeBeforeStartFadeout = -1f)
        {
            ThrowText(loc, map, text, timeBeforeStartFadeout);
        }
    }

    public struct ThoughtState
    {
        public bool Active;
        public static implicit operator ThoughtState(bool active) { return new ThoughtState { Active = active }; }
    }

    public abstract class ThoughtWorker
    {
        public ThoughtState CurrentState(Pawn p) { return CurrentStateInternal(p); }
        protected abstract ThoughtState CurrentStateInternal(Pawn p);
    }

    /// <summary>The host's rule: a thought while the primary weapon is a ranged one.</summary>
    public class ThoughtWorker_IsCarryingRangedWeapon : ThoughtWorker
    {
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            return p.equipment.Primary != null && p.equipment.Primary.def.IsRangedWeapon;
        }
    }
}
