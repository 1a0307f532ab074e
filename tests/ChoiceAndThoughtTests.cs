/*
 * Checks which melee verb a pawn ends up with once StaticConstructorOnStartupUtility.CallAll has
 * run, and which thought worker the patch XML installs for carrying ranged weapons. The three
 * melee tests equip a weapon, call CallAll and only then ask TryGetMeleeVerb, so the startup step
 * has already acted before the choice is made. The last test builds the worker from the class name
 * in the XML and checks its state for brawlers holding three different weapon defs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RimWorld;
using SlayerWeaponBase;
using Verse;
using Xunit;
using WeaponDef = SlayerWeaponBase.SlayerWeaponBase;

public class ChoiceAndThoughtTests
{
    [Fact]
    public void StartupStepPatchesTheMeleeChoiceForSlayerWeapons()
    {
        Pawn pawn = Host.Pawn(1);
        SWB_Verb_MeleeAttack sword = Host.Verb<SWB_Verb_MeleeAttack>(pawn, Host.Sword("ChoiceSword"));
        // The host's own pick would be this stronger fist.
        pawn.meleeVerbs.verbs[0].tool.power = 50f;

        StaticConstructorOnStartupUtility.CallAll();

        Assert.Same(sword, pawn.meleeVerbs.TryGetMeleeVerb());
    }

    [Fact]
    public void OrdinaryWeaponKeepsTheHostsPick()
    {
        Pawn pawn = Host.Pawn(1);
        // The club's tool power of 9 is above the fist's 3, and its plain Verb_MeleeAttack must
        // still be the one returned after CallAll.
        Verb club = Host.Verb<Verb_MeleeAttack>(pawn, new ThingDef { defName = "Club", tools = new List<Tool> { new Tool { power = 9f } } });

        StaticConstructorOnStartupUtility.CallAll();

        Assert.Same(club, pawn.meleeVerbs.TryGetMeleeVerb());
    }

    [Fact]
    public void SlayerWeaponWithoutSlayerVerbLogsAndLeavesNoMeleeVerb()
    {
        Pawn pawn = Host.Pawn(1);
        // The weapon is equipped directly, without Host.Verb, so no SWB verb exists for it; the
        // null result shows the pawn's fist is not offered in its place.
        pawn.equipment.AddEquipment(new ThingWithComps { def = new WeaponDef { defName = "ChoiceNoVerb" } });
        StaticConstructorOnStartupUtility.CallAll();
        // Console output is redirected only around the call so the log line written by
        // TryGetMeleeVerb is captured, and the finally block restores it even when the assertion
        // throws.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Assert.Null(pawn.meleeVerbs.TryGetMeleeVerb());
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Pawn1 has no available melee attack", log.ToString());
    }

    [Fact]
    public void PatchedThoughtWorkerSparesOnlySlayerWeaponsThatBrawlersLike()
    {
        // Single throws unless the patch file holds exactly one workerClass element.
        string workerClass = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Patches", "ThoughtWorker_IsCarryingRangedWeapon.xml")).Descendants("workerClass").Single().Value;
        // The name is resolved in the mod's assembly, so a worker class from anywhere else gives a
        // null type and CreateInstance throws.
        ThoughtWorker worker = (ThoughtWorker)Activator.CreateInstance(typeof(WeaponDef).Assembly.GetType(workerClass));
        WeaponDef liked = Host.Rifle("ThoughtLiked");
        liked.rg_brawlerLikeThis = true;
        // Shares the liked rifle's verbs but is a plain ThingDef, so only the def type separates
        // it from the first case.
        ThingDef pistol = new ThingDef { defName = "Pistol", verbs = liked.verbs };

        bool[] active = new ThingDef[] { liked, Host.Rifle("ThoughtPlain"), pistol }.Select(def =>
        {
            // A fresh brawler for each def keeps one case's equipment from affecting the next.
            Pawn brawler = Host.Pawn(1, brawler: true);
            brawler.equipment.AddEquipment(new ThingWithComps { def = def });
            return worker.CurrentState(brawler).Active;
        }).ToArray();

        Assert.Equal(new[] { false, true, true }, active);
    }
}
