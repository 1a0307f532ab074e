/*
 * Subclasses of SPM_ReloadOnEnemeyDown that keep its behaviour but report NONE for the other
 * attack kind.
 */
using RimWorld;

namespace SlayerWeaponBase
{
    /// <summary>
    /// RELOAD_ON_ENEMY_DOWN（リロード数加算・近接発動用）
    /// </summary>
    public class SPM_ReloadOnEnemeyDownML : SPM_ReloadOnEnemeyDown
    {
        public override SpecialMoveLocationRG GetLocationRG { get { return SpecialMoveLocationRG.NONE; } }
    }

    /// <summary>
    /// RELOAD_ON_ENEMY_DOWN（リロード数加算・遠距離発動用）
    /// </summary>
    public class SPM_ReloadOnEnemeyDownRG : SPM_ReloadOnEnemeyDown
    {
        public override SpecialMoveLocationML GetLocationML { get { return SpecialMoveLocationML.NONE; } }
    }
}
