/*
 * Registers the display strings for the Dio survivor with the language table, each under a key
 * made of DioSurvivor.DIO_PREFIX followed by a fixed suffix. Init adds them all in one pass: name,
 * lore, outro lines, short labels, and a name and description pair for each skill, including a
 * second set for the stand-less moveset. Every number in the descriptions is a literal written
 * into an interpolated string, so the text changes only when edited here.
 */
using JJBAMod.Modules;

namespace JJBAMod.Survivors.Dio
{
    public static class DioTokens
    {
        public static void Init()
        {
            // Every key below is this prefix joined straight to a suffix with nothing in between,
            // so any separator has to be part of DIO_PREFIX itself.
            string p = DioSurvivor.DIO_PREFIX;

            // The body is joined from pieces: the plain intro, then one <color> span around all
            // three tips, each set off by a blank line from \n\n, with </color> closing the span
            // after the last tip.
            string desc = "DIO, the vampire of Part 3, and his stand The World." +
                "<color=#CCD3E0>" +
                "\n\n< ! > The World's punches lock on and fly to the enemy, so keep moving while it fights." +
                "\n\n< ! > Knives thrown while time is stopped hang in the air and all strike when it starts again." +
                "\n\n< ! > Save Road Roller for a boss: on one it becomes a cutscene, on anything else a heavy strike.</color>";

            Language.Add(p + "NAME", "Dio Brando");
            Language.Add(p + "DESCRIPTION", desc);
            Language.Add(p + "SUBTITLE", "The World");
            Language.Add(p + "LORE", "\"The World! Time, stop!\"");
            Language.Add(p + "OUTRO_FLAVOR", "...and so he left, to rule the world from the shadows.");
            Language.Add(p + "OUTRO_FAILURE", "...and so he vanished, turned to ash by the sun.");
            Language.Add(p + "STAND_NAME", "THE WORLD");
            Language.Add(p + "DEFAULT_SKIN_NAME", "Default");

            // Passive
            Language.Add(p + "PASSIVE_NAME", "Stand: The World");
            // Each <style> tag applies one of the game's named text styles and must be closed with
            // </style>, or the style would run on into the following sentence.
            Language.Add(p + "PASSIVE_DESCRIPTION",
                "The World's attacks spend its <style=cIsUtility>stand meter</style>. " +
                "While it's out, it takes <style=cIsHealing>half the damage</style> aimed at Dio. " +
                "If the meter runs dry, the stand <style=cDeath>breaks</style>.");

            // Primary
            Language.Add(p + "PRIMARY_PUNCH_NAME", "The World");
            // Interpolation formats the float literals with the current culture, so {15f} prints
            // as 15 and the text reads "within 15m", while a value with a fraction, such as
            // 120.00001f, gets that culture's decimal separator.
            Language.Add(p + "PRIMARY_PUNCH_DESCRIPTION",
                "<style=cIsUtility>Agile.</style> " +
                $"<style=cIsUtility>Lock on</style> to an enemy within {15f}m. " +
                $"The World <style=cIsUtility>dashes</style> to it and punches for " +
                $"<style=cIsDamage>{260f}% damage</style>. " +
                $"Without his stand, Dio strikes for <style=cIsDamage>{120.00001f}% damage</style>.");

            // Secondary
            Language.Add(p + "SECONDARY_KNIVES_NAME", "Knife Throw");
            // {3} is an int, so it prints as a plain 3; the knife count and the 160% per knife
            // exist only as text here.
            Language.Add(p + "SECONDARY_KNIVES_DESCRIPTION",
                $"Throw a fan of <style=cIsDamage>{3}</style> knives for " +
                $"<style=cIsDamage>{160f}% damage</style> each. " +
                $"In stopped time they <style=cIsUtility>hang in the air</style> until time moves again.");

            // Utility
            Language.Add(p + "UTILITY_TIMESKIP_NAME", "Time Skip");
            Language.Add(p + "UTILITY_TIMESKIP_DESCRIPTION",
                $"Time stops for an instant and you <style=cIsUtility>dash {24f}m</style> " +
                $"where you aim. The World hits everything in your path for " +
                $"<style=cIsDamage>{400f}% damage</style> and <style=cIsDamage>stuns</style>.");

            // Special
            Language.Add(p + "SPECIAL_RUSH_NAME", "MUDA MUDA MUDA");
            // The text gives only per-hit values and no total: 12 hits at 70% plus one at 500%
            // would come to 1340%.
            Language.Add(p + "SPECIAL_RUSH_DESCRIPTION",
                $"The World punches the locked-on enemy <style=cIsDamage>{12} times for " +
                $"{70f}% damage</style> each, then hits once more for " +
                $"<style=cIsDamage>{500f}% damage</style>.");

            // Ultimate
            Language.Add(p + "ULTIMATE_TIMESTOP_NAME", "THE WORLD");
            // "Half as long" for bosses is stated as a ratio rather than computed, so with {5f} it
            // means 2.5 seconds and stays correct if the 5 is changed.
            Language.Add(p + "ULTIMATE_TIMESTOP_DESCRIPTION",
                $"<style=cIsUtility>Ultimate.</style> <style=cIsUtility>Stop time</style> for {5f} seconds. " +
                $"Enemies and their projectiles freeze while you keep moving. Bosses stop for half as long. " +
                $"Costs {50f} stand meter.");
            // TIMESTOP_LABEL and ULTIMATE_TITLE, like GHA_TITLE below, are short uppercase labels
            // with no style tags, unlike the description entries.
            Language.Add(p + "TIMESTOP_LABEL", "TIME STOPPED");
            Language.Add(p + "ULTIMATE_TITLE", "THE WORLD");

            // Heat Attack
            Language.Add(p + "HEAT_NAME", "Road Roller");
            // Both cases share one string: the boss case comes first and the "Otherwise" case
            // second, each with its own literal damage figures.
            Language.Add(p + "HEAT_DESCRIPTION",
                $"<style=cIsUtility>Heat attack.</style> On a <style=cIsDamage>boss</style>: stop time and crush it " +
                $"under a road roller for up to <style=cIsDamage>{7440f}% damage</style>. " +
                $"Otherwise: appear behind the enemy, jab 3 times for " +
                $"<style=cIsDamage>{300f}% damage</style>, then punch through it for " +
                $"<style=cIsDamage>{2100f}% damage</style>. " +
                $"Costs {40f} stand meter.");
            Language.Add(p + "GHA_TITLE", "ROAD ROLLER DA!");

            // Stand special
            Language.Add(p + "STANDSPECIAL_DRAIN_NAME", "Blood Drain");
            // The literal x sits between {6} and {120.00001f} with no spaces, so the text reads as
            // the hit count, an x, then the per-hit percentage inside one damage style.
            Language.Add(p + "STANDSPECIAL_DRAIN_DESCRIPTION",
                $"Lunge and <style=cIsUtility>grab</style> an enemy, then drink its blood: <style=cIsDamage>{6}x" +
                $"{120.00001f}% damage</style>, healing for <style=cIsHealing>{50f}%</style> of " +
                $"it and <style=cIsUtility>refilling the stand meter</style>. Then throw it away for <style=cIsDamage>{500f}% damage</style>.");
            Language.Add(p + "STANDSPECIAL_FREEZE_NAME", "Vaporization Freezing");
            Language.Add(p + "STANDSPECIAL_FREEZE_DESCRIPTION",
                $"Lunge and grab an enemy, <style=cIsUtility>freezing</style> it for <style=cIsDamage>{200f}% damage</style>. " +
                $"The World shatters it for <style=cIsDamage>{800f}% damage</style>, <style=cIsUtility>freezing</style> everything within " +
                $"{9f}m. Costs {15f} stand meter.");

            // Plain Dio moveset
            Language.Add(p + "PRIMARY_VAMPIRE_NAME", "Vampire Strikes");
            Language.Add(p + "PRIMARY_VAMPIRE_DESCRIPTION",
                $"<style=cIsUtility>Agile.</style> Claw with your own hands for <style=cIsDamage>{240.00002f}% damage</style>, " +
                $"healing for <style=cIsHealing>{12f}%</style> of the damage dealt. No stand needed.");
            Language.Add(p + "SECONDARY_EYES_NAME", "Space Ripper Stingy Eyes");
            // "2x{320f}" prints as 2x320, so the beam count is fixed text and only the per-beam
            // value is interpolated.
            Language.Add(p + "SECONDARY_EYES_DESCRIPTION",
                $"Fire two high-pressure beams from your eyes for " +
                $"<style=cIsDamage>2x{320f}% damage</style>. They <style=cIsUtility>pierce</style> every enemy in the line. No stand needed.");
            Language.Add(p + "UTILITY_BEHIND_NAME", "Behind You");
            Language.Add(p + "UTILITY_BEHIND_DESCRIPTION",
                $"Time stops for an instant and you <style=cIsUtility>appear behind</style> the targeted enemy. " +
                $"The World kicks it away for <style=cIsDamage>{500f}% damage</style> and <style=cIsDamage>stuns</style>. " +
                $"With no target, <style=cIsUtility>blink {14f}m</style> ahead. Costs {15f} stand meter.");
            Language.Add(p + "SPECIAL_MUDA_NAME", "MUDA!");
            Language.Add(p + "SPECIAL_MUDA_DESCRIPTION",
                $"The World flies at the locked-on enemy and lands two blows for <style=cIsDamage>{350f}% damage</style>, " +
                $"then a last one for <style=cIsDamage>{900f}% damage</style>.");
            Language.Add(p + "ULTIMATE_DIVE_NAME", "WRYYY!");
            // The dive's 3 seconds of stopped time, 12m radius, 1600% damage and 35 meter cost are
            // plain literals, like every number in this method.
            Language.Add(p + "ULTIMATE_DIVE_DESCRIPTION",
                $"<style=cIsUtility>Ultimate.</style> Leap high and <style=cIsUtility>stop time</style> for {3f} seconds at the top, then dive at where you aim. " +
                $"The landing hits everything within {12f}m for <style=cIsDamage>{1600f}% damage</style> and <style=cIsDamage>stuns</style>. " +
                $"Costs {35f} stand meter.");
        }
    }
}
