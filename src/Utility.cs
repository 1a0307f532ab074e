/*
 * Helpers that append debug lines to a text file and throw floating text beside a thing.
 * AddDebugEmote and ShowEmote share the same body.
 */
using System.IO;
using System.Text;
using Verse;
using RimWorld;

using UnityEngine;

namespace SlayerWeaponBase
{
    public static class Utility
    {
        public const string TXT_PATH = "debug.txt";

        public static void AddDebug(string text, params object[] args)
        {
            // The file opens in append mode on each call, so lines accumulate, and the relative
            // path resolves against the process working directory.
            using (StreamWriter sw = new StreamWriter(TXT_PATH, true, Encoding.Default))
            {
                sw.WriteLine(args.NullOrEmpty() ? text : string.Format(text, args));
            }
        }

        public static void AddDebugEmote(Thing thing, string text, params object[] args)
        {
            // The text appears one cell over in both x and z from the thing. With no args, the
            // text is shown as-is rather than parsed as a format string.
            MoteMaker.ThrowText(new Vector3(thing.Position.x + 1, thing.Position.y, thing.Position.z + 1), thing.Map, args.NullOrEmpty() ? text : string.Format(text, args), Color.white, -1f);
        }

        public static void ShowEmote(Thing thing, string text, params object[] args)
        {
            MoteMaker.ThrowText(new Vector3(thing.Position.x + 1, thing.Position.y, thing.Position.z + 1), thing.Map, args.NullOrEmpty() ? text : string.Format(text, args), Color.white, -1f);
        }
    }
}
