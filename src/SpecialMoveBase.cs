/*
 * The abstract base for special moves. Each move reports a melee and a ranged location and
 * implements one DoSpecialMove overload per attack kind, receiving the verb and the entry's string
 * args.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace SlayerWeaponBase
{
    public abstract class SpecialMoveBase
    {
        /*--------------*/
        /* 定数         */
        /*--------------*/

        public const string RACE_HUMANLIKE = "Humanlike";
        /// <summary>
        /// Race category args that SPM_Delica43 compares against RaceProps. Matching is exact and
        /// case-sensitive.
        /// </summary>
        public const string RACE_ANIMAL = "Animal";
        public const string RACE_MECHANOID = "Mechanoid";
        public const string RACE_INSECTOID = "Insectoid";

        /*--------------*/
        /* プロパティ   */
        /*--------------*/

        public abstract SpecialMoveLocationML GetLocationML { get; }
        /// <summary>
        /// SpecialMoveController runs a move only for calls whose location equals the one reported
        /// here.
        /// </summary>
        public abstract SpecialMoveLocationRG GetLocationRG { get; }
        
        protected SpecialMoveBase() { }

        /// <summary>
        /// 特殊効果を発動させます
        /// </summary>
        /// <param name="melee"></param>
        /// <param name="args"></param>
        public abstract void DoSpecialMove(SWB_Verb_MeleeAttack melee, List<string> args);
        /// <summary>
        /// 特殊効果を発動させます
        /// </summary>
        /// <param name="range"></param>
        /// <param name="args"></param>
        public abstract void DoSpecialMove(SWB_Verb_RangedAttack range, List<string> args);
        
    }
}
