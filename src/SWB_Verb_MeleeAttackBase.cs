/*
 * Extends RimWorld's melee attack verb with bookkeeping and hit helpers for weapons. Per-caster
 * counters (attack count, its maximum, an added-attack number) live in dictionaries keyed by the
 * casting Pawn. Per-weapon settings (an init flag, a slayer table, trait sets, secondary skills)
 * live in dictionaries keyed by the equipment def's name. All of these are created on first read
 * with zero, false or empty values. SetCooldown rewrites the tool cooldowns of the caster's
 * matching equipment and stores the earlier largest cooldown once per def in a static table, which
 * GetCooldownDefault reads back. The remaining virtual methods set hit and dodge chances and pick
 * hit and miss sounds, so subclasses can override them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.Sound;
using RimWorld;
using UnityEngine;
namespace SlayerWeaponBase {
    /// <summary>
    /// Copy from Verb_MeleeAttackDamage.
    /// </summary>
    public abstract class SWB_Verb_MeleeAttackBase : Verb_MeleeAttack {
        #region constant value
        public const string PROP_BASE_MLW_COOLDOWN = "MeleeWeapon_Cooldown";
        public const string MLW_COOLDOWN_F = "meleeWeaponCooldownFast";
        public const string ADD_ATTACK_NUM = "addAttackNum";

        public const string RACE_HUMANLIKE = "Humanlike";
        public const string RACE_ANIMAL = "Animal";
        public const string RACE_MECHANOID = "Mechanoid";
        public const string RACE_INSECTOID = "Insectoid";
        #endregion

        #region public property
        /// <summary>
        /// Read-only view of the target that the base Verb keeps in currentTarget.
        /// </summary>
        public LocalTargetInfo CurrentTarget {
            get { return currentTarget; }
        }

        public int m_skillBonusRatio = 10;
        public bool m_ColonistOnly = false;
        #endregion

        #region privarte property
        /// <summary>
        /// Keyed by Pawn, so one verb instance keeps separate counts for each caster that uses it;
        /// no entry is ever removed in this class.
        /// </summary>
        private Dictionary<Pawn, int> _AttackCountMax = new Dictionary<Pawn, int>();
        private Dictionary<Pawn, int> _AttackCount = new Dictionary<Pawn, int>();
        private Dictionary<Pawn, int> _AddAttackNum = new Dictionary<Pawn, int>();
        #endregion

        #region AttackCountMax
        /// <summary>
        /// With a caster, the getter returns that caster's entry, inserting 0 first if it is
        /// absent; with no caster it returns 0 and stores nothing. The setter needs a non-null
        /// CasterPawn, because a null Dictionary key throws ArgumentNullException.
        /// </summary>
        public int m_AttackCountMax {
            get {
                if (this.CasterPawn == null) {
                    return 0;
                } else {
                    if (!(this._AttackCountMax.ContainsKey(this.CasterPawn))) {
                        this._AttackCountMax[this.CasterPawn] = 0;
                    }
                    return this._AttackCountMax[this.CasterPawn];
                }
            }
            set { this._AttackCountMax[this.CasterPawn] = value; }
        }
        #endregion

        #region AttackCount
        /// <summary>
        /// Same lazy-zero, per-caster pattern as m_AttackCountMax, with the same non-null caster
        /// requirement when setting.
        /// </summary>
        public int m_AttackCount {
            get {
                if (this.CasterPawn == null) {
                    return 0;
                } else {
                    if (!(this._AttackCount.ContainsKey(this.CasterPawn))) {
                        this._AttackCount[this.CasterPawn] = 0;
                    }
                    return this._AttackCount[this.CasterPawn];
                }
            }
            set { this._AttackCount[this.CasterPawn] = value; }
        }

        /// <summary>
        /// Clears only the current caster's count; that caster's maximum and added-attack entries
        /// keep their values.
        /// </summary>
        protected void ResetCount() {
            this.m_AttackCount = 0;
        }
        #endregion

        #region AddAttackNum
        /// <summary>
        /// Per-caster value with the same lazy-zero getter and non-null caster requirement as the
        /// other counters.
        /// </summary>
        public int m_AddAttackNum {
            get {
                if (this.CasterPawn == null) {
                    return 0;
                } else {
                    if (!(this._AddAttackNum.ContainsKey(this.CasterPawn))) {
                        this._AddAttackNum[this.CasterPawn] = 0;
                    }
                    return this._AddAttackNum[this.CasterPawn];
                }
            }
            set { this._AddAttackNum[this.CasterPawn] = value; }
        }
        #endregion

        #region Init configured
        /// <summary>
        /// Keyed by the equipment def's name rather than by the Thing, so every weapon of one def
        /// that reaches this verb instance shares one flag.
        /// </summary>
        private Dictionary<string, bool> _InitConfigured = new Dictionary<string, bool>();

        /// <summary>
        /// Without owner equipment the getter answers false and the setter does nothing; otherwise
        /// the first read stores false for that def.
        /// </summary>
        public bool m_InitConfigured {
            get {
                if (this.ownerEquipment == null) {
                    return false;
                } else {
                    String key = this.ownerEquipment.def.defName;
                    if (!(this._InitConfigured.ContainsKey(key))) {
                        this._InitConfigured[key] = false;
                    }
                    return this._InitConfigured[key];
                }
            }
            set {
                if (this.ownerEquipment == null) {
                } else {
                    String key = this.ownerEquipment.def.defName;
                    this._InitConfigured[key] = value;
                }
            }
        }
        #endregion

        #region cooldown defaults for save data by def

        /// <summary>
        /// Static, so it is shared by every instance and subclass; it maps a def name to the tool
        /// cooldown recorded before SetCooldown first changed it.
        /// </summary>
        public static Dictionary<string, float> m_CooldownDefaults = new Dictionary<string, float>();
        #endregion

        #region Slayers
        private Dictionary<string, Dictionary<string, float>> _Slayers = new Dictionary<string, Dictionary<string, float>>();

        /// <summary>
        /// Returns null when the verb has no owner equipment, so callers must check before using
        /// it; otherwise the first read creates an empty table for the def name.
        /// </summary>
        public Dictionary<string, float> m_Slayers {
            get {
                if (this.ownerEquipment == null) {
                    return null;
                } else {
                    String key = this.ownerEquipment.def.defName;
                    if (!(this._Slayers.ContainsKey(key))) {
                        this._Slayers[key] = new Dictionary<string, float>();
                    }
                    return this._Slayers[key];
                }
            }
            set {
                if (this.ownerEquipment == null) {
                } else {
                    String key = this.ownerEquipment.def.defName;
                    this._Slayers[key] = value;
                }
            }
        }

        #endregion

        #region Traits
        private Dictionary<string, List<TraitSet>> _Traits = new Dictionary<string, List<TraitSet>>();
        /// <summary>
        /// Same per-def lazy creation as m_Slayers, including the null result when there is no
        /// owner equipment.
        /// </summary>
        public List<TraitSet> m_Traits {
            get {
                if (this.ownerEquipment == null) {
                    return null;
                } else {
                    String key = this.ownerEquipment.def.defName;
                    if (!(this._Traits.ContainsKey(key))) {
                        this._Traits[key] = new List<TraitSet>();
                    }
                    return this._Traits[key];
                }
            }
            set {
                if (this.ownerEquipment == null) {
                } else {
                    String key = this.ownerEquipment.def.defName;
                    this._Traits[key] = value;
                }
            }
        }
        #endregion

        #region SecondarySkills
        private Dictionary<string, List<SecondarySkill>> _SecondarySkills = new Dictionary<string, List<SecondarySkill>>();
        /// <summary>
        /// Same per-def lazy creation as m_Slayers; the setter replaces the whole list for the def
        /// and is ignored without equipment.
        /// </summary>
        public List<SecondarySkill> m_SecondarySkills {
            get {
                if (this.ownerEquipment == null) {
                    return null;
                } else {
                    String key = this.ownerEquipment.def.defName;
                    if (!(this._SecondarySkills.ContainsKey(key))) {
                        this._SecondarySkills[key] = new List<SecondarySkill>();
                    }
                    return this._SecondarySkills[key];
                }
            }
            set {
                if (this.ownerEquipment == null) {
                } else {
                    String key = this.ownerEquipment.def.defName;
                    this._SecondarySkills[key] = value;
                }
            }
        }
        #endregion

        #region cooldown
        /// <summary>
        /// Needs CasterPawn and its equipment tracker. Items are matched by def name, and
        /// item.def.tools holds the def's own Tool objects, so the new cooldown applies to every
        /// thing of that def, not just one item.
        /// </summary>
        protected void SetCooldown(SlayerWeaponBase uniqueProperties, float coolDown) {
            foreach (ThingWithComps item in this.CasterPawn.equipment.AllEquipmentListForReading) {
                if (item.def.defName == uniqueProperties.defName) {
                    // Keeps the largest tool time. With tools at 1.5 and 2.6, 2.6 is recorded;
                    // with a single tool at 1.5, 1.5.
                    float defaultCooldown = 0f;
                    foreach (Tool tool in item.def.tools) {
                        defaultCooldown = Math.Max(defaultCooldown, tool.cooldownTime);
                        tool.cooldownTime = coolDown;
                    }
                    // Stored under ownerEquipment's def, and only on the first call, so a later
                    // call cannot replace the default with an already-lowered time. Example: tools
                    // at 1.5 and 2.6 set to 1.0 record 2.6; a second call computes 1.0, but 2.6
                    // stays.
                    SetCooldownDefault(defaultCooldown);
                }
            }
        }
        /// <summary>
        /// Needs a non-null ownerEquipment; the first write for each def name wins and later values
        /// are ignored.
        /// </summary>
        protected void SetCooldownDefault(float defaultCooldown) {
            ThingDef def = this.ownerEquipment.def;
            if (!(m_CooldownDefaults.ContainsKey(def.defName))) {
                m_CooldownDefaults[def.defName] = defaultCooldown;
            }
        }
        /// <summary>
        /// Falls back to 2.0 when no value has yet been recorded for this def.
        /// </summary>
        protected float GetCooldownDefault() {
            float defaultCooldown = 2.0f;
            ThingDef def = this.ownerEquipment.def;
            if (m_CooldownDefaults.ContainsKey(def.defName)) {
                defaultCooldown = m_CooldownDefaults[def.defName];
            }
            return defaultCooldown;
        }
        #endregion

        #region Trait
        /// <summary>
        /// object.Equals(null, trait) is true only for a null trait, which gives false; otherwise
        /// the trait matches only when its Degree equals degree exactly, which defaults to 0.
        /// </summary>
        protected bool HasTrait(Trait trait, int degree=0) {
            if (object.Equals(null, trait)) return false;
            return trait.Degree == degree;
        }
        #endregion

        #region スロットで使われているverbからのコピー

        /// <summary>攻撃の命中率</summary>
        protected virtual float GetNonMissChance(LocalTargetInfo target) {
            if (surpriseAttack) {
                return 1.0f; // 奇襲ならば絶対の有効
            }
            if (IsTargetImmobile(target)) {
                return 1.0f; // 対象が動かなくされていたら絶対の有効
            }
            // The caster is read only on this path, so CasterPawn must be set unless one of the
            // checks above has already returned.
            return CasterPawn.GetStatValue(StatDefOf.MeleeHitChance);
        }

        /// <summary>攻撃回避率</summary>
        protected virtual float GetDodgeChance(LocalTargetInfo target) {
            if (surpriseAttack) {
                return 0.0f; // 奇襲ならば絶対に有効
            }
            if (IsTargetImmobile(target)) {
                return 0.0f; // 対象が動かなくされていたら絶対に有効
            }
            Pawn pawn = target.Thing as Pawn;
            if (pawn == null) {
                return 0.0f;  // pawn以外では回避できない
            }
            Stance_Busy stance_Busy = pawn.stances.curStance as Stance_Busy;
            // Code returns 0 when the target is busy with a verb whose range is not melee, such as
            // a ranged attack in progress; a target busy with a melee verb can still dodge.
            if (stance_Busy != null && stance_Busy.verb != null && !stance_Busy.verb.verbProps.MeleeRange) {
                return 0.0f; // 対象が近接攻撃している最中は回避できない
            }
            // Uses the target's own stat, while the hit chance uses the caster's.
            return pawn.GetStatValue(StatDefOf.MeleeDodgeChance);
        }

        /// <summary>攻撃対象が動けない状態なのか判定</summary>
        protected virtual bool IsTargetImmobile(LocalTargetInfo target) {
            // target.Thing must be non-null, because its def is read on the next line.
            Thing thing = target.Thing;
            Pawn pawn = thing as Pawn;
            // True for any non-pawn thing or a downed pawn. The posture call is reached only for
            // an upright Pawn-category thing, because || stops at the first true clause. Example:
            // a wall gives true, so the hit chance is 1.0 and dodge is 0.
            return !(thing.def.category == ThingCategory.Pawn && !pawn.Downed) || pawn.GetPosture() != PawnPosture.Standing;
        }

		/// <summary>攻撃命中音（pawn用）</summary>
		protected virtual SoundDef SoundHitPawn() {
			// 武器＋素材
            if (this.ownerEquipment != null && this.ownerEquipment.Stuff != null) {
                // The damage def's armor category picks the stuff sound: Sharp uses the sharp
                // sound, anything else the blunt one. If the chosen sound is undefined, the other
                // one is not tried and control falls through to the race sound.
                if (this.verbProps.meleeDamageDef.armorCategory == DamageArmorCategoryDefOf.Sharp) {
                    if (!(this.ownerEquipment.Stuff.stuffProps.soundMeleeHitSharp.NullOrUndefined())) {
                        return this.ownerEquipment.Stuff.stuffProps.soundMeleeHitSharp;
                    }
                }
                else if (!(this.ownerEquipment.Stuff.stuffProps.soundMeleeHitBlunt.NullOrUndefined())) {
                    return this.ownerEquipment.Stuff.stuffProps.soundMeleeHitBlunt; 
                }
            }
            // 人種ごとの音
			if (this.CasterPawn != null && !(this.CasterPawn.def.race.soundMeleeHitPawn.NullOrUndefined())) {
                return this.CasterPawn.def.race.soundMeleeHitPawn;
			}
			// 既定値
			return SoundDefOf.Pawn_Melee_Punch_HitPawn;
		}
		
		/// <summary>攻撃命中音（建物用）</summary>
		protected virtual SoundDef SoundHitBuilding() {
            // 武器＋素材
            if (this.ownerEquipment != null && this.ownerEquipment.Stuff != null) {
                // Same selection order as SoundHitPawn, ending with the race's building-hit sound
                // and then the building punch default.
                if (this.verbProps.meleeDamageDef.armorCategory == DamageArmorCategoryDefOf.Sharp) {
                    if (!(this.ownerEquipment.Stuff.stuffProps.soundMeleeHitSharp.NullOrUndefined())) {
                        return this.ownerEquipment.Stuff.stuffProps.soundMeleeHitSharp;
                    }
                }
                else if (!(this.ownerEquipment.Stuff.stuffProps.soundMeleeHitBlunt.NullOrUndefined())) {
                    return this.ownerEquipment.Stuff.stuffProps.soundMeleeHitBlunt;
                }
            }
			// 人種ごとの音
			if (this.CasterPawn != null && !(this.CasterPawn.def.race.soundMeleeHitBuilding.NullOrUndefined())) {
				return this.CasterPawn.def.race.soundMeleeHitBuilding;
            }
			// 既定値
			return SoundDefOf.Pawn_Melee_Punch_HitBuilding;
		}
		
		/// <summary>攻撃回避音</summary>
		protected virtual SoundDef SoundMiss() {
			// 人種ごとの音
			if (this.CasterPawn != null && !(this.CasterPawn.def.race.soundMeleeMiss.NullOrUndefined())) {
				// Miss sounds ignore the weapon and its stuff; only the caster's race sound or the
				// punch default can be returned.
				return this.CasterPawn.def.race.soundMeleeMiss;
			}
			// 既定値
			return SoundDefOf.Pawn_Melee_Punch_Miss;
        }
		#endregion
    }
}
