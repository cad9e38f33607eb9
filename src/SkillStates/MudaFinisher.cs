using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    /// <summary>
    /// A three-hit stand volley, the last one finishing with a heavy blow and a shove.
    /// </summary>
    public class MudaFinisher : BaseSkillState
    {
        /// <summary>
        /// Seconds at an attack speed of 1; OnEnter divides it by attackSpeedStat, so at 2.0 the
        /// volley lasts 0.55s.
        /// </summary>
        public static float baseDuration = 1.1f;

        // Impacts land on the punch peaks of the stand's Muda clips.
        private static readonly float[] hitTimes = { 0.15f, 0.40f, 0.75f };

        private float duration;
        private int hitIndex;
        private StandUser standUser;
        private OverlapAttack attack;
        private Vector3 aim;

        private readonly List<HurtBox> hits = new List<HurtBox>();

        public override void OnEnter()
        {
            base.OnEnter();

            // Rides attack speed like the other stand abilities.
            duration = baseDuration / attackSpeedStat;

            standUser = GetComponent<StandUser>();
            aim = GetAimRay().direction;

            // Aim mode outlasts the volley by 0.3s so the body keeps facing the aim briefly after
            // control returns.
            StartAimMode(duration + 0.3f, false);

            if (standUser)
            {
                standUser.UseStand(DioStaticValues.mudaStandCost);

                // Aim the stand at the tracked target if there is one.
                HurtBox target = isAuthority ? StandTracker.Of(gameObject)?.GetTrackingTarget() : null;

                if (target)
                    standUser.BeginTargetedAction(target, duration, hitTimes[0] * duration);
                else
                    standUser.BeginAction(aim, 2.6f, duration);

                standUser.PlayStandAnimation("Muda1", 0.05f);
            }

            // The full volley, hitting on the punch peaks of the Muda clips.
            PlayCrossfade("Gesture, Override", "StandPunch3", "Slash.playbackRate", duration, 0.05f);

            Util.PlaySound(DioSounds.muda, gameObject);

            DioAura.Surge(gameObject, duration + 0.3f);

            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                procCoefficient = 1f,
                hitEffectPrefab = SharedEffects.punchHitImpactEffect,
                // Damage and swing come from the stand while one is out, self-punches if not.
                hitBoxGroup = standUser && standUser.hitBoxGroup ? standUser.hitBoxGroup : FindHitBoxGroup("SwordGroup"),
                isCrit = RollCrit(),
                damageType = DamageTypeCombo.GenericSpecial,
                impactSound = DioAssets.standPunchHitSoundEvents[0].index
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Impacts are clocked against fixedAge, not the animation, so a missed event can't skip them.
            while (hitIndex < hitTimes.Length && fixedAge >= hitTimes[hitIndex] * duration)
                Hit(hitIndex++);

            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        private void Hit(int index)
        {
            // Only the last of the three hits is the finisher.
            bool finisher = index == hitTimes.Length - 1;

            // Every jab is the next clip in the drill, so the arms keep cycling all volley.
            if (index > 0 && standUser)
                standUser.PlayStandAnimation("Muda" + (1 + index), 0.05f);

            // Sound comes from the stand, so the volley reads as stand hits.
            Util.PlaySound(DioSounds.standPunchSwings[index % DioSounds.standPunchSwings.Length], standUser ? standUser.StandObject : gameObject);

            if (finisher)
            {
                Util.PlaySound(DioSounds.PunchShout(2), gameObject);

                if (DioFX.goldFlash && standUser)
                    EffectManager.SpawnEffect(DioFX.goldFlash, new EffectData { origin = standUser.ActionPoint, scale = 1.2f }, false);
            }

            // Sound and effects play on every peer; only the authority deals damage.
            if (!isAuthority)
                return;

            // The barrage pushes forward along the way the user was facing.
            Vector3 flatAim = new Vector3(aim.x, 0f, aim.z).normalized;

            // Each jab is its own hit; without the reset the overlap attack skips anything struck
            // by an earlier jab.
            attack.ResetIgnoredHealthComponents();
            attack.damage = (finisher ? DioStaticValues.mudaFinalDamageCoefficient : DioStaticValues.mudaDamageCoefficient) * damageStat;
            attack.forceVector = finisher ? flatAim * 4000f + Vector3.up * 1500f : flatAim * 400f;
            // Jabs stun for a second to hold the foe in place; the finisher drops the stun and
            // launches with the bigger force.
            attack.damageType = finisher ? DamageTypeCombo.GenericSpecial : DamageTypeCombo.GenericSpecial | DamageType.Stun1s;

            hits.Clear();
            attack.Fire(hits);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
