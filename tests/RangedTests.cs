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

        Assert.False(verb.TryStartCastOn(target));
        Assert.Equal(0, def.verbs[0].burstShotCount);
        Assert.Equal(0f, def.verbs[0].warmupTime);
        Assert.Equal(0.1f, def.statBases[0].value);
        // 20 slots + 4 extra shots (1 + Shooting 10 / 10 + burst 3 - 1): the count runs down from 24, fires at 4..0, refills at -1.
        Assert.Equal(Host.Pattern((false, 18), (true, 5), (false, 3)), Host.Casts(verb, target, 26));
        Assert.Equal(5f, shooter.records.GetValue(RecordDefOf.ShotsFired));
        Assert.Equal(22, verb.m_AttackCount);

        shooter.Position = new IntVec3(1, 0, 2);
        Assert.False(verb.TryStartCastOn(target));
        Assert.Equal(23, verb.m_AttackCount);
    }

    [Fact]
    public void SlayerRatioScalesAClonedProjectile()
    {
        WeaponDef def = Host.Rifle("RangedRatio");
        def.rg_slayerProps = new List<SlayerProperty> { new SlayerProperty { targetDefName = "Humanlike", slayerRatio = 1.25f } };
        Pawn target = Host.Pawn(9);

        Host.Casts(Host.Verb<SWB_Verb_RangedAttack>(Host.Pawn(1, brawler: true), def), target, 20);

        // The first shot of a cycle with 3 extra shots: 10 x 1.25, truncated.
        Assert.Equal(88, target.HitPoints);
        Assert.Equal(10, Host.Bullet.projectile.damageAmountBase);
    }

    [Fact]
    public void ReloadOnEnemyDownRefillsTheShotsWhenTheTargetIsDown()
    {
        WeaponDef def = Host.Rifle("RangedReload", new SlayerSpecialMove { effect = "RELOAD_ON_ENEMY_DOWN_RG" });
        SWB_Verb_RangedAttack verb = Host.Verb<SWB_Verb_RangedAttack>(Host.Pawn(1, brawler: true), def);
        Pawn target = Host.Pawn(9);
        target.Downed = true;

        Assert.Equal(Host.Pattern((false, 19), (true, 1)), Host.Casts(verb, target, 20));
        Assert.Equal(verb.m_AddAttackNum, verb.m_AttackCount);
    }
}
