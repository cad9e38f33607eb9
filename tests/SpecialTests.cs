using System.Linq;
using RoR2;
using Xunit;

namespace JJBADio.Tests
{
    public class SpecialTests : HostTest
    {
        private static int Index(string[] lines, string line)
        {
            int i = System.Array.IndexOf(lines, line);
            Assert.True(i >= 0, line);
            return i;
        }

        // One tick a step, each closed by a status, so a line's tick is the count of statuses before it, plus one.
        private static string[] Ticks(int n) => Enumerable.Range(0, n).SelectMany(_ => new[] { "wait 0.0167", "status" }).ToArray();

        private static int[] TicksOf(string[] lines, string start) => Enumerable.Range(0, lines.Length)
            .Where(i => lines[i].StartsWith(start)).Select(i => lines.Take(i).Count(l => l == "status: time moving") + 1).ToArray();

        private static float[] Heals(string[] lines) => lines.Where(l => l.StartsWith("heal: Dio +"))
            .Select(l => float.Parse(l.Substring(11), System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void MudaRushSendsTheStandToTheLockedOnEnemy()
        {
            // 12 m off, far beyond the stand's own reach: only the lock-on brings it there.
            string[] lines = Run("spawn a 3 12 2000", "aimat a", "press special", "wait 2.1", "status");

            Assert.Equal(Enumerable.Repeat(8.4f, 12).Append(60f), Damage(lines, "a"));
            Assert.True(Index(lines, "sound: Play_Dio_Rush") < Index(lines, "state: Dio Weapon2 MudaRush"));
            Assert.True(Index(lines, "sound: Play_Dio_RushFinish") < Index(lines, "damage: Dio -> a 60"));
            Assert.Contains("status: Dio stand meter 100/130 out", lines);
        }

        [Fact]
        public void MudaFinisherLandsTwoStunningBlowsThenALaunch()
        {
            Run("spawn a 0 4 2000", "aimat a", "select special DioMudaFinisher", "wait 0.1");
            string[] lines = Run(Ticks(55).Prepend("status").Prepend("press special").ToArray());

            // The press is the state's first tick; 0.15, 0.40 and 0.75 of 1.1 s are 0.165, 0.44 and 0.825 s.
            Assert.Equal(new[] { 10, 27, 50 }, TicksOf(lines, "damage: Dio -> a"));
            Assert.Equal(new[] { 42f, 42f, 108f }, Damage(lines, "a"));
            Assert.Equal(10, TicksOf(lines, "state: a Body StunState")[0]);
            Assert.True(host.Find("a").characterMotor.velocity.y > 5f);
            Assert.Contains("status: Dio stand meter 105/130 out", lines);
        }

        [Fact]
        public void BloodDrainHealsAndFeedsTheStandAndAMissEnds()
        {
            // A lunge at empty air, backwards: 0.35 s at 22 m/s less the motor's braking, then back to main.
            string[] miss = Run("aim 0 1 -20", "press standspecial", "wait 0.4");
            Assert.Equal("state: Dio Body GenericCharacterMain", miss.Last(l => l.StartsWith("state: Dio Body")));
            Assert.InRange(Dio.footPosition.z, -7.7f, -6.9f);
            Assert.DoesNotContain(miss, l => l.StartsWith("damage:"));

            // A rush behind leaves the meter at 100 and the stand out; twelve shots take 72 from Dio and 72 from it.
            host.StartStage();
            Run("spawn a 0 4 2000", "spawn b 0 -4 2000", "aimat b", "press special", "wait 2.1");
            Run(Enumerable.Repeat("fire a", 12).Append("wait 0.1").ToArray());
            Assert.Equal(38f, Dio.healthComponent.health, 1f);

            string[] lines = Run("aimat a", "press standspecial", "wait 2", "status");
            // The lunge's catch, six ticks of 120% and the 500% throw, every one a drain hit.
            Assert.Equal(Enumerable.Repeat(14.4f, 7).Append(60f), Damage(lines, "a"));
            Assert.Equal(Enumerable.Repeat(7.2f, 7), Heals(lines).Take(7));
            Assert.Contains("status: Dio stand meter 50/130 out", lines);
        }

        [Fact]
        public void VaporizationFreezingShattersOnEveryEnemyNear()
        {
            Run("spawn a 0 4 2000", "spawn near 5 9 2000", "spawn far 0 20 2000", "aimat a", "select standspecial DioVaporizationFreezing", "wait 0.1");
            EffectManager.spawned.Clear();
            string[] lunge = Run(Ticks(42).Prepend("status").Prepend("press standspecial").ToArray());
            // The lunge starts the tick after the press and catches at once; 0.7 s of the hold ends on tick 44.
            Assert.Equal(new[] { 2 }, TicksOf(lunge, "damage: Dio -> a 24"));
            Assert.Contains("state: a Body FrozenState", lunge);
            Assert.Equal(new[] { 3 }, TicksOf(lunge, "state: Dio Body DioFreezeShatter"));
            Assert.Contains("status: Dio stand meter 115/130 out", lunge);
            Assert.Equal(5, EffectManager.spawned.Count(e => e.name == "DioFrostBurst"));

            string[] shatter = Run("wait 0.0167");
            Assert.Equal(new[] { 96f }, Damage(shatter, "a"));
            Assert.Equal(new[] { 96f }, Damage(shatter, "near"));
            Assert.Contains("state: near Body FrozenState", shatter);
            Assert.Empty(Damage(shatter, "far"));
        }

        [Fact]
        public void DrinkEndsOnceItsVictimDiesButNeverBeforeItsFirstTick()
        {
            // Killed by the lunge's catch: the drink still waits for its first tick at 0.25 s, then ends.
            Run("spawn a 0 4 10", "aimat a");
            string[] lines = Run(Ticks(30).Prepend("status").Prepend("press standspecial").ToArray());
            int grab = TicksOf(lines, "state: Dio Body DioBloodDrink").Single();
            Assert.True(TicksOf(lines, "death: a").Single() < grab);
            Assert.Equal(new[] { grab + 14 }, TicksOf(lines, "sound: Play_Dio_DrainSuck"));
            Assert.Equal(new[] { grab + 14 }, TicksOf(lines, "sound: Play_Dio_DrainEnd"));

            // Killed by the second tick: it ends on that tick, the other four ticks and the throw unspent.
            host.StartStage();
            lines = Run("spawn b 0 4 40", "aimat b", "press standspecial", "wait 1.5");
            Assert.Equal(3, Damage(lines, "b").Length);
            Assert.Equal(Index(lines, "death: b") + 1, Index(lines, "sound: Play_Dio_DrainEnd"));
        }
    }
}
