/*
 * Plays a four-part road-roller finisher against one resolved target, timing hits, flashes and
 * prop placement on a shared clock of 30 frames per second. OnCutsceneStart fixes the ground
 * point, facing and scale, saves the user model's transform and rendering flags, starts a time
 * stop and freezes the target. OnCutsceneUpdate then fires damage at fixed frame marks on the
 * server, while Update feeds the same frame count to a placer component. OnCutsceneEnd lands the
 * user where the last scene pose puts them. Both end paths call Restore, which undoes the model,
 * renderer, locator, placer and prop changes made at start.
 */
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using EntityStates;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    public class DioRoadRollerCutscene : StandCutscene
    {
        /// <summary>
        /// Segment lengths chain into the frame constants below: hit 0–86, cut 86–122, atk 122–513
        /// and end 513–564. Changing a frames value here means shifting cutStart, atkStart,
        /// endStart and the placer spans to match.
        /// </summary>
        private static readonly Segment[] segments =
        {
            new Segment { userState = "GhaHit", standState = "GhaHit", cameraSegment = "hit", frames = 86f, sound = DioSounds.ghaHit },
            new Segment { userState = "GhaCut", cameraSegment = "cut", frames = 36f, sound = DioSounds.ghaAtk, clipTotalFrames = 46f },
            new Segment { userState = "GhaAtk", cameraSegment = "atk", frames = 391f },
            new Segment { userState = "GhaEnd", cameraSegment = "atk_e", frames = 51f },
        };

        /// <summary>
        /// Frame marks for the three light opening hits, all inside the 86-frame hit segment.
        /// </summary>
        private static readonly float[] openingHits = { 20f, 45f, 70f };

        public static StandCinematic.Track track;
        /// <summary>
        /// When this is null, no placer is added and OnCutsceneEnd skips the landing teleport, so
        /// only Restore's cleanup runs.
        /// </summary>
        public static RoadRollerScene scene;

        public HurtBoxReference targetReference;
        HurtBox target;
        CharacterBody boss;
        Transform model;
        Vector3 modelLocalPosition;
        Quaternion modelLocalRotation;
        Vector3 modelLocalScale;
        /// <summary>
        /// Holds only the renderers this cutscene switched to update off-screen, so Restore turns
        /// off just those and leaves renderers that were already updating unchanged.
        /// </summary>
        SkinnedMeshRenderer[] culledMeshes;
        ModelLocator modelLocator;
        bool modelLocatorWasUpdating;
        RoadRollerPlacer placer;
        GameObject roller;

        Vector3 ground;
        Quaternion facing;
        float sceneScale;
        int openingIndex;
        bool landed, finaleDone;
        /// <summary>
        /// Next pound frame. It starts at poundFrom and advances by poundEvery, giving 39 pounds at
        /// frames 272, 278 … 500, because the next value, 506, exceeds poundTo.
        /// </summary>
        float nextPound = poundFrom;

        private const float hitStart = 0f;
        private const float cutStart = 86f;
        private const float atkStart = 122f;
        private const float endStart = 513f;
        /// <summary>
        /// Landing, the pound window and the finale all fall in the atk segment (frames 122–513).
        /// 507 is the last mark before the end segment starts at 513.
        /// </summary>
        private const float landing = 210f;
        private const float poundFrom = 272f;
        private const float poundTo = 502f;
        private const float poundEvery = 6f;
        private const float finale = 507f;

        protected override Segment[] Segments => segments;
        protected override StandCinematic.Track Track => track;
        protected override string TitleToken => DioSurvivor.DIO_PREFIX + "GHA_TITLE";
        protected override Color TitleColor => new Color(1f, 0.85f, 0.3f);
        protected override Color TintColor => Color.clear;
        protected override float EndHold => 0.4f;

        public override void OnEnter()
        {
            // Resolved before base.OnEnter. boss stays null when nothing resolves or the hurt box
            // has no health component, and every later use then falls back to points in front of
            // the user.
            target = targetReference.ResolveHurtBox();
            boss = target && target.healthComponent ? target.healthComponent.body : null;
            base.OnEnter();
        }

        protected override void OnCutsceneStart()
        {
            model = GetModelTransform();
            // Without a boss, the scene is set 3 units ahead of the user's feet.
            Vector3 to = boss ? boss.footPosition : characterBody.footPosition + forward * 3f;
            Vector3 d = to - characterBody.footPosition;
            d.y = 0f;
            // The direction is flattened to the horizontal plane. When its squared length is 0.01
            // or less, which happens when the target is nearly underfoot, the aim forward is used
            // so LookRotation never gets a near-zero vector.
            facing = Quaternion.LookRotation(d.sqrMagnitude > 0.01f ? d.normalized : forward);
            ground = to;

            // Larger targets enlarge the scene. A bestFitRadius of 2.4 gives 2, 0.6 clamps up to
            // 1, and 6 clamps down to 2.5.
            float extraScale = boss ? Mathf.Clamp(boss.bestFitRadius / 1.2f, 1f, 2.5f) : 1f;
            sceneScale = (model ? model.lossyScale.y : 1f) * extraScale;

            TimeStop stop = GetComponent<TimeStop>();
            // If a stop was already running, gradingDelay is left as it was. Otherwise grading is
            // held back for the cutscene's Duration.
            if (stop)
            {
                bool wasRunning = stop.Running;
                stop.Begin(Duration + 1.5f);
                if (!wasRunning) stop.gradingDelay = Duration;
            }

            // The freeze lasts half a second past the end hold, and OnCutsceneUpdate renews it
            // with the remaining time.
            if (NetworkServer.active && boss)
                Freeze(boss, Duration + EndHold + 0.5f);

            if (model)
            {
                // Saved so Restore can put the model back after the placer has moved it and the
                // scale below has enlarged it.
                modelLocalPosition = model.localPosition;
                modelLocalRotation = model.localRotation;
                modelLocalScale = model.localScale;
                model.localScale = modelLocalScale * extraScale;

                // These renderers are forced to keep skinning while Unity treats them as
                // off-screen.
                culledMeshes = model.GetComponentsInChildren<SkinnedMeshRenderer>()
                    .Where(r => !r.updateWhenOffscreen).ToArray();
                foreach (SkinnedMeshRenderer r in culledMeshes) r.updateWhenOffscreen = true;
            }
            modelLocator = GetComponent<ModelLocator>();
            if (modelLocator)
            {
                // Auto-update is switched off so the locator stops driving the model transform
                // during the scene. The previous value is kept for Restore.
                modelLocatorWasUpdating = modelLocator.autoUpdateModelTransform;
                modelLocator.autoUpdateModelTransform = false;
            }

            if (DioAssets.roadRollerPrefab)
                roller = UnityEngine.Object.Instantiate(DioAssets.roadRollerPrefab);

            if (scene != null)
            {
                placer = gameObject.AddComponent<RoadRollerPlacer>();
                placer.scene = scene;
                // The spans repeat the segment boundaries in absolute frames, which is the same
                // clock Update writes to placer.frame.
                placer.spans = new[]
                {
                    new RoadRollerPlacer.Span { segment = "hit", start = hitStart, frames = cutStart },
                    new RoadRollerPlacer.Span { segment = "cut", start = cutStart, frames = 36f },
                    new RoadRollerPlacer.Span { segment = "atk", start = atkStart, frames = 391f },
                    new RoadRollerPlacer.Span { segment = "atk_e", start = endStart, frames = 51f },
                };
                placer.model = model;
                placer.ground = ground;
                placer.facing = facing;
                placer.scale = sceneScale;
                placer.standScale = 1.29f * extraScale;
                placer.cinematic = Cinematic;
                placer.standUser = standUser;
                placer.roller = roller;
            }
        }

        /// <summary>
        /// Puts the body's "Body" state machine, or the one SetStateOnHurt targets, into
        /// TimeStoppedState at Death priority. An existing time stop is only extended through
        /// HoldFor, so the repeated calls from OnCutsceneUpdate do not restart it. A body whose
        /// current state cannot be interrupted at Death priority is left alone. Idle machines are
        /// sent back to their main state.
        /// </summary>
        private static void Freeze(CharacterBody body, float duration)
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            SetStateOnHurt soh = body.GetComponent<SetStateOnHurt>();
            if (soh && soh.targetStateMachine)
                machine = soh.targetStateMachine;
            if (!machine) return;

            if (machine.state is TimeStoppedState ts)
            {
                ts.HoldFor(duration);
                return;
            }

            if (!machine.CanInterruptState(InterruptPriority.Death)) return;

            machine.SetInterruptState(new TimeStoppedState { duration = duration }, InterruptPriority.Death);

            if (soh && soh.idleStateMachine != null)
                foreach (EntityStateMachine idle in soh.idleStateMachine)
                    if (idle) idle.SetNextStateToMain();
        }

        public override void Update()
        {
            base.Update();
            // Converts age to frames at 30 per second, the same scale as the frame constants and
            // spans.
            if (placer) placer.frame = age * 30f;
        }

        protected override void OnCutsceneUpdate(float time)
        {
            float frame = time * 30f;
            bool server = NetworkServer.active;
            // Renewing the freeze with Duration + EndHold + 0.5 − time keeps its end time fixed.
            // For example, at time 2 the hold asked for is 2 seconds shorter than at the start.
            if (server && boss && boss.healthComponent.alive)
                Freeze(boss, Duration + EndHold + 0.5f - time);

            // A while loop is used rather than an if, so a long update that skips several marks
            // still fires each missed hit once. The index advances on every instance, but damage
            // is dealt only on the server.
            while (openingIndex < openingHits.Length && frame >= openingHits[openingIndex])
            { openingIndex++; if (server) Hit(DioStaticValues.ghaOpeningDamageCoefficient, 0.5f); }

            // The flash shows on every instance, and the landing damage is server-only.
            if (frame >= landing && !landed)
            {
                landed = true;
                if (Cinematic) Cinematic.Flash(new Color(1f, 0.95f, 0.8f, 0.8f));
                if (server) Hit(DioStaticValues.ghaLandingDamageCoefficient, 1f);
            }
            while (frame >= nextPound && nextPound <= poundTo)
            { nextPound += poundEvery; if (server) Hit(DioStaticValues.ghaPoundDamageCoefficient, 0.2f); }

            if (frame >= finale && !finaleDone)
            {
                finaleDone = true;
                if (Cinematic) Cinematic.Flash(new Color(1f, 0.85f, 0.3f, 0.9f));
                if (server) Hit(DioStaticValues.ghaFinaleDamageCoefficient, 1f);
            }
        }

        void Hit(float coefficient, float procCoefficient)
        {
            // Without a boss, the blast sits one unit above the ground point with radius 4. With a
            // boss, it is centred on the boss's core with radius bestFitRadius plus 3.
            Vector3 at = boss ? boss.corePosition : ground + Vector3.up;
            float radius = (boss ? boss.bestFitRadius : 1f) + 3f;

            if (SharedEffects.punchHitImpactEffect)
                EffectManager.SimpleImpactEffect(SharedEffects.punchHitImpactEffect, at, Vector3.up, true);

            // Deals flat damage of coefficient times damageStat across the whole radius and never
            // hits the user.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = at,
                radius = radius,
                baseDamage = coefficient * damageStat,
                procCoefficient = procCoefficient,
                crit = RollCrit(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSpecial,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
        }

        protected override void OnCutsceneEnd()
        {
            // Only the authority moves its body. The user's pose on frame 50, the last of the
            // 51-frame end segment, gives a horizontal offset that is scaled and rotated into
            // world space from the ground point. The ray starts 3 units above that point and
            // searches 8 units down for world geometry. The user is teleported only when a floor
            // is found, but is turned to the scene facing either way.
            if (isAuthority && scene != null &&
                scene.TrySample("atk_e", "user", 50f, out RoadRollerScene.Pose pose))
            {
                Vector3 p = new Vector3(pose.position.x, 0f, pose.position.z) * sceneScale;
                if (Physics.Raycast(ground + facing * p + Vector3.up * 3f, Vector3.down,
                        out RaycastHit hit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    TeleportHelper.TeleportBody(characterBody, hit.point);
                if (characterDirection) characterDirection.forward = facing * Vector3.forward;
            }
            Restore();
        }

        /// <summary>
        /// Restore nulls what it destroys, so a second call after OnCutsceneEnd finds nothing to
        /// destroy and only reapplies the saved model values.
        /// </summary>
        protected override void OnCutsceneExit() => Restore();

        void Restore()
        {
            if (placer) UnityEngine.Object.Destroy(placer);
            placer = null;
            if (standUser) standUser.Unpin();
            // The prop is destroyed after 1.5 seconds rather than at once.
            if (roller) UnityEngine.Object.Destroy(roller, 1.5f);
            roller = null;
            if (modelLocator) modelLocator.autoUpdateModelTransform = modelLocatorWasUpdating;
            modelLocator = null;
            if (model)
            {
                model.localPosition = modelLocalPosition;
                model.localRotation = modelLocalRotation;
                model.localScale = modelLocalScale;
            }
            if (culledMeshes != null)
                foreach (SkinnedMeshRenderer r in culledMeshes)
                    if (r) r.updateWhenOffscreen = false;
            culledMeshes = null;
        }

        /// <summary>
        /// targetReference travels with the state so remote copies resolve the same boss in
        /// OnEnter.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(targetReference);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            targetReference = reader.ReadHurtBoxReference();
        }
    }
}
