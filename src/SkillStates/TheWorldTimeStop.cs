/*
 * Runs the time-stop cutscene from two animation segments with camera cuts and sounds, charging
 * stand gauge and surging the aura when the cutscene starts. When cutscene time reaches stopTime,
 * it starts the actual time stop once, along with a flash and a screen shake. If the cutscene
 * exits earlier, it still starts a time stop of the base length.
 */
using UnityEngine;
using RoR2;
using EntityStates;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    public class TheWorldTimeStop : StandCutscene
    {
        /// <summary>
        /// Static cinematic track, supplied to the base through Track. It is assigned outside this
        /// class.
        /// </summary>
        public static StandCinematic.Track track;

        private static readonly Segment[] segments = {
            new Segment { userState = "TimeStopStart", standState = "TimeStopStart", cameraSegment = "s1", frames = 32f, sound = DioSounds.timeStopCall },
            new Segment { userState = "TimeStopHold", standState = "TimeStopHold", cameraSegment = "s2", frames = 52f, sound = DioSounds.timeStopShot }
        };

        private const float stopTime = 1.4666667f;

        private bool stopped;

        protected override Segment[] Segments => segments;
        protected override StandCinematic.Track Track => track;
        protected override string TitleToken => DioSurvivor.DIO_PREFIX + "ULTIMATE_TITLE";
        protected override Color TitleColor => DioFX.gold;
        protected override Color TintColor => new Color(1f, 0.8f, 0.2f, 0.12f);
        protected override Vector3 StandOffset => new Vector3(0.6f, 0f, -0.9f);

        protected override void OnCutsceneStart()
        {
            if (standUser) standUser.UseStand(DioStaticValues.timeStopStandCost);

            DioAura.Surge(gameObject, Duration + 0.5f);
        }

        protected override void OnCutsceneUpdate(float time)
        {
            // The stopped flag makes this run once. Before stopTime the update does nothing.
            if (stopped || time < stopTime) return;
            stopped = true;

            Util.PlaySound(DioSounds.timeStop, gameObject);
            TimeStop timeStop = GetComponent<TimeStop>();
            // The stop also covers the rest of the cutscene and the end hold, so the full
            // timeStopDuration remains afterwards. For example, with Duration 2, EndHold 0.5 and
            // timeStopDuration 5, it runs 5 + (2 − 1.4666667) + 0.5 ≈ 6.03 s.
            if (timeStop) timeStop.Begin(DioStaticValues.timeStopDuration + Duration - stopTime + EndHold);

            if (DioFX.timeStopFlash)
                EffectManager.SpawnEffect(DioFX.timeStopFlash, new EffectData { origin = characterBody.corePosition, scale = 1f }, false);

            ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition,
                new Wave { amplitude = 2.5f, frequency = 20f }, 0.6f, 60f, true);
        }

        protected override void OnCutsceneExit()
        {
            // If the update already started the stop, nothing is done here. Otherwise an early
            // exit still grants the plain timeStopDuration.
            if (stopped) return;
            stopped = true;
            TimeStop timeStop = GetComponent<TimeStop>();
            if (timeStop) timeStop.Begin(DioStaticValues.timeStopDuration);
        }

        protected override void PlayEndAnimation()
        {
            PlayAnimation("FullBody, Override", "TimeStopEnd", "ShootGun.playbackRate", 0.5f, 0f);
            if (standUser) standUser.PlayStandAnimation("TimeStopEnd", 0.05f);
        }
    }
}
