using EntityStates;
using RoR2;
using UnityEngine;

namespace JJBAMod.Modules.Stands
{
    // A stand cut-in on the user's body machine. Segments play back to back at 30 frames a
    // second, each starting its user animation, stand animation, camera segment and sound.
    // Hooks: OnCutsceneStart on entering, OnCutsceneUpdate every step with the time in seconds,
    // PlayEndAnimation at Duration, OnCutsceneEnd EndHold seconds later when the cutscene ran to
    // its end, and OnCutsceneExit on every exit, interrupted or not.
    public abstract class StandCutscene : BaseState
    {
        public class Segment
        {
            public string userState;
            public string standState;
            public string cameraSegment;
            public float frames;
            public string sound;
            // Length of the user's clip when only `frames` of it are shown, so it keeps its speed.
            public float clipTotalFrames;
        }

        protected abstract Segment[] Segments { get; }
        protected abstract StandCinematic.Track Track { get; }
        protected abstract string TitleToken { get; }
        protected virtual Color TitleColor => Color.white;
        protected virtual Color TintColor => Color.clear;
        // Where the stand stands during the cutscene, relative to the user's facing.
        protected virtual Vector3 StandOffset => standUser && standUser.definition != null ? standUser.definition.standOffset : Vector3.zero;
        // Seconds the user is held after the last frame.
        protected virtual float EndHold => 0.5f;

        // Total frames over 30.
        protected float Duration { get; private set; }
        protected StandCinematic Cinematic { get; private set; }
        protected StandUser standUser;
        // The user's flat facing when the cutscene began.
        protected Vector3 forward;

        private int segmentIndex = -1;
        private bool ended, finished;

        protected abstract void OnCutsceneStart();
        protected abstract void OnCutsceneUpdate(float time);
        protected abstract void OnCutsceneExit();
        protected virtual void PlayEndAnimation() { }
        protected virtual void OnCutsceneEnd() { }

        public override void OnEnter()
        {
            base.OnEnter();
            standUser = GetComponent<StandUser>();
            forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;

            float frames = 0f;
            foreach (Segment segment in Segments) frames += segment.frames;
            Duration = frames / StandCinematic.FramesPerSecond;

            Quaternion facing = Quaternion.LookRotation(forward);
            Cinematic = gameObject.AddComponent<StandCinematic>();
            Cinematic.track = Track;
            Cinematic.SetOrigin(characterBody.footPosition, facing);
            Cinematic.titleToken = TitleToken;
            Cinematic.titleColor = TitleColor;
            Cinematic.tintColor = TintColor;

            if (standUser) standUser.BeginHold(facing * StandOffset, forward, Duration + EndHold);

            OnCutsceneStart();
            Play(0f);
        }

        // Index of the segment playing at this frame and the frame within it; past the end, the last.
        private int SegmentAt(float frame, out float local)
        {
            Segment[] segments = Segments;
            for (int i = 0; i < segments.Length; i++)
            {
                if (frame < segments[i].frames || i == segments.Length - 1)
                {
                    local = frame;
                    return i;
                }
                frame -= segments[i].frames;
            }
            local = frame;
            return -1;
        }

        // Starts every segment the time has reached, in order.
        private void Play(float time)
        {
            int index = SegmentAt(time * StandCinematic.FramesPerSecond, out _);
            while (segmentIndex < index)
            {
                Segment segment = Segments[++segmentIndex];
                float clipFrames = segment.clipTotalFrames > 0f ? segment.clipTotalFrames : segment.frames;
                if (!string.IsNullOrEmpty(segment.userState))
                    PlayAnimation("FullBody, Override", segment.userState, "Cutscene.playbackRate", clipFrames / StandCinematic.FramesPerSecond);
                if (standUser && !string.IsNullOrEmpty(segment.standState))
                    standUser.PlayStandAnimation(segment.standState, 0.05f);
                if (!string.IsNullOrEmpty(segment.sound))
                    Util.PlaySound(segment.sound, gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                characterMotor.velocity = new Vector3(0f, Mathf.Min(characterMotor.velocity.y, 0f), 0f);
            }
            if (finished) return;

            float time = fixedAge;
            Play(time);
            OnCutsceneUpdate(time);
            if (!ended && time >= Duration)
            {
                ended = true;
                PlayEndAnimation();
            }
            if (time >= Duration + EndHold)
            {
                finished = true;
                OnCutsceneEnd();
                if (isAuthority) outer.SetNextStateToMain();
            }
        }

        public override void Update()
        {
            base.Update();
            if (!Cinematic) return;
            int index = SegmentAt(age * StandCinematic.FramesPerSecond, out float local);
            Cinematic.segment = index >= 0 ? Segments[index].cameraSegment : null;
            Cinematic.frame = local;
        }

        public override void OnExit()
        {
            OnCutsceneExit();
            if (Cinematic) Object.Destroy(Cinematic);
            if (standUser) standUser.EndAction();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
