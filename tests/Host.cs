// The host's part for the tests, as the example does it: defs, pawns, equipment and verbs on the stand-in.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;
using WeaponDef = SlayerWeaponBase.SlayerWeaponBase;

// Every cast appends to one debug.txt, and the mod keeps static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public static readonly SkillDef Crafting = new SkillDef { defName = "Crafting" };
    public static readonly ThingDef Human = new ThingDef { defName = "Human", category = ThingCategory.Pawn, race = new RaceProperties { Humanlike = true } };
    public static readonly ThingDef Bullet = new ThingDef { defName = "Bullet", thingClass = typeof(Projectile), projectile = new ProjectileProperties { damageAmountBase = 10 } };
    public static readonly StatDef RangedCooldown = new StatDef { defName = "RangedWeapon_Cooldown" };

    static Host() { DefDatabase<TraitDef>.Add(new TraitDef { defName = "Brawler" }); }

    public static Pawn Pawn(int x, int melee = 0, int shooting = 0, bool brawler = false, ThingDef def = null)
    {
        Pawn pawn = new Pawn { Name = "Pawn" + x, def = def ?? Human, Position = new IntVec3(x, 0, 1), Map = Map, IsColonist = true };
        pawn.skills.skills.Add(new SkillRecord { def = SkillDefOf.Melee, Level = melee });
        pawn.skills.skills.Add(new SkillRecord { def = SkillDefOf.Shooting, Level = shooting });
        pawn.skills.skills.Add(new SkillRecord { def = Crafting, Level = 6 });
        if (brawler) pawn.story.traits.allTraits.Add(new Trait(TraitDef.Named("Brawler"), 0));
        pawn.meleeVerbs.verbs.Add(new Verb_MeleeAttack { caster = pawn, tool = new Tool { power = 3f }, verbProps = new VerbProperties() });
        return pawn;
    }

    static readonly Map Map = new Map();

    /// <summary>Equips the pawn with a weapon of the def and creates the weapon's verb of type T.</summary>
    public static T Verb<T>(Pawn pawn, ThingDef def) where T : Verb, new()
    {
        ThingWithComps weapon = new ThingWithComps { def = def, Position = pawn.Position, Map = Map };
        pawn.equipment.AddEquipment(weapon);
        T verb = new T { caster = pawn, ownerEquipment = weapon, tool = def.tools.FirstOrDefault(), verbProps = def.verbs == null ? new VerbProperties() : def.verbs[0] };
        if (verb.verbProps.MeleeRange) pawn.meleeVerbs.verbs.Add(verb);
        return verb;
    }

    /// <summary>Strikes 1 + 1 + (Melee + Crafting 6 x 0.5) / 5 times for a brawler, then waits through 20 slots.</summary>
    public static WeaponDef Sword(string defName, params SlayerWeaponBase.SlayerSpecialMove[] moves)
    {
        return new WeaponDef
        {
            defName = defName,
            tools = new List<Tool> { new Tool { power = 10f, cooldownTime = 2f } },
            ml_addAttackNum = 1,
            ml_skillBonusRatio = 5f,
            ml_traitAliases = new List<string> { "brawler" },
            ml_secondarySkills = new List<SlayerWeaponBase.SecondarySkill> { new SlayerWeaponBase.SecondarySkill { skill = Crafting, ratio = 0.5f, lernValue = 100f } },
            ml_specialMoves = moves.ToList(),
        };
    }

    /// <summary>Burst 3 and 1 + Shooting / 10 added shots for a brawler; the cooldown stat's 1.5 s give 15 slots.</summary>
    public static WeaponDef Rifle(string defName, params SlayerWeaponBase.SlayerSpecialMove[] moves)
    {
        return new WeaponDef
        {
            defName = defName,
            tools = new List<Tool> { new Tool { power = 5f, cooldownTime = 2f } },
            verbs = new List<VerbProperties> { new VerbProperties { range = 25f, burstShotCount = 3, warmupTime = 1f, defaultProjectile = Bullet } },
            statBases = new List<StatModifier> { new StatModifier { stat = RangedCooldown, value = 1.5f } },
            rg_addAttackNum = 1,
            rg_skillBonusRatio = 10f,
            rg_traitAliases = new List<string> { "brawler" },
            rg_specialMoves = moves.ToList(),
        };
    }

    public static List<bool> Casts(Verb verb, Thing target, int casts)
    {
        return Enumerable.Range(0, casts).Select(i => verb.TryStartCastOn(target)).ToList();
    }

    public static List<bool> Pattern(params (bool result, int count)[] runs)
    {
        return runs.SelectMany(r => Enumerable.Repeat(r.result, r.count)).ToList();
    }
}
