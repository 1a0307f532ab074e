/*
 * Suppresses the base carrying-ranged-weapon thought when the primary equipment's def is a
 * SlayerWeaponBase with rg_brawlerLikeThis set. In every other case it returns the base worker's
 * result.
 */
using RimWorld;
using Verse;

namespace SlayerWeaponBase
{
    public class ThoughtWorker_IsCarryingRangedWeaponEx : ThoughtWorker_IsCarryingRangedWeapon
    {
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            if(p.equipment.Primary != null)
            {
                SlayerWeaponBase thingdef = p.equipment.Primary.def as SlayerWeaponBase;
                if(!object.Equals(null, thingdef) && thingdef.rg_brawlerLikeThis)
                {
                    return false;
                }
            }
            return base.CurrentStateInternal(p);
        }
    }
}
