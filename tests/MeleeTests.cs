/*
 * Drives SWB_Verb_MeleeAttack through Host's pawns and swords and checks the observable results:
 * the strike-then-wait cycle, who gets extra strikes, slayer damage ratios, skill learning,
 * misses, and special moves. Casting changes the shared weapon def and fills static state such as
 * m_CooldownDefaults, which is keyed by defName. For this reason each test, and each theory case,
 * gives its sword a distinct defName. Special moves are looked up by effect name, and a move from
 * another assembly has to be registered under its alias before the def that names it is cast.
 */
using System.Collections.Generic;
using RimWorld;
using SlayerWeaponBase;
using Verse;
using Xunit;
using WeaponDef = SlayerWeaponBase.SlayerWeaponBase;

public class MeleeTests
{
    [Fact]
    public void QualifyingWielderStrikesExtraTimesThenWaitsThroughTheRecordedCooldown()
    {
        WeaponDef def = Host.Sword("MeleeCycle");
        // The cooldown is changed before the first cast, which is the point at which the verb
        // records it.
        def.tools[0].cooldownTime = 1.5f;
        SWB_Verb_MeleeAttack verb = Host.Verb<SWB_Verb_MeleeAttack>(Host.Pawn(1, melee: 10, brawler: true), def);

        // 1 + 1 + (10 + 3) / 5 strikes, then the 15 slots of the recorded 1.5 s, then a new cycle.
        Assert.Equal(Host.Pattern((true, 4), (false, 15), (true, 1)), Host.Casts(verb, Host.Pawn(2), 20));
        // After a cast, the tool keeps a 0.1 s cooldown and the real 1.5 s lives only in the
        // static dictionary. At 0.1 s per slot, that gives the 15 waiting slots.
        Assert.Equal(0.1f, def.tools[0].cooldownTime);
        Assert.Equal(1.5f, SWB_Verb_MeleeAttackBase.m_CooldownDefaults["MeleeCycle"]);
    }

    [Fact]
    public void TraitAliasesFillANullTraitInfoList()
    {
        List<TraitInfo> traitInfos = null;
        // Starts from a null list passed by ref; "brawler" adds the Brawler trait and the unknown
        // alias adds nothing, so exactly one entry results.
        WeaponDef.AddTraitInfoByAlias(ref traitInfos, "brawler", "noSuchAlias");
        Assert.Equal("Brawler", Assert.Single(traitInfos).traitDefName);
    }

    [Theory]
    [InlineData(false, false, true)]
    [InlineData(true, true, false)]
    public void OtherWieldersStrikeOncePerCycle(bool brawler, bool colonistOnly, bool colonist)
    {
        // Case one is a colonist without the trait; case two is a brawler on a colonist-only
        // weapon who is not a colonist. Melee 20 would give extra strikes if either qualified, yet
        // both get one strike and then Sword's 2 s cooldown as 20 slots.
        WeaponDef def = Host.Sword("MeleeOnce" + brawler);
        def.ml_colonistOnly = colonistOnly;
        Pawn pawn = Host.Pawn(1, melee: 20, brawler: brawler);
        pawn.IsColonist = colonist;

        Assert.Equal(Host.Pattern((true, 1), (false, 20), (true, 1)), Host.Casts(Host.Verb<SWB_Verb_MeleeAttack>(pawn, def), Host.Pawn(2), 22));
    }

    [Fact]
    public void SlayerRatioMultipliesToolPowerOnlyForTheMatchingGroupAndIsRestored()
    {
        WeaponDef def = Host.Sword("MeleeRatio");
        // The target is a Human whose race is Humanlike, so only the 1.5 ratio applies and the
        // Insectoid entry must be ignored.
        def.ml_slayerProps = new List<SlayerProperty>
        {
            new SlayerProperty { targetDefName = "Humanlike", slayerRatio = 1.5f },
            new SlayerProperty { targetDefName = "Insectoid", slayerRatio = 3f },
        };
        SWB_Verb_MeleeAttack verb = Host.Verb<SWB_Verb_MeleeAttack>(Host.Pawn(1, brawler: true), def);
        Pawn target = Host.Pawn(2);

        Assert.True(verb.TryStartCastOn(target));
        // The strike deals power 10 × 1.5 = 15, taking the target from 100 to 85 hit points.
        Assert.Equal(85, target.HitPoints);
        // The tool's power is back at 10 after the strike, so the ratio does not build up across
        // casts.
        Assert.Equal(10f, def.tools[0].power);
    }

    [Fact]
    public void SkillsLearnOnlyOnMobileTargets()
    {
        Pawn pawn = Host.Pawn(1, brawler: true);
        SWB_Verb_MeleeAttack verb = Host.Verb<SWB_Verb_MeleeAttack>(pawn, Host.Sword("MeleeLearn"));
        Pawn downed = Host.Pawn(2);
        // Hitting a downed pawn must grant no experience; the next cast at a standing pawn grants
        // both Melee and Crafting experience, the latter matching Sword's lernValue of 100.
        downed.Downed = true;

        verb.TryStartCastOn(downed);
        Assert.Equal(0f, pawn.skills.GetSkill(SkillDefOf.Melee).xpSinceLastLevel);
        verb.TryStartCastOn(Host.Pawn(3));
        Assert.Equal(250f, pawn.skills.GetSkill(SkillDefOf.Melee).xpSinceLastLevel);
        Assert.Equal(100f, pawn.skills.GetSkill(Host.Crafting).xpSinceLastLevel);
    }

    [Theory]
    [InlineData(0f, 0f)]
    [InlineData(1f, 1f)]
    public void MissesAndDodgesDealNoDamage(float hitChance, float dodgeChance)
    {
        // Case (0, 0) means the caster never hits; case (1, 1) means it always hits but the target
        // always dodges. Either way the cast returns false and the target keeps 100 hit points.
        ThingDef casterDef = new ThingDef { defName = "Caster", category = ThingCategory.Pawn, race = Host.Human.race };
        casterDef.statBases.Add(new StatModifier { stat = StatDefOf.MeleeHitChance, value = hitChance });
        ThingDef targetDef = new ThingDef { defName = "Target", category = ThingCategory.Pawn, race = Host.Human.race };
        targetDef.statBases.Add(new StatModifier { stat = StatDefOf.MeleeDodgeChance, value = dodgeChance });
        Pawn target = Host.Pawn(2, def: targetDef);

        Assert.False(Host.Verb<SWB_Verb_MeleeAttack>(Host.Pawn(1, brawler: true, def: casterDef), Host.Sword("MeleeRoll" + hitChance)).TryStartCastOn(target));
        Assert.Equal(100, target.HitPoints);
    }

    [Theory]
    [InlineData("Humanlike", 1f)]
    [InlineData("Animal", 0.98f)]
    public void Delica43FeedsTheCasterUpToMaxForMatchingTargetsAndUnknownMovesAreSkipped(string arg, float food)
    {
        // The unknown effect must be skipped without stopping DELICA43. A Humanlike argument
        // matches the Human target and fills food from 0.98 to its maximum of 1, while Animal
        // leaves it at 0.98.
        WeaponDef def = Host.Sword("MeleeDelica" + arg,
            new SlayerSpecialMove { effect = "NO_SUCH_MOVE" },
            new SlayerSpecialMove { effect = "DELICA43", args = new List<string> { arg } });
        Pawn pawn = Host.Pawn(1, brawler: true);
        pawn.needs.food.CurLevel = 0.98f;

        Host.Verb<SWB_Verb_MeleeAttack>(pawn, def).TryStartCastOn(Host.Pawn(2));

        Assert.Equal(food, pawn.needs.food.CurLevel);
    }

    [Fact]
    public void ReloadOnEnemyDownResetsTheCountWhenTheTargetDies()
    {
        SWB_Verb_MeleeAttack verb = Host.Verb<SWB_Verb_MeleeAttack>(Host.Pawn(1, brawler: true),
            Host.Sword("MeleeReload", new SlayerSpecialMove { effect = "RELOAD_ON_ENEMY_DOWN_ML" }));
        Pawn target = Host.Pawn(2);
        // 10 hit points is no more than one unscaled strike of power 10, so the first cast kills
        // the target.
        target.HitPoints = 10;

        verb.TryStartCastOn(target);

        Assert.True(target.Dead);
        Assert.Equal(0, verb.m_AttackCount);
    }

    public class CountingMove : SpecialMoveBase
    {
        /// <summary>
        /// Static and never reset, so the expected 1 relies on this move being cast only once per
        /// test run.
        /// </summary>
        public static int Calls;
        public override SpecialMoveLocationML GetLocationML { get { return SpecialMoveLocationML.BEFORE_DAM; } }
        /// <summary>
        /// NONE keeps the move from running on ranged casts.
        /// </summary>
        public override SpecialMoveLocationRG GetLocationRG { get { return SpecialMoveLocationRG.NONE; } }
        public override void DoSpecialMove(SWB_Verb_MeleeAttack melee, List<string> args) { Calls++; }
        public override void DoSpecialMove(SWB_Verb_RangedAttack range, List<string> args) { }
    }

    [Fact]
    public void MoveOfAnotherModRunsUnderItsAliasAtItsLocation()
    {
        // Registered before the def is built, so the effect name resolves when the sword strikes.
        SpecialMoveController.AddInstanceHash<CountingMove>("OTHER_MOD_MOVE");
        WeaponDef def = Host.Sword("MeleeOtherMod", new SlayerSpecialMove { effect = "OTHER_MOD_MOVE" });

        Host.Verb<SWB_Verb_MeleeAttack>(Host.Pawn(1, brawler: true), def).TryStartCastOn(Host.Pawn(2));

        Assert.Equal(1, CountingMove.Calls);
    }
}
