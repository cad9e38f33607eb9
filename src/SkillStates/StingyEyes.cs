/*
 * Fires a twin-beam eye shot after a short windup that is scaled by attack speed. OnEnter sets the
 * timing, plays the blink gesture and shows a flash at the eyes. FixedUpdate fires once at
 * firePercentTime of the duration and returns to the main state at the end. Fire finds where the
 * aim ray lands, then sends two zero-spread bullets from points on either side of the eye
 * position, so both converge on that spot.
 */
using JJBAMod.Modules;
using EntityStates;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    public class StingyEyes : BaseSkillState
    {
        public static float baseDuration = 0.55f;
        public static float firePercentTime = 0.4f;

        public static float eyeSpacing = 0.06f;

        float duration;
        bool fired;
        Transform head;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, an attack speed of 1.1 gives 0.5 seconds, with the shot at 0.2.
            duration = baseDuration / attackSpeedStat;
            StartAimMode(duration + 1f, false);
            PlayAnimation("Gesture, Override", "Blink", "ThrowBomb.playbackRate", duration, 0f);

            Transform modelTransform = GetModelTransform();
            // The head bone is looked up by its exact name among all child transforms. When it is
            // absent, EyePosition falls back to a fixed offset from the body.
            head = modelTransform
                ? modelTransform.GetComponentsInChildren<Transform>().FirstOrDefault(bone => bone.name == "頭")
                : null;

            if (DioFX.goldFlash) EffectManager.SpawnEffect(DioFX.goldFlash, new EffectData { origin = EyePosition(), scale = 0.3f }, false);
        }

        Vector3 EyePosition()
        {
            Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
            // The fallback point is 1 unit above the body origin and 0.2 ahead.
            if (!head) return transform.position + Vector3.up * 1f + facing * 0.2f;
            return head.position + facing * 0.12f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // fired limits the shot to once per state.
            if (!fired && fixedAge >= duration * firePercentTime) Fire();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        void Fire()
        {
            fired = true;
            // The sound plays on every instance, but only the authority builds the bullets.
            Util.PlaySound(DioSounds.timeStopShot, gameObject);
            if (!isAuthority) return;

            Ray aim = GetAimRay();
            Vector3 endPoint = aim.GetPoint(DioStaticValues.stingyEyesRange);
            // The aim point is the first world or precise hurt-box hit within range, or else the
            // point at full range.
            if (Util.CharacterRaycast(gameObject, aim, out RaycastHit hit, DioStaticValues.stingyEyesRange,
                LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
            {
                endPoint = hit.point;
            }

            Vector3 eye = EyePosition();
            // This is a horizontal vector perpendicular to the eye-to-target line, and each bullet
            // starts eyeSpacing (0.06) along it on either side. If the target is straight up or
            // down, the cross product is zero and both bullets leave the same point.
            Vector3 spread = Vector3.Cross(Vector3.up, endPoint - eye).normalized;
            // Crit is rolled once so both beams share the result.
            bool crit = RollCrit();

            for (int i = -1; i <= 1; i += 2)
            {
                Vector3 origin = eye + spread * (i * eyeSpacing);
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = origin,
                    aimVector = (endPoint - origin).normalized,
                    minSpread = 0f,
                    maxSpread = 0f,
                    bulletCount = 1u,
                    damage = DioStaticValues.stingyEyesDamageCoefficient * damageStat,
                    damageType = DamageTypeCombo.GenericSecondary,
                    falloffModel = BulletAttack.FalloffModel.None,
                    maxDistance = DioStaticValues.stingyEyesRange,
                    force = 600f,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    stopperMask = LayerIndex.world.mask,
                    procCoefficient = 1f,
                    radius = 0.5f,
                    smartCollision = true,
                    isCrit = crit,
                    tracerEffectPrefab = DioFX.stingyEyesTracer,
                    hitEffectPrefab = SharedEffects.punchHitImpactEffect,
                }.Fire();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
