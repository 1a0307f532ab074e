/*
 * Plain mutable holder for three integer coordinates x, y and z.
 */
using Verse;
using Verse.Sound;
using RimWorld;

namespace SlayerWeaponBase
{
    public class CasterPos {
        public int x;
        public int y;
        public int z;
    }
}
