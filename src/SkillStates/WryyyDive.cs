/*
 * Leap, hang in midair, then dive into a landing blast, driven by a phase enum. Each phase has its
 * own timer that resets in SetPhase, so phase timings are independent of total state age. The
 * authority sets velocity in every phase and, on landing or timeout, moves to WryyyDiveLanding,
 * which fires the blast and briefly holds the body before returning to main. Both states add
 * fall-damage immunity only if it was absent and remove it only if they added it.
 */
using EntityStates;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using RoR2;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    // Leap, hang in the air under a time stop, then dive into a landing blast.
    public class WryyyDive : BaseSkillState
    {
        public static float leapTime = 0.4f;
        public static float hangTime = 0.3f;
        public static float maxDiveTime = 1.5f;
        public static float recoverTime = 0.35f;

        private enum Phase { Leap, Hang, Dive, Landed }

        private Phase phase;
        /// <summary>
        /// Seconds since the current phase began, accumulated from fixedDeltaTime.
        /// </summary>
        private float phaseAge;
        private Vector3 diveDirection;
        private StandUser standUser;
        private bool addedFallImmunity;

        public override void OnEnter()
        {
            base.OnEnter();

            standUser = GetComponent<StandUser>();
            if (standUser) standUser.UseStand(DioStaticValues.diveStandCost);

            // This avoids clearing an immunity granted by something else when the state exits.
            if ((characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0)
            {
                characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                addedFallImmunity = true;
            }

            PlayAnimation("Gesture, Override", "Blink", "ThrowBomb.playbackRate", leapTime);
            Util.PlaySound(DioSounds.dash, gameObject);
            DioAura.Surge(gameObject, leapTime + hangTime + maxDiveTime);

            if (DioFX.goldFlash)
                EffectManager.SpawnEffect(DioFX.goldFlash,
                    new EffectData { origin = characterBody.footPosition, scale = 1.5f }, false);

            if (isAuthority && characterMotor)
            {
                Vector3 forward = GetAimRay().direction;
                forward.y = 0f;
                characterMotor.Motor.ForceUnground(0.1f);
                // ForceUnground lets the upward velocity take effect from the ground. Aiming
                // straight up or down flattens forward to zero, which gives a purely vertical
                // leap.
                characterMotor.velocity = Vector3.up * DioStaticValues.diveLeapSpeed + forward.normalized * 5f;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            phaseAge += Time.fixedDeltaTime;

            switch (phase)
            {
                // The leap has no velocity override, so it follows normal motor physics until
                // leapTime.
                case Phase.Leap:
                    if (phaseAge >= leapTime) Peak();
                    break;

                case Phase.Hang:
                    // The body stops in midair
                    if (isAuthority && characterMotor) characterMotor.velocity = Vector3.zero;
                    if (phaseAge >= hangTime) Dive();
                    break;

                case Phase.Dive:
                    if (isAuthority)
                    {
                        if (characterMotor) characterMotor.velocity = diveDirection * DioStaticValues.diveSpeed;

                        // Grounded readings are ignored for the first 0.05 s of the dive. The dive
                        // also ends after maxDiveTime even if the ground is never reached.
                        if ((isGrounded && phaseAge > 0.05f) || phaseAge >= maxDiveTime)
                            outer.SetNextState(new WryyyDiveLanding());
                    }
                    break;
            }
        }

        private void SetPhase(Phase next)
        {
            phase = next;
            phaseAge = 0f;
        }

        // Top of the leap: the Stand wakes up and the hang begins
        private void Peak()
        {
            SetPhase(Phase.Hang);

            TimeStop timeStop = GetComponent<TimeStop>();
            // An already running stop is not restarted, but the call sound and flash below still
            // play.
            if (timeStop && !timeStop.Running)
            {
                timeStop.Begin(DioStaticValues.diveStopDuration);
                Util.PlaySound(DioSounds.timeStop, gameObject);
            }

            Util.PlaySound(DioSounds.timeStopCall, gameObject);
            if (DioFX.timeStopFlash)
                EffectManager.SpawnEffect(DioFX.timeStopFlash,
                    new EffectData { origin = characterBody.corePosition, scale = 0.5f }, false);

            if (standUser)
            {
                // The stand acts downward for the hang plus the longest possible dive, 0.3 + 1.5 =
                // 1.8 s.
                standUser.BeginAction(Vector3.down, 1.5f, hangTime + maxDiveTime);
                standUser.PlayStandAnimation("Appear", 0.05f);
            }
        }

        private void Dive()
        {
            SetPhase(Phase.Dive);

            PlayCrossfade("Gesture, Override", "StandPunch3", "Slash.playbackRate", 0.5f, 0.05f);
            Util.PlaySound(DioSounds.PunchShout(1), gameObject);
            if (standUser) standUser.PlayStandAnimation("Punch3", 0.05f);

            // Only the authority computes the dive direction, because only it applies dive
            // velocity.
            if (!isAuthority) return;

            // Dive toward the aimed spot on the ground
            Ray aim = GetAimRay();
            Vector3 target = aim.GetPoint(60f);
            // The target is the first world hit within 120 along the aim, otherwise the point 60
            // along it. The direction is measured from the feet.
            if (Physics.Raycast(aim, out RaycastHit hit, 120f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                target = hit.point;

            diveDirection = (target - characterBody.footPosition).normalized;

            // Too shallow a dive is steepened so it always heads down
            if (diveDirection.y > -0.6f)
            {
                // Any direction less steep than y = −0.6 is replaced with a fixed 0.8 : 1.2 mix of
                // horizontal and down. For example, a level aim (1,0,0) becomes about
                // (0.55,−0.83,0). When there is no horizontal part, this gives straight down.
                Vector3 ahead = new Vector3(diveDirection.x, 0f, diveDirection.z);
                diveDirection = (ahead.normalized * 0.8f + Vector3.down * 1.2f).normalized;
            }

            if (characterDirection)
                characterDirection.forward = new Vector3(diveDirection.x, 0f, diveDirection.z);
        }

        public override void OnExit()
        {
            // WryyyDiveLanding re-adds the flag on entry, so immunity stays in effect across the
            // hand-off.
            if (addedFallImmunity) characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            base.OnExit();
        }

        /// <summary>
        /// Death priority keeps ordinary skills from interrupting the dive.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    // The drop: one short recovery, then the landing blast
    public class WryyyDiveLanding : BaseSkillState
    {
        private bool addedFallImmunity;

        public override void OnEnter()
        {
            base.OnEnter();

            // Same rule as in WryyyDive: only an immunity this state added is removed.
            if ((characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0)
            {
                characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                addedFallImmunity = true;
            }

            // The blast and effects centre on the feet at the moment of landing.
            Vector3 origin = characterBody.footPosition;

            Util.PlaySound(DioSounds.heatHit, gameObject);
            Util.PlaySound(DioSounds.ghaHit, gameObject);

            if (DioFX.goldFlash)
                EffectManager.SpawnEffect(DioFX.goldFlash, new EffectData { origin = origin, scale = 4.8f }, false);
            if (DioFX.timeStopFlash)
                EffectManager.SpawnEffect(DioFX.timeStopFlash, new EffectData { origin = origin, scale = 0.35f }, false);
            ShakeEmitter.CreateSimpleShakeEmitter(origin, new Wave { amplitude = 5f, frequency = 20f }, 0.5f, 50f, true);

            // Sounds, flashes and shake play on every client. The velocity stop and blast come
            // only from the authority.
            if (!isAuthority) return;

            if (characterMotor) characterMotor.velocity = Vector3.zero;

            // No falloff, so every target within diveRadius takes full damage. Targets are also
            // pushed with 1500 base force plus 1500 upward and hit with Freeze2s.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = origin,
                radius = DioStaticValues.diveRadius,
                baseDamage = DioStaticValues.diveDamageCoefficient * damageStat,
                baseForce = 1500f,
                bonusForce = Vector3.up * 1500f,
                procCoefficient = 1f,
                crit = RollCrit(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSpecial | DamageType.Freeze2s,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // This removes horizontal and upward motion and allows only falling during recovery.
            if (isAuthority && characterMotor)
                characterMotor.velocity = new Vector3(0f, Mathf.Min(characterMotor.velocity.y, 0f), 0f);
            // Recovery lasts WryyyDive.recoverTime, 0.35 s, before returning to main.
            if (isAuthority && fixedAge >= WryyyDive.recoverTime) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (addedFallImmunity) characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
