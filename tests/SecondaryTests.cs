/*
 * Checks Dio's knife throw and the Stingy Eyes beams: how many knives fly, where they stop, whom
 * they hit and when a charge returns, plus how knives behave when thrown while time is stopped.
 * Knives reads the positions of all live projectiles and Throws counts throw sounds, so a test can
 * see that a throw happened even when nothing is hit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JJBAMod.Survivors.Dio.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace JJBADio.Tests
{
    public class SecondaryTests : HostTest
    {
        /// <summary>
        /// It returns positions rather than the controllers, so lists taken at two moments can be
        /// compared entry by entry.
        /// </summary>
        private static List<Vector3> Knives() => InstanceTracker.GetInstancesList<ProjectileController>().Select(k => k.transform.position).ToList();

        private static int Throws(string[] lines) => lines.Count(l => l == "sound: Play_Dio_KnifeThrow");

        [Fact]
        public void KnifeThrowFansThreeKnivesThatStopAtTheFirstEnemyOrTheGround()
        {
            // Aimed at the ground 6 m ahead, the first knives land short of every enemy and leave
            // no projectile behind.
            string[] lines = Run("spawn l -3.6 30", "spawn c 0 30", "spawn r 3.6 30", "spawn b 0 40", "aim 0 0 6", "press secondary", "wait 0.3");
            Assert.Equal(1, Throws(lines));
            Assert.DoesNotContain(lines, l => l.StartsWith("damage: "));
            Assert.Empty(Knives());

            // The second charge: one knife each for the fan at ±7°, none past them.
            lines = Run("aimat c", "press secondary", "wait 0.5", "press secondary", "wait 0.5");
            Assert.Equal(1, Throws(lines));
            // l and r, at x = ±3.6 and 30 m out, lie about 6.8° off the line to c, inside the ±7°
            // fan; b, behind c, is shielded because each knife stops at the first enemy.
            foreach (string name in new[] { "l", "c", "r" }) Assert.Equal(new[] { 19.2f }, Damage(lines, name));
            Assert.Empty(Damage(lines, "b"));
            Assert.Empty(Knives());

            // One charge back 3.5 s after the first throw.
            lines = Run("wait 2.2", "press secondary", "wait 0.5");
            Assert.Equal(1, Throws(lines));
            Assert.Equal(new[] { 19.2f }, Damage(lines, "c"));
        }

        [Fact]
        public void KnivesThrownInTimeSkipsStopHangAfterOneAndAHalfMetresAndStrikeWhenTimeMoves()
        {
            Run("spawn a -24.6 10", "aim -10 1 0", "press utility", "wait 0.2", "aimat a", "press secondary");
            List<Vector3> thrown = Knives();
            string[] lines = { };
            // Steps one 0.0167 s tick at a time until the knives spawn, so thrown holds their
            // first positions.
            while (thrown.Count == 0)
            {
                lines = lines.Concat(Run("wait 0.0167")).ToArray();
                thrown = Knives();
            }
            lines = lines.Concat(Run("wait 0.05")).ToArray();
            Assert.True(TimeStop.Active);
            List<Vector3> hanging = Knives();
            // Knives are paired by list order: each has moved 1.5 m, and the next check shows them
            // hanging still.
            Assert.Equal(new[] { 1.5f, 1.5f, 1.5f }, thrown.Zip(hanging, (a, b) => MathF.Round(Vector3.Distance(a, b), 2)));
            lines = lines.Concat(Run("wait 0.05")).ToArray();
            Assert.Equal(hanging, Knives());
            Assert.Empty(Damage(lines, "a"));

            lines = Run("wait 0.5");
            int end = Array.IndexOf(lines, "time stop: end");
            // The end line must come before the first damage line, so no knife strikes while time
            // is stopped.
            Assert.True(end >= 0 && end < Array.FindIndex(lines, l => l.StartsWith("damage: ")));
            Assert.Equal(new[] { 19.2f, 19.2f, 19.2f }, Damage(lines, "a"));
        }

        [Fact]
        public void HangingKnifeStrikesNothingUntilTheStopEnds()
        {
            // Starts a 1 s stop directly on the component instead of through a skill, so the
            // knives are thrown already frozen.
            Dio.GetComponent<TimeStop>().Begin(1f);
            Run("aim 0 1 30", "press secondary", "wait 0.3");
            Vector3 knife = Knives()[1];
            // An enemy standing on the three hanging knives.
            string[] lines = Run(string.Format(CultureInfo.InvariantCulture, "spawn e {0} {1}", knife.x, knife.z), "wait 0.5");
            Assert.Empty(Damage(lines, "e"));

            lines = Run("wait 0.5");
            Assert.Contains("time stop: end", lines);
            Assert.Equal(new[] { 19.2f, 19.2f, 19.2f }, Damage(lines, "e"));
        }

        [Fact]
        public void StingyEyesBeamsStrikeEveryEnemyOnTheirLineUpTo120MetresOrTheGround()
        {
            // Aimed at a, the beams pass through it and b and meet the ground at about 15.5 m, short of c.
            string[] lines = Run("select secondary DioStingyEyes", "spawn a 0 10", "spawn b 0 13", "spawn c 0 17", "aimat a", "press secondary", "wait 1");
            // Two hits each, one per beam, on both a and b.
            Assert.Equal(new[] { 38.4f, 38.4f }, Damage(lines, "a"));
            Assert.Equal(new[] { 38.4f, 38.4f }, Damage(lines, "b"));
            Assert.Empty(Damage(lines, "c"));

            // Aimed level along x over the enemies' heads: near and far both struck, none past 120 m.
            lines = Run("spawn near 110 1.2", "spawn far 125 1.2", "aim 200 1 0", "wait 6", "press secondary", "wait 1");
            // near, at 110 m, is inside the 120 m reach; far, at 125 m, is beyond it.
            Assert.Equal(new[] { 38.4f, 38.4f }, Damage(lines, "near"));
            Assert.Empty(Damage(lines, "far"));
        }
    }
}
