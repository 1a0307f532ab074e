/*
 * Defines the weapon def type SlayerWeaponBase and the small data classes its fields hold, with
 * separate ml_ (short range) and rg_ (long range) field sets. As a ThingDef subclass, its public
 * fields are the ones a def's XML can set. A static table maps trait aliases to TraitInfo name and
 * degree pairs, and AddTraitInfoByAlias appends the entries for the given aliases to a trait list.
 * Each special move entry pairs an effect alias, which SpecialMoveController resolves, with string
 * args that are passed to the move.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;

using SlayerWeaponBase;

using HarmonyLib;

namespace SlayerWeaponBase
{
    /// <summary>
    /// A plain data holder for the ml_secondarySkills and rg_secondarySkills lists.
    /// </summary>
    public class SecondarySkill
    {
        public SkillDef skill;
        public float ratio;
        public float lernValue;
    }

    /// <summary>
    /// effect must equal a key of SpecialMoveController's table, such as "DELICA43", or the entry
    /// is skipped. args reaches the move unchanged, for example ["Humanlike", "Insectoid"] for
    /// DELICA43.
    /// </summary>
    public class SlayerSpecialMove
    {
        public string effect;
        public List<string> args;
    }

    /// <summary>
    /// The element type of ml_slayerProps and rg_slayerProps.
    /// </summary>
    public class SlayerProperty
    {
        /// <summary>
        /// ダメージ対象と対象でないものを分けるKeyValues値
        /// </summary>
        public string targetDefName;

        /// <summary>
        /// ダメージ対象に対するダメージ倍率
        /// </summary>
        public float slayerRatio;
    }

    /// <summary>
    /// Names a trait by its def name string plus a degree. Several aliases share one def name and
    /// differ only by degree.
    /// </summary>
    public class TraitInfo
    {
        public string traitDefName;
        public int degree;
    }

    /// <summary>
    /// The same pairing as TraitInfo, but it holds a TraitDef reference instead of the def's name.
    /// </summary>
    public class TraitSet
    {
        public TraitDef traitDef;
        public int degree;
    }

    /// <summary>
    /// The melee verb patch and the ranged-weapon thought worker read this def by an as-cast of the
    /// primary equipment's def. Any other def yields null there, and the default behaviour applies.
    /// </summary>
    public class SlayerWeaponBase : ThingDef
    {
        #region 静的フィールド

        /// <summary>
        /// Alias-to-TraitInfo templates. Keys use the default case-sensitive string comparison, so
        /// "tooSmart" matches but "toosmart" does not.
        /// </summary>
        private static readonly Dictionary<string, TraitInfo> TraitHash;

        #endregion

        #region フィールド

        /// <summary>
        /// 近距離武器の対象出力リスト
        /// </summary>
        public List<SlayerProperty> ml_slayerProps;

        /// <summary>
        /// 近距離武器の連続コマンド発動回数
        /// </summary>
        public int ml_addAttackNum;

        /// <summary>
        /// 近距離スキル修正割合
        /// </summary>
        public float ml_skillBonusRatio;

        /// <summary>
        /// 近距離特性のアイテム定義名リスト
        /// </summary>
        public List<string> ml_traitAliases;

        /// <summary>
        /// 近距離特性定義情報のリスト
        /// </summary>
        public List<TraitInfo> ml_traitInfos;

        /// <summary>
        /// 近距離プレイヤー専用フラグ
        /// </summary>
        public bool ml_colonistOnly;

        /// <summary>
        /// 近距離モーション追加イベント一覧
        /// </summary>
        public List<SlayerSpecialMove> ml_specialMoves;

        /// <summary>
        /// SwordSkillSlayer互換：近距離使用時に込みで経験を積むスキル定義
        /// </summary>
        public List<SecondarySkill> ml_secondarySkills;


        /// <summary>
        /// 遠距離武器の対象出力リスト
        /// </summary>
        public List<SlayerProperty> rg_slayerProps;

        /// <summary>
        /// 遠距離武器の重ね撃ち発動回数
        /// </summary>
        public int rg_addAttackNum;

        /// <summary>
        /// 遠距離スキル修正割合
        /// </summary>
        public float rg_skillBonusRatio;

        /// <summary>
        /// 遠距離特性のアイテム定義名リスト
        /// </summary>
        public List<string> rg_traitAliases;

        /// <summary>
        /// 遠距離特性定義情報のリスト
        /// </summary>
        public List<TraitInfo> rg_traitInfos;

        /// <summary>
        /// 遠距離プレイヤー専用フラグ
        /// </summary>
        public bool rg_colonistOnly;

        /// <summary>
        /// ブローリングの幸せリアクション無効フラグ
        /// </summary>
        public bool rg_brawlerLikeThis;

        /// <summary>
        /// 遠距離モーション追加イベント一覧
        /// </summary>
        public List<SlayerSpecialMove> rg_specialMoves;

        /// <summary>
        /// SwordSkillSlayer互換：何らかの攻撃使用時に込みで経験を積むスキル定義
        /// </summary>
        public List<SecondarySkill> rg_secondarySkills;

        #endregion

        #region 静的メソッド

        /// <summary>
        /// エイリアス文字列から特性定義情報を追加します
        /// </summary>
        /// <param name="aliases">エイリアスリスト</param>
        public static void AddTraitInfoByAlias(ref List<TraitInfo> traitInfos, params string[] aliases)
        {
            // traitInfos is passed by ref, so when the list is null the caller receives the newly
            // created one.
            if (traitInfos == null)
            {
                traitInfos = new List<TraitInfo>();
            }

            foreach (string s in aliases)
            {
                // Unknown aliases are skipped without any error, so a misspelt alias simply adds
                // nothing.
                if (TraitHash.ContainsKey(s))
                {
                    // This adds the shared template object itself, not a copy, so changing an
                    // added TraitInfo changes the template for later calls. Repeating an alias
                    // adds it twice.
                    traitInfos.Add(TraitHash[s]);
                }
            }

        }

        #endregion

        #region 静的コンストラクタ

        /// <summary>
        /// C# runs this once, before the first use of any static member, so AddTraitInfoByAlias
        /// always sees the full table.
        /// </summary>
        static SlayerWeaponBase()
        {
            // The first group maps aliases of single-degree traits to degree 0. The later group
            // maps several aliases onto one def name and lets the alias pick the degree; for
            // example, "jogger" is SpeedOffset at 2 and "slowpoke" is SpeedOffset at -1.
            TraitHash = new Dictionary<string, TraitInfo>();

            // 特性テンプレート追加
            TraitHash["nudist"] = new TraitInfo() { traitDefName = "Nudist", degree = 0 };
            TraitHash["bloodlust"] = new TraitInfo() { traitDefName = "Bloodlust", degree = 0 };
            TraitHash["kind"] = new TraitInfo() { traitDefName = "Kind", degree = 0 };
            TraitHash["psychopath"] = new TraitInfo() { traitDefName = "Psychopath", degree = 0 };
            TraitHash["cannibal"] = new TraitInfo() { traitDefName = "Cannibal", degree = 0 };
            TraitHash["abrasive"] = new TraitInfo() { traitDefName = "Abrasive", degree = 0 };
            TraitHash["tooSmart"] = new TraitInfo() { traitDefName = "TooSmart", degree = 0 };
            TraitHash["brawler"] = new TraitInfo() { traitDefName = "Brawler", degree = 0 };
            TraitHash["masochist"] = new TraitInfo() { traitDefName = "Masochist", degree = 0 };
            TraitHash["prosthophile"] = new TraitInfo() { traitDefName = "Prosthophile", degree = 0 };
            TraitHash["prosthophobe"] = new TraitInfo() { traitDefName = "Prosthophobe", degree = 0 };
            TraitHash["greenThumb"] = new TraitInfo() { traitDefName = "GreenThumb", degree = 0 };
            TraitHash["nightOwl"] = new TraitInfo() { traitDefName = "NightOwl", degree = 0 };
            TraitHash["greedy"] = new TraitInfo() { traitDefName = "Greedy", degree = 0 };
            TraitHash["jealous"] = new TraitInfo() { traitDefName = "Jealous", degree = 0 };
            TraitHash["ascetic"] = new TraitInfo() { traitDefName = "Ascetic", degree = 0 };
            TraitHash["gay"] = new TraitInfo() { traitDefName = "Gay", degree = 0 };
            // For these two aliases the alias and the def name differ in wording.
            TraitHash["misandrist"] = new TraitInfo() { traitDefName = "DislikesMen", degree = 0 };
            TraitHash["misogynist"] = new TraitInfo() { traitDefName = "DislikesWomen", degree = 0 };
            TraitHash["annoyingVoice"] = new TraitInfo() { traitDefName = "AnnoyingVoice", degree = 0 };
            TraitHash["creepyBreathing"] = new TraitInfo() { traitDefName = "CreepyBreathing", degree = 0 };
            TraitHash["pyromaniac"] = new TraitInfo() { traitDefName = "Pyromaniac", degree = 0 };
            TraitHash["wimp"] = new TraitInfo() { traitDefName = "Wimp", degree = 0 };
            TraitHash["nimble"] = new TraitInfo() { traitDefName = "Nimble", degree = 0 };
            TraitHash["fastLearner"] = new TraitInfo() { traitDefName = "FastLearner", degree = 0 };
            TraitHash["superImmune"] = new TraitInfo() { traitDefName = "SuperImmune", degree = 0 };

            // フロート
            TraitHash["slowpoke"] = new TraitInfo() { traitDefName = "SpeedOffset", degree = -1 };
            TraitHash["fastWalker"] = new TraitInfo() { traitDefName = "SpeedOffset", degree = 1 };
            TraitHash["jogger"] = new TraitInfo() { traitDefName = "SpeedOffset", degree = 2 };
            TraitHash["chemicalFascination"] = new TraitInfo() { traitDefName = "DrugDesire", degree = 2 };
            TraitHash["chemicalInterest"] = new TraitInfo() { traitDefName = "DrugDesire", degree = 1 };
            TraitHash["teetotaler"] = new TraitInfo() { traitDefName = "DrugDesire", degree = -1 };
            // NaturalMood runs from -2 to 2 with no degree-0 alias, and Nerves, Industriousness,
            // PsychicSensitivity and Beauty follow the same pattern.
            TraitHash["sanguine"] = new TraitInfo() { traitDefName = "NaturalMood", degree = 2 };
            TraitHash["optimist"] = new TraitInfo() { traitDefName = "NaturalMood", degree = 1 };
            TraitHash["pessimist"] = new TraitInfo() { traitDefName = "NaturalMood", degree = -1 };
            TraitHash["depressive"] = new TraitInfo() { traitDefName = "NaturalMood", degree = -2 };
            TraitHash["ironWilled"] = new TraitInfo() { traitDefName = "Nerves", degree = 2 };
            TraitHash["steadfast"] = new TraitInfo() { traitDefName = "Nerves", degree = 1 };
            TraitHash["nervous"] = new TraitInfo() { traitDefName = "Nerves", degree = -1 };
            TraitHash["volatile"] = new TraitInfo() { traitDefName = "Nerves", degree = -2 };
            TraitHash["neurotic"] = new TraitInfo() { traitDefName = "Neurotic", degree = 1 };
            TraitHash["veryNeurotic"] = new TraitInfo() { traitDefName = "Neurotic", degree = 2 };
            TraitHash["industrious"] = new TraitInfo() { traitDefName = "Industriousness", degree = 2 };
            TraitHash["hardWorker"] = new TraitInfo() { traitDefName = "Industriousness", degree = 1 };
            TraitHash["lazy"] = new TraitInfo() { traitDefName = "Industriousness", degree = -1 };
            TraitHash["slothful"] = new TraitInfo() { traitDefName = "Industriousness", degree = -2 };
            TraitHash["psychicallyHypersensitive"] = new TraitInfo() { traitDefName = "PsychicSensitivity", degree = 2 };
            TraitHash["psychicallySensitive"] = new TraitInfo() { traitDefName = "PsychicSensitivity", degree = 1 };
            TraitHash["psychicallyDull"] = new TraitInfo() { traitDefName = "PsychicSensitivity", degree = -1 };
            TraitHash["psychicallyDeaf"] = new TraitInfo() { traitDefName = "PsychicSensitivity", degree = -2 };
            TraitHash["carefulShooter"] = new TraitInfo() { traitDefName = "ShootingAccuracy", degree = 1 };
            TraitHash["triggerHappy"] = new TraitInfo() { traitDefName = "ShootingAccuracy", degree = -1 };
            TraitHash["beautiful"] = new TraitInfo() { traitDefName = "Beauty", degree = 2 };
            TraitHash["pretty"] = new TraitInfo() { traitDefName = "Beauty", degree = 1 };
            TraitHash["ugly"] = new TraitInfo() { traitDefName = "Beauty", degree = -1 };
            TraitHash["staggeringlyUgly"] = new TraitInfo() { traitDefName = "Beauty", degree = -2 };
        }

        #endregion

    }
}
