/*
 * Tests drive the host with text commands through Run and check both the printed lines and the
 * live objects. They cover the heat skill's road-roller cutscene on a boss, its strike from behind
 * on a plain enemy, the monster AI's choice of skill driver, and the parsing and sampling of a
 * road-roller scene file. Ticks advances one 1/60 s frame at a time, so a callback can assert on
 * each frame's state, and it tags every printed line with its frame so that timings can be checked
 * in ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JJBAMod.Survivors.Dio.Components;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using Xunit;

namespace JJBADio.Tests
{
    public class HeatAndAITests : HostTest
    {
        /// <summary>
        /// Gives the class name of the current state in the object's state machine named "Body", so
        /// tests can compare states as strings.
        /// </summary>
        private static string BodyState(CharacterBody b) => EntityStateMachine.FindByCustomName(b.gameObject, "Body").state.GetType().Name;

        // Runs ticks one by one: the printed lines, each with its tick.
        private static List<(int tick, string line)> Ticks(int count, Action<int> each)
        {
            var lines = new List<(int, string)>();
            // AddRange enumerates the Select at once, so each line is tagged with the current t
            // before each(t) runs and t is incremented.
            for (int t = 1; t <= count; each(t), t++) lines.AddRange(Run("wait 0.0166667").Select(l => (t, l)));
            return lines;
        }

        [Fact]
        public void RoadRollerOnABossRunsTheCutscene()
        {
            Run("spawn b 0 6 100000 boss", "aimat b", "press heat", "fire b");
            CharacterBody boss = host.Find("b");
            Transform model = Dio.modelLocator.modelTransform;
            // The model's local transform is saved here so the end of the test can require that
            // the cutscene restores it exactly.
            var local = (model.localPosition, model.localRotation, model.localScale);
            int start = 0;
            var lines = Ticks(1200, t =>
            {
                if (BodyState(Dio) != "DioRoadRollerCutscene") return;
                if (start == 0) start = t;
                Assert.Equal("TimeStoppedState", BodyState(boss));
                // The roller and model positions are checked only at tick 600, which falls
                // mid-cutscene.
                if (t != 600) return;
                GameObject roller = Dio.GetComponent<RoadRollerPlacer>().roller;
                Assert.True(roller.activeSelf && roller.transform.position == new Vector3(0f, 0f, 6f));
                Assert.Equal(0.7071f, roller.transform.Find("roller/drum").localRotation.x, 3);
                Assert.Equal(3f * 1.34f, model.position.y, 3);
            });

            Assert.Equal(17, start);
            Assert.DoesNotContain(lines, l => l.line.Contains("-> Dio "));
            int end = lines.First(l => l.line == "state: Dio Body GenericCharacterMain").tick;
            // Worked numbers: 564 / 30 = 18.8 s, plus 0.4 s gives 19.2 s, which is 1152 ticks at
            // 60 per second. The range allows one tick either way.
            Assert.InRange(end - start, 1151, 1153); // 564 frames at 30 fps and the 0.4 s hold
            Assert.Contains(lines, l => l.line == "state: b Body Idle" && l.tick > end);
            float[] frames = new[] { 20f, 45f, 70f, 210f }.Concat(Enumerable.Range(0, 39).Select(i => 272f + 6f * i)).Append(507f).ToArray();
            // Each damage percent is paired with the frame at the same index: 3, 3 and 3, then 12,
            // then 39 hits of 0.6 every 6 frames from 272, then 30 at 507, which makes 44 hits in
            // all.
            float[] percent = new[] { 3f, 3f, 3f, 12f }.Concat(Enumerable.Repeat(0.6f, 39)).Append(30f).ToArray();
            var hits = lines.Where(l => l.line.StartsWith("damage: Dio -> b ")).ToArray();
            // Expected damage is percent × 12 rounded to two places. For example, 3 gives 36 and
            // 0.6 gives 7.2.
            Assert.Equal(percent.Select(p => MathF.Round(p * 12f, 2)), Damage(lines.Select(l => l.line).ToArray(), "b"));
            // This converts 60 Hz ticks to 30 fps cutscene frames. A hit on tick start + 39 gives
            // 40 / 2 = 20, which lies inside the first window [20, 20.5].
            for (int i = 0; i < frames.Length; i++) Assert.InRange((hits[i].tick - start + 1) / 2f, frames[i], frames[i] + 0.5f);

            // The foot must end at z = 6 − 3.5 × 1.34 ≈ 1.31, on the x = 0 line.
            Near(new Vector3(0f, 0f, 6f - 3.5f * 1.34f), Dio.footPosition);
            Assert.Equal(local, (model.localPosition, model.localRotation, model.localScale));
            Assert.Contains("status: Dio stand meter 90/130 out", Run("status"));
        }

        [Fact]
        public void HeatOnAPlainEnemyStrikesFromBehind()
        {
            var infos = new List<DamageInfo>();
            Action<DamageReport> record = r => infos.Add(r.damageInfo);
            // The handler is removed after the ticks so it does not keep collecting damage in
            // later tests.
            GlobalEventManager.onServerDamageDealt += record;
            Run("spawn a 0 6 500", "aimat a", "press heat");
            var model = Dio.modelLocator.modelTransform.GetComponent<CharacterModel>();
            int start = 0;
            var lines = Ticks(100, t =>
            {
                if (start == 0 && BodyState(Dio) == "DioHeatStrike") start = t;
                // Age is counted so that the start tick itself is 1/60 s.
                float age = (t - start + 1) / 60f;
                // Dio must be invisible exactly while the strike is younger than 0.15 s.
                Assert.True((start > 0 && age < 0.15f) == model.invisibilityCount > 0, "hidden " + t);
                if (age >= 0.15f) Near(new Vector3(0f, 0f, 9.5f), new Vector3(Dio.footPosition.x, 0f, Dio.footPosition.z));
                if (age >= 0.15f) Near(-Vector3.forward, Dio.characterDirection.forward);
                bool armour = Dio.HasBuff(RoR2Content.Buffs.ArmorBoost);
                // Between 1.6 s and 1.62 s either armour value is accepted, which leaves a small
                // window for when the buff ends.
                if (start == 0 || age > 1.62f) Assert.False(armour); else if (age < 1.6f) Assert.True(armour);
            });
            GlobalEventManager.onServerDamageDealt -= record;

            Assert.Equal(start, lines.First(l => l.line == "time stop: begin").tick);
            // The time stop lasts 66 ticks, that is 1.1 s.
            Assert.Equal(start + 66, lines.First(l => l.line == "time stop: end").tick);
            var hits = lines.Where(l => l.line.StartsWith("damage: Dio -> a ")).ToArray();
            Assert.Equal(new[] { 36f, 36f, 36f, 252f }, Damage(lines.Select(l => l.line).ToArray(), "a"));
            float[] times = { 0.40f, 0.52f, 0.64f, 0.95f };
            // Each hit may land up to one tick after its listed time.
            for (int i = 0; i < 4; i++) Assert.InRange((hits[i].tick - start + 1) / 60f, times[i], times[i] + 1 / 60f);
            // Only the first three hits carry Stun1s.
            Assert.Equal(new[] { true, true, true, false }, infos.Select(i => (i.damageType.damageType & DamageType.Stun1s) != 0));
            Near(new Vector3(0f, 1200f, -6000f), infos[3].force);
        }

        [Fact]
        public void MonsterDioPicksItsDriversInOrder()
        {
            // Spawns an AI through the command and returns the BaseAI of the newest body named
            // DioAI.
            BaseAI Spawn(string at)
            {
                Run("spawnai " + at);
                return CharacterBody.readOnlyInstancesList.Last(b => b.name == "DioAI").master.GetComponent<BaseAI>();
            }
            BaseAI near = Spawn("0 5"), mid = Spawn("14 0"), far = Spawn("0 -30");
            // One tick is enough for each AI to select a driver.
            Run("wait 0.0166667");

            Assert.Equal("Use Secondary First Bomb", near.selectedSkilldriver.customName);
            Assert.Equal("Use Utility Bomb Dash", mid.selectedSkilldriver.customName);
            Assert.Equal(Vector3.right, mid.body.inputBank.moveVector);
            Assert.Equal("Chase", far.selectedSkilldriver.customName);
            Assert.Equal(Vector3.forward, far.body.inputBank.moveVector);

            // 0.05 s is three ticks.
            string[] lines = Run("wait 0.05");
            Assert.Contains("state: DioAI Body TimeSkip", lines);
            Assert.Equal("Use Special Sheer Heart Attack", mid.selectedSkilldriver.customName);
            Assert.False(near.body.skillLocator.special.IsReady());
            Run("wait 0.05");
            Assert.Equal("Use Primary Swing", near.selectedSkilldriver.customName);
        }

        [Fact]
        public void RoadRollerSceneLoadsAndSamples()
        {
            RoadRollerScene scene = RoadRollerScene.Load(new TextAsset(
                "# comment\nhit 0 user 0 0 0 0 0 0 1\n\nhit 1 user 9 9 9 0 0 0\nhit 1 user 4 0 8 0 0 0 1 3 3 3\n"));

            // Returns the sampled position and scale, or null when TrySample fails.
            Vector3[] At(float f) => scene.TrySample("hit", "user", f, out var p) ? new[] { p.position, p.scale } : null;
            // A frame before the first key clamps to frame 0: position zero and scale one.
            Assert.Equal(new[] { Vector3.zero, Vector3.one }, At(-2f));
            // A frame past the last key clamps to frame 1. That comes from the later, ten-number
            // line, so the six-number line for frame 1 has no effect on these samples.
            Assert.Equal(new[] { new Vector3(4f, 0f, 8f), new Vector3(3f, 3f, 3f) }, At(7f));
            // Interpolation at a quarter of the way: position 0.25 × (4, 0, 8) = (1, 0, 2), and
            // scale 1 + 0.25 × (3 − 1) = 1.5.
            Assert.Equal(new[] { new Vector3(1f, 0f, 2f), new Vector3(1.5f, 1.5f, 1.5f) }, At(0.25f));
            // An unknown target name makes sampling fail.
            Assert.False(scene.TrySample("hit", "roller", 0f, out _));
        }

        /// <summary>
        /// Vectors count as equal within a distance of 0.01.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, $"{expected} != {actual}");
    }
}
