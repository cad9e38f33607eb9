/*
 * Checks the two time-stop ultimates and the stop they start: which bodies and projectiles it
 * holds, how long a champion stays held, how a second Begin extends a running stop, and that
 * destroying the stop's owner ends it. Held reads a body's Body state machine, and Shot expects
 * exactly one projectile in the world, so each test fires at most one shot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JJBAMod.Survivors.Dio.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace JJBADio.Tests
{
    public class UltimateTests : HostTest
    {
        private static bool Held(string name) =>
            EntityStateMachine.FindByCustomName(host.Find(name).gameObject, "Body").state is TimeStoppedState;

        /// <summary>
        /// Single throws if there are no projectiles or more than one, which fails the test.
        /// </summary>
        private static ProjectileController Shot => InstanceTracker.GetInstancesList<ProjectileController>().Single();

        [Fact]
        public void TheWorldStopsTimeHoldsEnemiesAndShotsThenResumes()
        {
            // Times below count from the press; the stop begins 1.4667 s into the cutscene and runs
            // 5 + (2.8 - 1.4667) + 0.5 = 6.83 s, a champion's hold half of that.
            string[] lines = Run("spawn a 0 6 500", "spawn b 3 8 500 boss", "spawn f 0 200 500", "fire f", "press ultimate", "wait 1.45", "status");
            // The cutscene spends 50 of the 130 meter up front.
            Assert.Contains("status: Dio stand meter 80/130 out", lines);
            Assert.DoesNotContain("time stop: begin", lines);

            // The begin falls between 1.45 s and 1.5 s after the press, around the expected 1.4667
            // s.
            Assert.Contains("time stop: begin", Run("wait 0.05"));
            Assert.True(Held("a") && Held("b") && Held("f"));
            Assert.NotNull(Shot.GetComponent<FrozenProjectile>());
            Vector3 shot = Shot.transform.position;

            // A body spawned during the stop is held as soon as it appears.
            Assert.Contains("state: c Body TimeStoppedState", Run("wait 1", "spawn c 5 5 500", "wait 0.25"));

            // At 4.85 s after the press, b is 3.38 s into the stop and still held; at 4.95 s it is
            // 3.48 s in, past half of 6.83 s (3.42), and free.
            Run("wait 2.1");
            Assert.True(Held("b"));
            Run("wait 0.1");
            Assert.False(Held("b"));

            // At 8.25 s after the press the stop is 6.78 s in, just short of its end, and the
            // frozen shot has not moved.
            lines = Run("wait 3.3");
            Assert.DoesNotContain("time stop: end", lines);
            Assert.True(Held("a") && Held("c"));
            Assert.Equal(shot, Shot.transform.position);

            lines = Run("wait 0.1");
            Assert.Equal(new[] { "sound: Play_JJBA_TimeResume", "sound: Play_Dio_TimeResume", "time stop: end" },
                lines.Where(l => l.StartsWith("sound") || l.StartsWith("time")));
            Assert.False(Held("a") || Held("c") || Held("f"));
            Assert.Null(Shot.GetComponent<FrozenProjectile>());
            // Once released, f's shot reaches Dio and deals 12.
            Assert.Equal(new[] { 12f }, Damage(Run("wait 2"), "Dio"));
        }

        [Fact]
        public void WryyyLeapsStopsTimeAndDivesIntoAFreezingBlast()
        {
            var hits = new List<DamageReport>();
            // The delegate is kept in a variable so that the same handler is removed in finally,
            // even when an assertion throws.
            Action<DamageReport> seen = hits.Add;
            GlobalEventManager.onServerDamageDealt += seen;
            try
            {
                string[] lines = Run("spawn a 0 10 2000", "spawn b 8 18 2000", "spawn c 0 30 2000", "select ultimate DioWryyyDive", "aim 0 0 10", "press ultimate", "wait 0.02", "status");
                // The dive costs 35 of the 130 meter.
                Assert.Contains("status: Dio stand meter 95/130 out", lines);
                Assert.Equal(30f, Dio.characterMotor.velocity.y, 0);

                lines = Run("wait 0.42");
                Assert.Contains("time stop: begin", lines);
                float top = Dio.footPosition.y;
                Assert.InRange(top, 10f, 12f);

                Run("wait 0.25");
                Assert.Equal(top, Dio.footPosition.y, 0);
                Run("wait 0.1");
                // By 0.79 s after the press, Dio is diving at 70 m/s.
                Assert.Equal(70f, Dio.characterMotor.velocity.magnitude, 1);

                lines = Run("wait 0.3");
                Assert.Equal(0f, Dio.footPosition.y);
                Assert.InRange(Dio.footPosition.z, 10f, 11f);
                Assert.Equal(new[] { 192f }, Damage(lines, "a"));
                Assert.Equal(new[] { 192f }, Damage(lines, "b"));
                Assert.Empty(Damage(lines, "c"));
                Assert.Empty(Damage(lines, "Dio"));
                Assert.Contains("state: a Body FrozenState", lines);
                Assert.Contains("state: b Body FrozenState", lines);
                Assert.DoesNotContain("state: c Body FrozenState", lines);
                // Every recorded hit carries the Freeze2s flag; the mask ignores any other flags
                // set alongside it.
                Assert.All(hits, h => Assert.Equal(DamageType.Freeze2s, h.damageInfo.damageType.damageType & DamageType.Freeze2s));

                // The stop has not ended 3.29 s after the press, and ends by 3.49 s.
                Assert.DoesNotContain("time stop: end", Run("wait 2.2"));
                Assert.Contains("time stop: end", Run("wait 0.2"));
            }
            finally { GlobalEventManager.onServerDamageDealt -= seen; }
        }

        [Fact]
        public void SecondBeginExtendsARunningStopAndHoldsItsBodiesButNeverShortensIt()
        {
            Run("spawn a 0 30 500", "select ultimate DioWryyyDive", "aim 0 0 10", "press ultimate", "wait 1.5");
            // A 0.5 s Begin at 1.5 s would end the stop at about 2 s; the assertion at 2.8 s shows
            // the stop keeps its longer end.
            Dio.GetComponent<TimeStop>().Begin(0.5f);
            Run("select ultimate DioTimeStop", "press ultimate", "wait 1.3");
            Assert.True(TimeStop.Active && Held("a"));

            // The dive's 3 s stop would have ended at 3.4 s; THE WORLD's Begin at 3 s extends it.
            string[] lines = Run("wait 1", "wait 5.9");
            // 9.7 s after the dive press is 6.7 s after THE WORLD's begin near 3 s, still inside
            // its 6.83 s; at 9.9 s the stop is past it.
            Assert.DoesNotContain("time stop: end", lines);
            Assert.True(Held("a"));
            lines = Run("wait 0.2");
            Assert.Contains("time stop: end", lines);
            Assert.Contains("state: a Body Idle", lines);
        }

        [Fact]
        public void StopEndsAndReleasesItsShotsWhenItsOwnerIsDestroyed()
        {
            Run("spawn f 0 200 500", "fire f", "press ultimate", "wait 2");
            Vector3 shot = Shot.transform.position;
            Assert.NotNull(Shot.GetComponent<FrozenProjectile>());

            // Unity destroys the object at the end of the frame, so the following wait is what
            // sees the owner gone.
            UnityEngine.Object.Destroy(Dio.gameObject);
            string[] lines = Run("wait 0.1");
            Assert.Contains("sound: Play_Dio_TimeResume", lines);
            Assert.Contains("time stop: end", lines);
            Assert.False(TimeStop.Active);
            Assert.Null(Shot.GetComponent<FrozenProjectile>());
            Assert.NotEqual(shot, Shot.transform.position);
        }
    }
}
