/*
 * Runs a time stop owned by one character. On the server, Begin forces a TimeStoppedState on every
 * living body outside the owner's team and attaches FrozenProjectile to other teams' projectiles.
 * While the stop runs, Update counts down, sweeps again every 0.25 s to catch bodies not yet
 * frozen, and drives a global colour-grading volume. When time runs out, End releases the
 * projectiles and plays the resume sounds. Instances share a count of active stops, the set of
 * teams still moving and one grading volume.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;

namespace JJBAMod.Survivors.Dio.Components
{
    public class TimeStop : MonoBehaviour
    {
        /// <summary>
        /// Counts overlapping stops across all instances; movingTeams is cleared only when the last
        /// one ends.
        /// </summary>
        private static int activeStops;
        public static bool Active => activeStops > 0;

        public static readonly HashSet<TeamIndex> movingTeams = new HashSet<TeamIndex>();

        private CharacterBody body;
        private float remaining;
        private readonly List<FrozenProjectile> frozenProjectiles = new List<FrozenProjectile>();
        /// <summary>
        /// Bodies already frozen in this stop, so later sweeps skip them instead of restarting
        /// their state.
        /// </summary>
        private readonly HashSet<CharacterBody> caught = new HashSet<CharacterBody>();
        private TeamIndex team;
        private float age;
        private float refreezeTimer;
        /// <summary>
        /// Begin resets this to 0; a value set after Begin postpones the grading fade-in and the
        /// inverted flash.
        /// </summary>
        public float gradingDelay;

        private static PostProcessVolume volume;
        private static ColorGrading colorGrading;

        public bool Running => remaining > 0f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        public void Begin(float duration)
        {
            if (Running)
            {
                // A longer stop catches everything again, so bodies held for the shorter one are
                // held for the new length.
                if (duration > remaining && NetworkServer.active)
                {
                    caught.Clear();
                    FreezeEverything(duration);
                }
                remaining = Mathf.Max(remaining, duration);
                return;
            }

            remaining = duration;
            age = 0f;
            gradingDelay = 0f;
            // A body without a team component counts as the player team.
            team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            activeStops++;
            movingTeams.Add(team);
            CreateGrading();

            // Only the server changes other bodies and projectiles; every instance still runs the
            // countdown and the grading.
            if (NetworkServer.active)
                FreezeEverything(duration);
        }

        private void FreezeEverything(float duration)
        {
            foreach (var candidate in CharacterBody.readOnlyInstancesList)
            {
                if (!candidate || !candidate.healthComponent || !candidate.healthComponent.alive || caught.Contains(candidate))
                    continue;
                if (candidate.teamComponent && candidate.teamComponent.teamIndex == team)
                    continue;

                // A target machine named by SetStateOnHurt takes precedence over the machine named
                // Body.
                var machine = EntityStateMachine.FindByCustomName(candidate.gameObject, "Body");
                var setStateOnHurt = candidate.GetComponent<SetStateOnHurt>();
                if (setStateOnHurt && setStateOnHurt.targetStateMachine)
                    machine = setStateOnHurt.targetStateMachine;
                // A body whose state cannot be interrupted at Death priority is skipped now and
                // tried again on the next sweep.
                if (!machine || !machine.CanInterruptState(InterruptPriority.Death))
                    continue;

                // Champions are held half as long: a 6 s stop holds them for 3 s.
                float held = candidate.isChampion ? duration * 0.5f : duration;
                machine.SetInterruptState(new TimeStoppedState { duration = held }, InterruptPriority.Death);
                caught.Add(candidate);

                // The idle machines listed by SetStateOnHurt are sent to Idle, so they leave their
                // current states as well.
                if (setStateOnHurt && setStateOnHurt.idleStateMachine != null)
                    foreach (var idleMachine in setStateOnHurt.idleStateMachine)
                        if (idleMachine) idleMachine.SetNextState(new EntityStates.Idle());
            }

            foreach (var controller in InstanceTracker.GetInstancesList<ProjectileController>())
            {
                var teamFilter = controller ? controller.GetComponent<TeamFilter>() : null;
                if (!teamFilter || teamFilter.teamIndex == team) continue;
                // A projectile that already carries a FrozenProjectile, from any stop, is not
                // frozen twice.
                if (controller.GetComponent<FrozenProjectile>()) continue;
                frozenProjectiles.Add(controller.gameObject.AddComponent<FrozenProjectile>());
            }
        }

        private void End()
        {
            caught.Clear();
            activeStops = Mathf.Max(0, activeStops - 1);
            if (activeStops == 0)
                movingTeams.Clear();

            foreach (var frozen in frozenProjectiles)
                if (frozen) frozen.Release();
            frozenProjectiles.Clear();

            Util.PlaySound(DioSounds.timeResume, gameObject);
            Util.PlaySound(DioSounds.timeResumeLine, gameObject);
        }

        private void Update()
        {
            if (!Running) return;

            age += Time.deltaTime;
            remaining -= Time.deltaTime;
            refreezeTimer -= Time.deltaTime;

            // The sweep catches bodies and projectiles that appeared or became interruptible. It
            // stops in the last 0.3 s, so nothing new is frozen just before release.
            if (NetworkServer.active && refreezeTimer <= 0f && remaining > 0.3f)
            {
                refreezeTimer = 0.25f;
                FreezeEverything(remaining);
            }

            UpdateGrading();

            if (remaining <= 0f)
            {
                remaining = 0f;
                if (volume) volume.weight = 0f;
                End();
            }
        }

        private void OnDestroy()
        {
            if (Running)
            {
                remaining = 0f;
                End();
            }
            // The shared volume is zeroed only when no stop remains active.
            if (volume && !Active)
                volume.weight = 0f;
        }

        private void CreateGrading()
        {
            if (volume) return;
            var go = new GameObject("TheWorldTimeStopGrading");
            // One grading object serves every stop and survives scene loads; later stops reuse it
            // through the early return.
            Object.DontDestroyOnLoad(go);
            go.layer = LayerIndex.postProcess.intVal;
            volume = go.AddComponent<PostProcessVolume>();
            volume.isGlobal = true;
            volume.priority = 200f;
            volume.weight = 0f;
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            colorGrading = profile.AddSettings<ColorGrading>();
            colorGrading.enabled.Override(true);
            colorGrading.saturation.Override(-100f);
            colorGrading.contrast.Override(25f);
            colorGrading.hueShift.Override(0f);
            volume.sharedProfile = profile;
        }

        private void UpdateGrading()
        {
            if (!volume) return;
            float t = age - gradingDelay;
            // The weight fades in over 0.15 s after the delay and fades out over the last 0.4 s.
            // At t 0.075 with 2 s left the weight is 0.5, and at full fade-in with 0.2 s left it
            // is also 0.5.
            volume.weight = Mathf.Clamp01(t / 0.15f) * Mathf.Clamp01(remaining / 0.4f);
            // The first 0.3 s show an inverted look with hue turned by 180 and saturation and
            // exposure raised. After that the picture is grey and slightly darker.
            bool inverted = t < 0.3f;
            colorGrading.hueShift.Override(inverted ? 180f : 0f);
            colorGrading.saturation.Override(inverted ? 40f : -100f);
            colorGrading.postExposure.Override(inverted ? 0.5f : -0.2f);
        }
    }
}
