/*
 * Exercises Dio's primary skills and the stand meter: punches spend meter, the stand takes part of
 * the damage Dio receives and breaks when empty, THE WORLD punches a tracked enemy, and vampire
 * and drain hits heal. The tests drive Dio with text commands through Run and read back damage,
 * sound and heal lines. Between commands, Stand and Weapon read his components directly, and the
 * last test round-trips the punch state through a network writer and reader.
 */
using System.Linq;
using System.Reflection;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio;
using JJBAMod.Survivors.Dio.SkillStates;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace JJBADio.Tests
{
    public class PrimaryTests : HostTest
    {
        private static StandUser Stand => Dio.GetComponent<StandUser>();

        /// <summary>
        /// The current state of Dio's Weapon state machine, where TheWorldPunch runs.
        /// </summary>
        private static EntityStates.EntityState Weapon => EntityStateMachine.FindByCustomName(Dio.gameObject, "Weapon").state;

        /// <summary>
        /// Each punch is a press followed by 0.8 s, so one swing ends before the next press;
        /// Punches(3) yields six commands.
        /// </summary>
        private static string[] Punches(int count) => Enumerable.Repeat(new[] { "press primary", "wait 0.8" }, count).SelectMany(c => c).ToArray();

        [Fact]
        public void StandMeterTakesHalfTheDamageAndBreaksWhenDry()
        {
            Assert.Contains("status: Dio stand meter 130/130", Run("spawn a 0 3 2000", "aimat a", "status"));

            // A punch brings the stand out and pays 4; the stand then takes half of a 12 hit.
            string[] lines = Run("press primary", "fire a", "wait 0.8");
            // Dio's own line shows 6 because the 12 hit is halved, which takes the meter to 130 -
            // 4 - 6 = 120.
            Assert.Equal(new[] { 6f }, Damage(lines, "Dio"));
            Assert.Equal(120f, Stand.gauge, 3);

            // Twenty-nine more punches at 4 each take the meter from 120 to 4, so the stand is not
            // yet broken, but the utility is already not ready.
            Run(Punches(29));
            Assert.Equal(4f, Stand.gauge, 3);
            Assert.False(Stand.Broken);
            Assert.False(Dio.skillLocator.utility.IsReady());
            // The last punch spends the final 4, which brings the meter to 0 and breaks the stand.
            Run(Punches(1));
            Assert.True(Stand.Broken);

            // Refilling 130 at 5 a second takes 26 s; the stand skills wait for all of it.
            Run("wait 25");
            Assert.False(Dio.skillLocator.utility.IsReady());
            Run("wait 2");
            Assert.False(Stand.Broken);
            Assert.True(Dio.skillLocator.utility.IsReady());
        }

        [Fact]
        public void TheWorldPunchesTrackedEnemyOrDioPunchesHimself()
        {
            // Nothing within 15 m in front: the enemy at Dio's side, a little behind, takes his own swing.
            string[] own = Run("spawn b 1.5 -0.5", "aim 0 1 10", "press primary", "wait 1.5");
            Assert.Equal(new[] { 14.4f }, Damage(own, "b"));
            Assert.Contains("sound: Play_Kira_Swing1", own);
            // His own swing costs no meter.
            Assert.Equal(130f, Stand.gauge);

            Run("spawn a 0 6 500", "aimat a");
            string[] lines = new string[0];
            for (int i = 0; i < 3; i++)
            {
                lines = lines.Concat(Run("press primary", "wait 0.2")).ToArray();
                // swingIndex counts 0, 1, 2 across the three presses, checked 0.2 s after each
                // while the punch is still running.
                Assert.Equal(i, Assert.IsType<TheWorldPunch>(Weapon).swingIndex);
                // The stand stands off 1.3 m from the enemy at (0, 1, 6).
                Assert.True(Vector3.Distance(new Vector3(0f, 1f, 4.7f), Stand.StandObject.transform.position) < 0.1f);
                lines = lines.Concat(Run("wait 0.3")).ToArray();
            }
            Assert.Equal(new[] { 31.2f, 31.2f, 31.2f }, Damage(lines, "a"));
            Assert.Equal(new[] { "sound: Play_Dio_Shout1", "sound: Play_Dio_Shout2", "sound: Play_Dio_Shout3" }, lines.Where(l => l.Contains("Shout")));
            // Three stand punches at 4 each take the meter from 130 to 118.
            Assert.Equal(118f, Stand.gauge, 3);
        }

        [Fact]
        public void VampireStrikeHealsDioForPartOfTheDamage()
        {
            Run("spawn a 0 2 500", "aimat a", "select primary DioVampireStrikes", "fire a", "wait 0.5");
            string[] lines = Run("press primary", "wait 1");
            Assert.Equal(new[] { 28.8f }, Damage(lines, "a"));
            // The heal is 12% of the hit: 28.8 × 0.12 = 3.456, printed as 3.46.
            Assert.Contains("heal: Dio +3.46", lines);
        }

        [Fact]
        public void DamageDealtHealsOnlyForVampireAndDrainHits()
        {
            Run("spawn a 0 5 500");
            // Health and meter start below full so that both a heal and a refill can show up in
            // the differences.
            Dio.healthComponent.health = 50f;
            Stand.gauge = 100f;
            (float heal, float meter) Blast(DamageAPI.ModdedDamageType? type)
            {
                float health = Dio.healthComponent.health, gauge = Stand.gauge;
                var blast = new BlastAttack { attacker = Dio.gameObject, teamIndex = TeamIndex.Player, position = host.Find("a").corePosition, baseDamage = 10f, falloffModel = BlastAttack.FalloffModel.None };
                if (type.HasValue) blast.AddModdedDamageType(type.Value);
                Assert.Equal(1, blast.Fire().hitCount);
                // The health change is rounded to three places so float noise cannot break the
                // tuple comparison.
                return ((float)System.Math.Round(Dio.healthComponent.health - health, 3), Stand.gauge - gauge);
            }
            // A plain 10-damage blast changes nothing, a vampire blast heals 1.2 (12%), and a
            // drain blast heals 5 and adds 4 to the meter.
            Assert.Equal((0f, 0f), Blast(null));
            Assert.Equal((1.2f, 0f), Blast(DioAssets.vampireDamageType));
            Assert.Equal((5f, 4f), Blast(DioAssets.drainDamageType));
        }

        [Fact]
        public void TheWorldPunchSerializesItsTarget()
        {
            Run("spawn a 0 6 500", "aimat a", "press primary", "wait 0.1");
            var punch = Assert.IsType<TheWorldPunch>(Weapon);
            var writer = new NetworkWriter();
            punch.OnSerialize(writer);
            var copy = new TheWorldPunch();
            copy.OnDeserialize(new NetworkReader(writer));
            var again = new NetworkWriter();
            copy.OnSerialize(again);
            // The copy must re-serialize to identical bytes, so every field that is written must
            // also be read back in the same order.
            Assert.Equal(writer.ToArray(), again.ToArray());

            // Reads private fields by name, so renaming useStand, punchDirection or lockedTarget
            // breaks this test without any compile error.
            object Field(object o, string name) => typeof(TheWorldPunch).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
            Assert.True((bool)Field(copy, "useStand"));
            Assert.Equal(Vector3.forward, (Vector3)Field(copy, "punchDirection"));
            HurtBox target = ((HurtBoxReference)Field(copy, "lockedTarget")).ResolveHurtBox();
            Assert.Same(host.Find("a").mainHurtBox, target);
            Assert.Same(((HurtBoxReference)Field(punch, "lockedTarget")).ResolveHurtBox(), target);
        }
    }
}
