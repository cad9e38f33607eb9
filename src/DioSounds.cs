/*
 * Holds the sound event names that Dio's code uses, as constants plus three-entry arrays for
 * swings and hits, and picks a shout for a punch step. DioAssets.Init turns the hit names into
 * network sound events.
 */
using System;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.SkillStates;
using UnityEngine;

namespace JJBAMod.Survivors.Dio {
    public static class DioSounds {
        public const string dioPunchHit = "Play_bandit2_m2_impact";
        public const string knifeThrow = "Play_Dio_KnifeThrow";
        public const string knifeHit = "Play_JJBA_KnifeHit";
        public const string dash = "Play_Dio_Dash";
        public const string timeSkip = "Play_Dio_TimeSkip";
        public const string timeSkipHit = "Play_Dio_TimeSkipHit";
        public const string rushStart = "Play_Dio_Rush";
        public const string rushFinish = "Play_Dio_RushFinish";
        public const string heatStart = "Play_Dio_HeatStart";
        public const string heatHit = "Play_Dio_HeatHit";
        public const string ghaHit = "Play_Dio_GhaHit";
        public const string ghaAtk = "Play_Dio_GhaAtk";
        public const string timeStopCall = "Play_Dio_TheWorld";
        public const string timeStop = "Play_JJBA_TimeStop";
        public const string timeResume = "Play_JJBA_TimeResume";
        public const string timeResumeLine = "Play_Dio_TimeResume";
        public const string timeStopShot = "Play_Dio_TimeStopShot";
        public const string drainLunge = "Play_Dio_DrainLunge";
        public const string drainGrab = "Play_Dio_DrainGrab";
        public const string drainSuck = "Play_Dio_DrainSuck";
        public const string drainEnd = "Play_Dio_DrainEnd";
        public const string knifeWall = "Play_Dio_KnifeWall";
        public const string muda = "Play_Dio_Muda";
        public const string step = "Play_Dio_Step";

        public static readonly string[] standPunchSwings = {
            "Play_JJBA_StandSwing1",
            "Play_JJBA_StandSwing2",
            "Play_JJBA_StandSwing3"
        };
        /// <summary>
        /// DioAssets creates one network sound event per entry, in this order, so adding a name
        /// here adds a hit sound event there.
        /// </summary>
        public static readonly string[] standPunchHits = {
            "Play_JJBA_StandHit1",
            "Play_JJBA_StandHit2",
            "Play_JJBA_StandHit3"
        };
        public static readonly string[] dioSwings = {
            "Play_Kira_Swing1",
            "Play_Kira_Swing2",
            "Play_Kira_Swing3"
        };

        /// <summary>
        /// Each step has its own array of options, so a step can hold several shouts. With one
        /// entry each, the pick for a step is fixed.
        /// </summary>
        private static readonly string[][] punchShouts = {
            new string[] { "Play_Dio_Shout1" },
            new string[] { "Play_Dio_Shout2" },
            new string[] { "Play_Dio_Shout3" }
        };

        /// <summary>
        /// Wraps the step around the three groups: step 4 gives 4 % 3 = 1, the second group. A
        /// negative step gives a negative remainder in C#, which indexes out of range, so callers
        /// must pass zero or more.
        /// </summary>
        public static string PunchShout(int step) {
            return Pick(punchShouts[step % punchShouts.Length]);
        }

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
        /// Length - 1.
        /// </summary>
        private static string Pick(string[] options) {
            return options[UnityEngine.Random.Range(0, options.Length)];
        }
    }
}
