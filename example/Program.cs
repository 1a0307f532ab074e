// The start: does the host game's part (startup step, defs, pawns, verbs, casts) on the stand-in and prints what the mod does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RimWorld;
using SlayerWeaponBase;
using Verse;
using WeaponDef = SlayerWeaponBase.SlayerWeaponBase;

/// <summary>
/// Every pawn and weapon built here shares the one map, and the Crafting skill def made here is the
/// same object that goes into each pawn's skill list and into the sword's secondary skills. The
/// skill tracker matches defs by reference, so a second "Crafting" def with the same name would not
/// be found.
/// </summary>
static class Program
{
    static readonly Map map = new Map();
    static readonly SkillDef crafting = new SkillDef { defName = "Crafting" };
    static readonly ThingDef human = new ThingDef { defName = "Human", category = ThingCategory.Pawn, race = new RaceProperties { Humanlike = true } };

    static void Main()
    {
        // Defs, as the host fills them from XML.
        DefDatabase<TraitDef>.Add(new TraitDef { defName = "Brawler" });
        // Registered so that TraitDef.Named("ShootingAccuracy") for the shooter finds it. Named
        // returns null for a name that is not registered, and the trait would then be added with a
        // null def.
        DefDatabase<TraitDef>.Add(new TraitDef { defName = "ShootingAccuracy" });
        // Its thingClass is Projectile, so GenSpawn.Spawn on this def builds a Projectile.
        // Launching it deals the flat damageAmountBase of 10 to a thing target.
        ThingDef bullet = new ThingDef { defName = "Bullet_Slayer", category = ThingCategory.Projectile, thingClass = typeof(Projectile), projectile = new ProjectileProperties { damageAmountBase = 10 } };
        // The sword's only tool has power 10. That beats the fist's 3 that MakePawn gives every
        // pawn, so the melee pick below prefers the sword's verb.
        WeaponDef sword = new WeaponDef
        {
            defName = "SlayerSword",
            tools = new List<Tool> { new Tool { power = 10f, cooldownTime = 1.5f } },
            ml_addAttackNum = 1,
            ml_skillBonusRatio = 5f,
            ml_traitAliases = new List<string> { "brawler" },
            ml_secondarySkills = new List<SecondarySkill> { new SecondarySkill { skill = crafting, ratio = 0.5f, lernValue = 100f } },
            ml_slayerProps = new List<SlayerProperty> { new SlayerProperty { targetDefName = "Humanlike", slayerRatio = 1.5f } },
            ml_specialMoves = new List<SlayerSpecialMove>
            {
                new SlayerSpecialMove { effect = "DELICA43", args = new List<string> { "Humanlike" } },
                new SlayerSpecialMove { effect = "RELOAD_ON_ENEMY_DOWN_ML" },
            },
        };
        // Range 25 is beyond the 1.42 melee range, so IsRangedWeapon is true for the rifle. Its
        // RangedWeapon_Cooldown of 1.5 is what GetStatValue returns for that stat.
        WeaponDef rifle = new WeaponDef
        {
            defName = "SlayerRifle",
            tools = new List<Tool> { new Tool { power = 5f, cooldownTime = 2f } },
            verbs = new List<VerbProperties> { new VerbProperties { range = 25f, burstShotCount = 3, warmupTime = 1f, defaultProjectile = bullet } },
            statBases = new List<StatModifier> { new StatModifier { stat = new StatDef { defName = "RangedWeapon_Cooldown" }, value = 1.5f } },
            rg_addAttackNum = 1,
            rg_skillBonusRatio = 10f,
            rg_traitAliases = new List<string> { "carefulShooter" },
            rg_slayerProps = new List<SlayerProperty> { new SlayerProperty { targetDefName = "Humanlike", slayerRatio = 1.25f } },
            rg_specialMoves = new List<SlayerSpecialMove> { new SlayerSpecialMove { effect = "RELOAD_ON_ENEMY_DOWN_RG", args = new List<string> { "+Reload!" } } },
            rg_brawlerLikeThis = true,
        };
        // The club and the pistol are plain ThingDefs, so they show how the host treats weapons
        // that carry none of the mod's fields.
        ThingDef club = new ThingDef { defName = "Club", tools = new List<Tool> { new Tool { power = 9f, cooldownTime = 2f } } };
        ThingDef pistol = new ThingDef { defName = "Pistol", verbs = new List<VerbProperties> { new VerbProperties { range = 20f, defaultProjectile = bullet } } };

        // The host's startup step runs the mod's static constructors: here Harmony's PatchAll.
        StaticConstructorOnStartupUtility.CallAll();

        Console.WriteLine("== Melee verb choice");
        // The third def has an empty tools list, so it gets no weapon verb, and only the pawn's
        // fist is left to choose.
        foreach (ThingDef weaponDef in new[] { sword, club, new WeaponDef { defName = "SlayerNoVerb", tools = new List<Tool>() } })
        {
            Pawn pawn = MakePawn("Holder of " + weaponDef.defName, 0, 0, new IntVec3(0, 0, 0));
            ThingWithComps weapon = Equip(pawn, weaponDef);
            // MeleeVerb reads tools[0], so without this guard the empty list would throw.
            if (weaponDef.tools.Count > 0) MeleeVerb(pawn, weapon, weaponDef == sword ? new SWB_Verb_MeleeAttack() : new Verb_MeleeAttack());
            // Each pawn is new, so TryGetMeleeVerb makes its choice here rather than returning an
            // earlier cached one.
            Verb chosen = pawn.meleeVerbs.TryGetMeleeVerb();
            Console.WriteLine("{0}: {1}", pawn, chosen == null ? "no melee verb" : chosen.GetType().Name + ", power " + chosen.tool.power);
        }

        Console.WriteLine("== Brawler thought (worker class from the Patches file)");
        // The class name is read from the Patches XML beside the executable. Single throws unless
        // exactly one workerClass element exists. If the name is not a type in the mod's assembly,
        // GetType returns null and CreateInstance throws.
        string workerClass = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Patches", "ThoughtWorker_IsCarryingRangedWeapon.xml")).Descendants("workerClass").Single().Value;
        ThoughtWorker worker = (ThoughtWorker)Activator.CreateInstance(typeof(WeaponDef).Assembly.GetType(workerClass));
        // All three defs carry a verb with range above 1.42, so the host's own IsRangedWeapon rule
        // alone would count each of them as ranged.
        foreach (ThingDef weaponDef in new[] { rifle, new WeaponDef { defName = "SlayerCarbine", verbs = pistol.verbs }, pistol })
        {
            Pawn brawler = MakePawn("Brawler", 0, 0, new IntVec3(0, 0, 0), "Brawler");
            Equip(brawler, weaponDef);
            Console.WriteLine("{0} with {1}: thought {2}", workerClass, weaponDef.defName, worker.CurrentState(brawler).Active ? "active" : "none");
        }

        Console.WriteLine("== Melee: a brawler (Melee 10, Crafting 6 x 0.5, ratio 5, ml_addAttackNum 1) at a human (Humanlike x1.5)");
        // The slayer stands at (10,0,10) and the raider at (11,0,10). That is a squared distance
        // of 1, inside the default melee range (1.42 squared is about 2.02).
        Pawn slayer = MakePawn("Slayer", 10, 0, new IntVec3(10, 0, 10), "Brawler");
        SWB_Verb_MeleeAttack melee = (SWB_Verb_MeleeAttack)MeleeVerb(slayer, Equip(slayer, sword), new SWB_Verb_MeleeAttack());
        // Food starts at 0.5 so that any change the casts make shows in the printed food column.
        slayer.needs.food.CurLevel = 0.5f;
        Pawn raider = MakePawn("Raider", 0, 0, new IntVec3(11, 0, 10));
        // Raised above the default of 100 so the raider stays up through more of the 30 casts.
        raider.HitPoints = 200;
        MeleeCasts(melee, raider, 30);

        Console.WriteLine("== Melee: the same sword without the trait");
        Pawn plain = MakePawn("Plain", 10, 0, new IntVec3(20, 0, 10));
        MeleeCasts((SWB_Verb_MeleeAttack)MeleeVerb(plain, Equip(plain, sword), new SWB_Verb_MeleeAttack()), MakePawn("Raider 2", 0, 0, new IntVec3(21, 0, 10)), 24);

        Console.WriteLine("== Melee: RELOAD_ON_ENEMY_DOWN_ML when the target goes down");
        Pawn reloader = MakePawn("Reloader", 10, 0, new IntVec3(30, 0, 10), "Brawler");
        Pawn weak = MakePawn("Weak raider", 0, 0, new IntVec3(31, 0, 10));
        // Only 20 hit points, so the target can go down within the two casts.
        weak.HitPoints = 20;
        MeleeCasts((SWB_Verb_MeleeAttack)MeleeVerb(reloader, Equip(reloader, sword), new SWB_Verb_MeleeAttack()), weak, 2);

        Console.WriteLine("== Ranged: a careful shooter (Shooting 10, ratio 10, rg_addAttackNum 1, burst 3) at a human (Humanlike x1.25)");
        Pawn shooter = MakePawn("Shooter", 0, 10, new IntVec3(5, 0, 5));
        // Added with degree 1, whereas MakePawn gives its trait degree 0.
        shooter.story.traits.allTraits.Add(new Trait(TraitDef.Named("ShootingAccuracy"), 1));
        // Built directly rather than through MeleeVerb and never added to meleeVerbs. Its
        // verbProps are the rifle's own, range 25. The target at (5,0,15) is offset (0,0,10): 100
        // is within 625.
        SWB_Verb_RangedAttack ranged = new SWB_Verb_RangedAttack { caster = shooter, ownerEquipment = Equip(shooter, rifle), verbProps = rifle.verbs[0] };
        RangedCasts(ranged, MakePawn("Raider 3", 0, 0, new IntVec3(5, 0, 15)), 30);
        // After the move the shooter is at (6,0,5) and the new target at (6,0,15), still ten cells
        // apart. The same verb instance is reused, so any counts it keeps carry over from the
        // first 30 casts.
        shooter.Position = new IntVec3(6, 0, 5);
        Console.WriteLine("-- the shooter moves one cell, then RELOAD_ON_ENEMY_DOWN_RG when the target goes down");
        Pawn weakToo = MakePawn("Weak raider 2", 0, 0, new IntVec3(6, 0, 15));
        weakToo.HitPoints = 12;
        RangedCasts(ranged, weakToo, 16);
    }

    static Pawn MakePawn(string name, int melee, int shooting, IntVec3 cell, string trait = null)
    {
        // Each pawn is a colonist on the shared map at the given cell, with the shared Human def.
        Pawn pawn = new Pawn { Name = name, def = human, Position = cell, Map = map, IsColonist = true };
        pawn.skills.skills.Add(new SkillRecord { def = SkillDefOf.Melee, Level = melee });
        pawn.skills.skills.Add(new SkillRecord { def = SkillDefOf.Shooting, Level = shooting });
        // Every pawn gets Crafting level 6 whatever the arguments, matching the "Crafting 6" in
        // the headings.
        pawn.skills.skills.Add(new SkillRecord { def = crafting, Level = 6 });
        // A trait name that is not registered would give a Trait with a null def.
        if (trait != null) pawn.story.traits.allTraits.Add(new Trait(TraitDef.Named(trait), 0));
        // Every pawn has its fist as a natural melee verb.
        pawn.meleeVerbs.verbs.Add(new Verb_MeleeAttack { caster = pawn, tool = new Tool { power = 3f, cooldownTime = 2f }, verbProps = new VerbProperties() });
        return pawn;
    }

    /// <summary>
    /// The weapon is placed on the pawn's cell. Each pawn here equips one item, so it becomes that
    /// pawn's Primary.
    /// </summary>
    static ThingWithComps Equip(Pawn pawn, ThingDef def)
    {
        ThingWithComps weapon = new ThingWithComps { def = def, Position = pawn.Position, Map = map };
        pawn.equipment.AddEquipment(weapon);
        return weapon;
    }

    /// <summary>
    /// The verb is wired to the pawn, the weapon and the weapon's first tool, with default
    /// VerbProperties (range 1.42, burst 1). Adding it to meleeVerbs lets TryGetMeleeVerb see it.
    /// The ownerEquipment link keeps it available only while the weapon is still equipped.
    /// </summary>
    static Verb MeleeVerb(Pawn pawn, ThingWithComps weapon, Verb verb)
    {
        verb.caster = pawn;
        verb.ownerEquipment = weapon;
        verb.tool = weapon.def.tools[0];
        verb.verbProps = new VerbProperties();
        pawn.meleeVerbs.verbs.Add(verb);
        return verb;
    }

    static void MeleeCasts(SWB_Verb_MeleeAttack verb, Pawn target, int casts)
    {
        for (int i = 1; i <= casts; i++)
        {
            // TryStartCastOn returns TryCastShot's result; false prints as "wait".
            bool struck = verb.TryStartCastOn(target);
            // Each line shows state after the cast, read straight from the verb's public counters
            // and from the caster's skills and food.
            Console.WriteLine("cast {0,2}: {1,-6} {2} HP {3,3}  count {4,2} strikes {5} max {6}  Melee xp {7}  Crafting xp {8}  food {9:0.00}",
                i, struck ? "strike" : "wait", target, target.HitPoints, verb.m_AttackCount, verb.m_AddAttackNum, verb.m_AttackCountMax,
                verb.CasterPawn.skills.GetSkill(SkillDefOf.Melee).xpSinceLastLevel, verb.CasterPawn.skills.GetSkill(crafting).xpSinceLastLevel,
                verb.CasterPawn.needs.food.CurLevel);
        }
    }

    static void RangedCasts(SWB_Verb_RangedAttack verb, Pawn target, int casts)
    {
        for (int i = 1; i <= casts; i++)
        {
            // Hit points are taken before the cast, so the damage column is this cast's drop.
            // TakeDamage caps at remaining hit points, so 12 hit points hit by the 10-point bullet
            // go to 2, and the next shot shows damage 2.
            int before = target.HitPoints;
            bool fired = verb.TryStartCastOn(target);
            // ShotsFired reads 0 until something increments that record.
            Console.WriteLine("cast {0,2}: {1,-5} damage {2,2}  {3} HP {4,3}  count {5,2} shots {6} max {7}  ShotsFired {8}",
                i, fired ? "fire" : "wait", before - target.HitPoints, target, target.HitPoints, verb.m_AttackCount, verb.m_AddAttackNum,
                verb.m_AttackCountMax, verb.CasterPawn.records.GetValue(RecordDefOf.ShotsFired));
        }
    }
}
