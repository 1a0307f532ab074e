/*
 * Drives SWB_Verb_RangedAttack through Host's rifles and checks how it counts down shots, scales
 * projectiles and reacts to a downed target. The first cast rewrites the shared def, setting its
 * burst and warmup to 0 and its cooldown stat to 0.1. After that, each cast moves a per-verb
 * counter that stays silent through the cooldown slots and fires in the last few. Projectiles are
 * taken from the verb's Projectile property and scaled on a copy.
 */
using System.Collections.Generic;
using RimWorld;
using SlayerWeaponBase;
using Verse;
using Xunit;
using WeaponDef = SlayerWeaponBase.SlayerWeaponBase;

public class RangedTests
{
    [Fact]
    public void QualifyingShooterFiresInTheLastSlotsAndMovingRefills()
    {
        WeaponDef def = Host.Rifle("RangedCycle");
        Pawn shooter = Host.Pawn(1, shooting: 10, brawler: true);
        SWB_Verb_RangedAttack verb = Host.Verb<SWB_Verb_RangedAttack>(shooter, def);
        Pawn target = Host.Pawn(9);

        // This first cast fires nothing; it rewrites the def's verb and cooldown stat, which the
        // next three asserts check.
        Assert.False(verb.TryStartCastOn(target));
        Assert.Equal(0, def.verbs[0].burstShotCount);
        Assert.Equal(0f, def.verbs[0].warmupTime);
        Assert.Equal(0.1f, def.statBases[0].value);
        // 15 slots of the stat's 1.5 s + 4 extra shots (1 + Shooting 10 / 10 + burst 3 - 1): the count runs down from 19, fires at 4..0, refills at -1.
        Assert.Equal(Host.Pattern((false, 13), (true, 5), (false, 3)), Host.Casts(verb, target, 21));
        // The ShotsFired record counts exactly the five true casts.
        Assert.Equal(5f, shooter.records.GetValue(RecordDefOf.ShotsFired));
        Assert.Equal(17, verb.m_AttackCount);

        shooter.Position = new IntVec3(1, 0, 2);
        // Moving the shooter one cell makes the cast return false and raises the count from 17 to
        // 18 instead of consuming it.
        Assert.False(verb.TryStartCastOn(target));
        Assert.Equal(18, verb.m_AttackCount);

        // A second rifle of the def keeps the burst, though the shared verb's burst is now 0.
        SWB_Verb_RangedAttack second = Host.Verb<SWB_Verb_RangedAttack>(Host.Pawn(3, shooting: 10, brawler: true), def);
        // No separate first cast is made here, so the silent run is 14 slots, one more than above.
        // The five shots show the extra count was worked out from the original burst of 3 rather
        // than the 0 left on the def.
        Assert.Equal(Host.Pattern((false, 14), (true, 5)), Host.Casts(second, target, 19));
    }

    [Fact]
    public void SlayerRatioScalesAClonedProjectile()
    {
        WeaponDef def = Host.Rifle("RangedRatio");
        def.rg_slayerProps = new List<SlayerProperty> { new SlayerProperty { targetDefName = "Humanlike", slayerRatio = 1.25f } };
        Pawn target = Host.Pawn(9);

        Host.Casts(Host.Verb<SWB_Verb_RangedAttack>(Host.Pawn(1, brawler: true), def), target, 15);

        // The first shot of a cycle with 3 extra shots: 10 x 1.25, truncated.
        Assert.Equal(88, target.HitPoints);
        // The Bullet def still deals 10, so the 1.25 scaling was applied to a copy.
        Assert.Equal(10, Host.Bullet.projectile.damageAmountBase);
    }

    class LoadedShellVerb : SWB_Verb_RangedAttack
    {
        /// <summary>
        /// Returns a fresh 30-damage shell on each call, in place of the def's 10-damage bullet.
        /// </summary>
        public override ThingDef Projectile { get { return new ThingDef { defName = "Shell", thingClass = typeof(Projectile), projectile = new ProjectileProperties { damageAmountBase = 30 } }; } }
    }

    [Fact]
    public void TheLoadedProjectileIsTheOneFired()
    {
        Pawn target = Host.Pawn(9);

        Host.Casts(Host.Verb<LoadedShellVerb>(Host.Pawn(1, brawler: true), Host.Rifle("RangedShell")), target, 15);

        // Fifteen casts reach only the first shot of the cycle; 100 − 30 = 70 shows the shell was
        // fired and not the bullet.
        Assert.Equal(70, target.HitPoints);
    }

    [Fact]
    public void ReloadOnEnemyDownRefillsTheShotsWhenTheTargetIsDown()
    {
        WeaponDef def = Host.Rifle("RangedReload", new SlayerSpecialMove { effect = "RELOAD_ON_ENEMY_DOWN_RG" });
        SWB_Verb_RangedAttack verb = Host.Verb<SWB_Verb_RangedAttack>(Host.Pawn(1, brawler: true), def);
        Pawn target = Host.Pawn(9);
        target.Downed = true;

        Assert.Equal(Host.Pattern((false, 14), (true, 1)), Host.Casts(verb, target, 15));
        // Hitting the downed target makes the move reset the count to the verb's extra-shot
        // number.
        Assert.Equal(verb.m_AddAttackNum, verb.m_AttackCount);
    }
}
