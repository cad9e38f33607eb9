/*
 * Checks Time Skip and Behind You: each stops time, hides Dio and turns off his hurt boxes for the
 * move, then lands its hit, spends meter and restores both counters, even when interrupted.
 * Handlers subscribed for each test record every damage type dealt, and where and how fast Dio is
 * when he re-enters his main state; the dash and blink assertions read these afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace JJBADio.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so the static event
    /// handlers added in the constructor live for one test only.
    /// </summary>
    public class UtilityTests : HostTest, IDisposable
    {
        private readonly List<DamageType> dealt = new List<DamageType>();
        /// <summary>
        /// These are overwritten on every entry into the main state, so they hold the latest exit.
        /// </summary>
        private Vector3 exitAt, exitVelocity;

        public UtilityTests()
        {
            GlobalEventManager.onServerDamageDealt += OnDamage;
            EntityStateMachine.onStateEntered += OnState;
        }

        public void Dispose()
        {
            GlobalEventManager.onServerDamageDealt -= OnDamage;
            EntityStateMachine.onStateEntered -= OnState;
        }

        private void OnDamage(DamageReport report) => dealt.Add(report.damageInfo.damageType.damageType);

        // Where Dio is, and how fast he goes, on the tick he leaves a skill for his main state.
        private void OnState(EntityStateMachine machine, EntityState state)
        {
            if (machine.gameObject != Dio.gameObject || !(state is GenericCharacterMain)) return;
            exitAt = Dio.footPosition;
            exitVelocity = Dio.characterMotor.velocity;
        }

        /// <summary>
        /// The model's invisibility count and the hurt box group's deactivator counter: both are
        /// expected at 1 during a skill and 0 after it.
        /// </summary>
        private static (int, int) Counters() =>
            (Dio.modelLocator.modelTransform.GetComponent<CharacterModel>().invisibilityCount, Dio.hurtBoxGroup.hurtBoxesDeactivatorCounter);

        private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.05f, $"{expected} != {actual}");

        [Fact]
        public void TimeSkipStopsTimeAndDashesThroughTheEnemiesOnItsPath()
        {
            string[] start = Run("spawn a 0 6 500", "spawn b 0 14 500", "spawn c 5 10 500", "aim 0 1 30", "press utility", "wait 0.1");
            Assert.Contains("time stop: begin", start);
            foreach (string enemy in new[] { "a", "b", "c" }) Assert.Contains($"state: {enemy} Body TimeStoppedState", start);
            // One increment each: while dashing, Dio is invisible and his hurt boxes are off.
            Assert.Equal((1, 1), Counters());
            Assert.False(Dio.mainHurtBox.gameObject.activeInHierarchy);

            string[] stopped = Run("wait 0.35");
            Assert.DoesNotContain("time stop: end", stopped);
            // The dash leaves him about 24 m out, moving forward at 10 m/s as he exits.
            Assert.InRange(exitAt.z, 23.5f, 24.5f);
            Near(new Vector3(0f, 0f, 10f), exitVelocity);

            string[] end = Run("wait 0.1", "status");
            Assert.Contains("time stop: end", end);
            Assert.Contains("state: a Body Idle", end);
            // Time Skip costs 20 of the 130 meter.
            Assert.Contains("status: Dio stand meter 110/130 out", end);
            string[] all = start.Concat(stopped).ToArray();
            Assert.Equal(new[] { 48f }, Damage(all, "a"));
            Assert.Equal(new[] { 48f }, Damage(all, "b"));
            // c, at x = 5, is off the straight dash line and takes nothing.
            Assert.Empty(Damage(all, "c"));
            Assert.Equal((0, 0), Counters());
        }

        [Fact]
        public void BehindYouStopsTimeAppearsBehindTheNearestEnemyInTheAimAndKicks()
        {
            string[] start = Run("spawn a 2 20 500", "spawn b 9 20 500", "aim 0 1 30", "select utility DioBehindYou", "press utility", "wait 0.1");
            Assert.Contains("time stop: begin", start);
            Assert.Contains("state: a Body TimeStoppedState", start);
            // 0.1 s in, Dio has not moved yet; the blink lands within the next 0.05 s.
            Near(Vector3.zero, Dio.footPosition);
            Assert.Equal((1, 1), Counters());

            Run("wait 0.05");
            CharacterBody a = host.Find("a");
            // He ends 2 m plus a's radius beyond a along this line from his start, facing back
            // along -line toward a.
            Vector3 line = new Vector3(2f, 0f, 20f).normalized;
            Near(a.footPosition + line * (2f + a.bestFitRadius), Dio.footPosition);
            Near(-line, Dio.characterDirection.forward);
            Assert.Equal((0, 0), Counters());

            Assert.DoesNotContain(Run("wait 0.1"), l => l.StartsWith("damage: "));
            float before = Vector3.Distance(a.footPosition, Dio.footPosition);
            string[] kick = Run("wait 0.1");
            Assert.Equal(new[] { 60f }, Damage(kick, "a"));
            Assert.Empty(Damage(kick, "b"));
            // dealt holds every damage type seen in this test, so the kick was the only hit.
            Assert.Equal(new[] { DamageType.Freeze2s }, dealt);
            Assert.Contains("state: a Body FrozenState", kick);

            Assert.DoesNotContain("time stop: end", Run("wait 0.2"));
            string[] end = Run("wait 0.1", "status");
            Assert.Contains("time stop: end", end);
            // After the stop ends, the kick has pushed a more than 2 m farther away.
            Assert.True(Vector3.Distance(a.footPosition, Dio.footPosition) > before + 2f);
            Assert.Contains("status: Dio stand meter 115/130 out", end);
        }

        [Fact]
        public void BehindYouBlinksForwardWithoutTargetAndTakesTheTrackedEnemyOverTheAim()
        {
            Run("spawn e 0 -5 500", "aim 0 1 30", "select utility DioBehindYou", "press utility", "wait 0.2");
            // With e behind him and nothing in the aim, he blinks 14 m straight ahead.
            Near(new Vector3(0f, 0f, 14f), Dio.footPosition);
            Assert.DoesNotContain(Run("wait 0.5"), l => l.StartsWith("damage: "));

            // From z = 14, t at (8, 19) lies along (8, 0, 5), so he lands past t rather than past
            // a, which sits on the aim line.
            Run("wait 6", "spawn t 8 19 500", "spawn a 0 34 500", "aim 0 1 60", "press utility", "wait 0.2");
            CharacterBody t = host.Find("t");
            Near(t.footPosition + new Vector3(8f, 0f, 5f).normalized * (2f + t.bestFitRadius), Dio.footPosition);
        }

        [Theory]
        [InlineData("DioTimeSkip", false)]
        [InlineData("DioTimeSkip", true)]
        [InlineData("DioBehindYou", false)]
        [InlineData("DioBehindYou", true)]
        public void CountersAreBackToZeroAfterTheSkillAlsoWhenInterrupted(string skill, bool interrupt)
        {
            Run("aim 0 1 30", $"select utility {skill}", "press utility", "wait 0.05");
            Assert.Equal((1, 1), Counters());
            // Death priority forces Idle into the Body machine partway through the skill, so the
            // skill's state is exited early.
            if (interrupt) EntityStateMachine.FindByCustomName(Dio.gameObject, "Body").SetInterruptState(new Idle(), InterruptPriority.Death);
            string[] lines = Run("wait 1");
            // The Idle line appears only in the interrupted runs.
            Assert.Equal(interrupt, lines.Contains("state: Dio Body Idle"));
            Assert.Equal((0, 0), Counters());
        }
    }
}
