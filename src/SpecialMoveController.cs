/*
 * Maps each effect alias to one shared SpecialMoveBase instance and dispatches moves to them. The
 * static constructor fills the table with four built-in moves, and AddInstanceHash can register
 * more or replace one. The DoSpecialMove overloads take a verb, a location and one entry or a list
 * of entries. For each entry they look up its effect and call the move only when the move's
 * reported location equals the given one.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace SlayerWeaponBase
{
    /// <summary>
    /// 特殊効果の制御とインスタンスの管理を行います
    /// </summary>
    public class SpecialMoveController
    {
        /*--------------*/
        /* エイリアス   */
        /*--------------*/

        public const string ALIAS_SPM_DELICA43 = "DELICA43";
        public const string ALIAS_SPM_RELOAD_ON_ENEMY_DOWN = "RELOAD_ON_ENEMY_DOWN";
        public const string ALIAS_SPM_RELOAD_ON_ENEMY_DOWN_ML = "RELOAD_ON_ENEMY_DOWN_ML";
        public const string ALIAS_SPM_RELOAD_ON_ENEMY_DOWN_RG = "RELOAD_ON_ENEMY_DOWN_RG";

        /*--------------*/
        /* フィールド   */
        /*--------------*/

        private static Dictionary<string, SpecialMoveBase> _InstanceHash;

        /*--------------*/
        /* コンストラクタ */
        /*--------------*/

        static SpecialMoveController()
        {
            InitInstanceHash();
        }

        /*--------------*/
        /* メソッド     */
        /*--------------*/

        private static void InitInstanceHash()
        {
            // Add throws on a duplicate key, so each built-in alias appears once. The ML and RG
            // variants let a weapon limit the same effect to one attack kind.
            _InstanceHash = new Dictionary<string, SpecialMoveBase>();
            _InstanceHash.Add(ALIAS_SPM_DELICA43, new SPM_Delica43());
            _InstanceHash.Add(ALIAS_SPM_RELOAD_ON_ENEMY_DOWN, new SPM_ReloadOnEnemeyDown());
            _InstanceHash.Add(ALIAS_SPM_RELOAD_ON_ENEMY_DOWN_ML, new SPM_ReloadOnEnemeyDownML());
            _InstanceHash.Add(ALIAS_SPM_RELOAD_ON_ENEMY_DOWN_RG, new SPM_ReloadOnEnemeyDownRG());
        }

        /// <summary>
        /// The indexer overwrites an existing alias, built-in or not, instead of rejecting it.
        /// Because the static constructor has already run, later registrations are not reset.
        /// </summary>
        public static void AddInstanceHash<T>(string hashKey) where T : SpecialMoveBase, new()
        {
            _InstanceHash[hashKey] = new T();
        }

        public static SpecialMoveBase GetSpecialMoveInstance(string hashKey)
        {
            // Unknown aliases return null, which the DoSpecialMove overloads treat as nothing to
            // run.
            if (_InstanceHash.ContainsKey(hashKey))
            {
                return _InstanceHash[hashKey];
            }
            else return null;
        }

        public static void DoSpecialMove(SWB_Verb_MeleeAttack melee, SpecialMoveLocationML loc, List<SlayerSpecialMove> sspms)
        {
            if (sspms == null) return;
            foreach (SlayerSpecialMove sspm in sspms)
            {
                DoSpecialMove(melee, loc, sspm);
            }
        }
        public static void DoSpecialMove(SWB_Verb_MeleeAttack melee, SpecialMoveLocationML loc, SlayerSpecialMove sspm)
        {
            if (sspm == null) return;
            SpecialMoveBase sm = GetSpecialMoveInstance(sspm.effect);
            if(sm == null) return;
            // For example, a RELOAD_ON_ENEMY_DOWN_RG entry reports NONE for melee, so a melee call
            // at BEFORE_END skips it, while a ranged call at BEFORE_END runs it.
            if (sm.GetLocationML == loc)
            {
                sm.DoSpecialMove(melee, sspm.args);
            }
        }

        public static void DoSpecialMove(SWB_Verb_RangedAttack range, SpecialMoveLocationRG loc, List<SlayerSpecialMove> sspms)
        {
            if (sspms == null) return;
            foreach (SlayerSpecialMove sspm in sspms)
            {
                DoSpecialMove(range, loc, sspm);
            }
        }
        public static void DoSpecialMove(SWB_Verb_RangedAttack range, SpecialMoveLocationRG loc, SlayerSpecialMove sspm)
        {
            if (sspm == null) return;
            SpecialMoveBase sm = GetSpecialMoveInstance(sspm.effect);
            if (sm == null) return;
            if (sm.GetLocationRG == loc)
            {
                sm.DoSpecialMove(range, sspm.args);
            }
        }

    }
}
