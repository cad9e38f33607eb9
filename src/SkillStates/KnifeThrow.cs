/*
 * Throws a fan of knife projectiles partway through a short attack-speed-scaled animation, then
 * returns to the main state. The virtual members set the count, spread, row count, damage, timing,
 * animation and sound, and OnThrow is a hook, so derived states can reuse the same throw with
 * other numbers. Animation and sound play on every client, while projectiles are fired only by the
 * authority.
 */
using EntityStates;
using JJBAMod.Modules.BaseStates;
using JJBAMod.Survivors.Dio.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    public class KnifeThrow : BaseSkillState
    {
        public static float baseDuration = 0.45f;

        public static float throwPercentTime = 0.35f;

        protected float duration;
        private bool thrown;

        protected virtual int Count => DioStaticValues.knivesPerThrow;
        protected virtual float Spread => DioStaticValues.knifeSpread;
        protected virtual int Rows => 1;
        protected virtual float DamageCoefficient => DioStaticValues.knifeDamageCoefficient;
        protected virtual float BaseDuration => baseDuration;
        protected virtual string AnimationState => "KnifeThrow";
        protected virtual string Sound => DioSounds.knifeThrow;
        protected virtual void OnThrow() { }

        public override void OnEnter()
        {
            base.OnEnter();
            // Faster attack speed shortens the whole state. For example, 0.45 / 1.5 = 0.3 s, and
            // the throw then happens at 0.3 × 0.35 = 0.105 s.
            duration = BaseDuration / attackSpeedStat;
            StartAimMode(duration + 1f);
            PlayAnimation("Gesture, Override", AnimationState, "ThrowBomb.playbackRate", duration);
            Util.PlaySound(Sound, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The thrown flag makes the throw happen once, even though the check runs every tick.
            if (!thrown && fixedAge >= duration * throwPercentTime) Throw();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        private void Throw()
        {
            thrown = true;
            // OnThrow runs on every client before the authority check, so derived effects in it
            // are not limited to the authority.
            OnThrow();
            if (!isAuthority || !DioAssets.knifeProjectilePrefab)
                return;

            Ray aim = GetAimRay();
            Vector3 target = aim.GetPoint(100f);
            // The aim point is the first world or entity hit within 100, otherwise the point 100
            // along the aim ray. The centre knife heads for that point.
            if (Util.CharacterRaycast(gameObject, aim, out RaycastHit hit, 100f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
                target = hit.point;
            Vector3 forward = aim.direction;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.001f ? forward.normalized : characterDirection.forward;

            // Knives spawn 0.55 up and 0.8 ahead along the flattened aim. Aiming straight up or
            // down falls back to characterDirection.forward.
            Vector3 origin = transform.position + Vector3.up * 0.55f + forward * 0.8f;
            Vector3 shot = (target - origin).normalized;
            int count = Count;
            Vector3 up = Vector3.Cross(Vector3.up, shot).normalized; // stack axis is camera-right
            // Each knife yaws by an even share of the range from -Spread to Spread. For example, 3
            // knives with Spread 10 go at -10, 0 and 10 degrees. A single knife goes straight,
            // which also avoids dividing by zero.
            for (int row = 0; row < Rows; row++)
                for (int i = 0; i < count; i++)
                {
                    // Spread the pack evenly across the fan
                    Vector3 direction = Quaternion.AngleAxis(count > 1 ? Mathf.Lerp(-Spread, Spread, i / (count - 1f)) : 0f, Vector3.up) * shot;
                    // Extra rows spawn 0.35 higher each and tilt 4 degrees per row around the
                    // horizontal side axis. The tilt is skipped when the shot is vertical and that
                    // axis collapses to zero.
                    if (row > 0 && up.sqrMagnitude > 0.001f)
                        direction = Quaternion.AngleAxis(-4f * row, up) * direction; // each higher row pitches up
                    // RollCrit runs once per projectile, so each knife crits independently.
                    ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                    {
                        projectilePrefab = DioAssets.knifeProjectilePrefab,
                        position = origin + Vector3.up * (0.35f * row),
                        rotation = Util.QuaternionSafeLookRotation(direction),
                        owner = gameObject,
                        damage = DamageCoefficient * damageStat,
                        force = 100f,
                        crit = RollCrit(),
                        damageTypeOverride = DamageTypeCombo.GenericSecondary
                    });
                }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
