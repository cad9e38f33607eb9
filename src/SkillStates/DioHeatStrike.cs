/*
 * Runs a fixed timeline of the heat strike in seconds of fixedAge, not scaled by attack speed. On
 * entry Dio starts a time stop if none is running, gets an armor buff on the server, and has his
 * model and hurtboxes hidden. At arriveTime, Arrive reappears him, and on the authority with a
 * living target teleports him to a spot behind it from BehindSpot. The stand then lands three
 * jabs, winds up, and a finisher launches the target. Every hit is a server-side BlastAttack aimed
 * at the target or a point ahead. One-shot flags make each step fire once, and OnExit reverses the
 * hiding if the state ends early.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    /// <summary>
    /// Time stops, Dio blinks behind the target, the stand lands three jabs
    /// and a heavy finisher launches it away.
    /// </summary>
    public class DioHeatStrike : BaseState
    {
        /// <summary>
        /// All times count from state entry: arrival, the three jabs, the wind-up, the finisher and
        /// the exit.
        /// </summary>
        public static float arriveTime = 0.15f;
        public static float[] jabTimes = { 0.40f, 0.52f, 0.64f };
        public static float windupTime = 0.75f;
        public static float donutTime = 0.95f;
        public static float duration = 1.6f;

        // How long time stays stopped.
        public static float stopDuration = 1.1f;

        // Gap kept behind the target when Dio lands.
        public static float behindGap = 2.5f;

        /// <summary>
        /// Set by DioHeatAttack and carried to other copies by OnSerialize.
        /// </summary>
        public HurtBoxReference targetReference;

        private HurtBox target;
        private StandUser standUser;
        private CharacterModel characterModel;
        private HurtBoxGroup hurtBoxGroup;

        /// <summary>
        /// Records whether this state currently holds a hide on the shared counters, so Hide adds
        /// and removes exactly once.
        /// </summary>
        private bool hidden;
        private bool arrived;
        private int jabIndex;
        private bool woundUp;
        private bool donut;

        /// <summary>
        /// Starts as the entry facing and becomes the arrival facing; used for the fallback hit
        /// point and effect directions.
        /// </summary>
        private Vector3 forward;

        public override void OnEnter()
        {
            base.OnEnter();

            standUser = GetComponent<StandUser>();

            target = targetReference.ResolveHurtBox();

            forward = characterDirection ? characterDirection.forward : transform.forward;

            Util.PlaySound(DioSounds.timeStop, gameObject);
            Util.PlaySound(DioSounds.timeSkip, gameObject);

            TimeStop timeStop = GetComponent<TimeStop>();

            // An ongoing time stop is left running rather than restarted.
            if (timeStop && !timeStop.Running)
                timeStop.Begin(stopDuration);

            DioAura.Surge(gameObject, duration);

            PlayAnimation("Gesture, Override", "Blink", "ThrowBomb.playbackRate", arriveTime + 0.15f);

            Flash(characterBody.corePosition, 1f);

            // Afterimage at the spot Dio leaves behind.
            DioAfterimage.Spawn(characterBody, 0.7f, 0.7f);

            // Stays hidden, with hurtboxes off, until Arrive or OnExit.
            Hide(true);

            // Armor for the length of the strike.
            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.ArmorBoost, duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Horizontal motion is cancelled and upward speed clamped to zero, so Dio can fall but
            // never drift or rise during the strike.
            if (characterMotor)
                characterMotor.velocity = new Vector3(0f, Mathf.Min(characterMotor.velocity.y, 0f), 0f);

            // Arrive runs before the jab check in the same step, so a long step can arrive and jab
            // at once.
            if (!arrived && fixedAge >= arriveTime)
                Arrive();

            // A while loop catches up several jab times in one step; no jab fires before arrival.
            while (arrived && jabIndex < jabTimes.Length && fixedAge >= jabTimes[jabIndex])
            {
                // The jabs are the barrage - each jab is the next Muda clip, no volley on top.
                if (standUser)
                    standUser.PlayStandAnimation("Muda" + (1 + jabIndex % 3));

                jabIndex++;

                // Jabs use base force 200 and keep the stun, unlike the finisher.
                Hit(DioStaticValues.heatHitDamageCoefficient, 200f, false, default);
            }

            // Stand windup into the finishing punch.
            if (arrived && !woundUp && fixedAge >= windupTime)
            {
                woundUp = true;

                if (standUser)
                    standUser.PlayStandAnimation("Punch3");

                // The crossfade runs for the rest of the state, 1.6 - 0.75 = 0.85 seconds.
                PlayCrossfade("Gesture, Override", "StandPunch3", "Slash.playbackRate", duration - windupTime, 0.05f);

                Util.PlaySound(DioSounds.PunchShout(3), gameObject);
            }

            if (arrived && !donut && fixedAge >= donutTime)
            {
                donut = true;

                Donut();
            }

            // Only the authority ends the state; other copies follow.
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        private void Arrive()
        {
            arrived = true;

            // Spot and face fixed at land time - a moving target can't drag Dio around.
            if (isAuthority && TargetAlive())
            {
                // Only the authority moves Dio, and only to a living target; otherwise he
                // reappears where he vanished. The 0.1 lift keeps the body off the ground point.
                Vector3 spot = BehindTarget(out Vector3 facing);

                TeleportHelper.TeleportBody(characterBody, spot + Vector3.up * 0.1f, false);

                forward = facing;

                if (characterDirection)
                    characterDirection.forward = facing;
            }

            // Unhides on every copy, whether or not a teleport happened.
            Hide(false);

            DioAfterimage.Spawn(characterBody, 0.4f, 0.5f);

            Flash(characterBody.corePosition, 0.8f);

            Util.PlaySound(DioSounds.heatStart, gameObject);

            if (standUser)
            {
                // Stand actions last the remaining 1.45 seconds; with no living target the stand
                // acts along forward instead.
                if (TargetAlive())
                    standUser.BeginTargetedAction(target, duration - arriveTime, 0.2f);
                else
                    standUser.BeginAction(forward, 3f, duration - arriveTime);

                standUser.PlayStandAnimation("Appear");
            }
        }

        private Vector3 BehindTarget(out Vector3 facing)
        {
            return BehindSpot(characterBody, target, forward, behindGap, out facing);
        }

        /// <summary>
        /// Just behind the target, pulled in if wall geometry is close.
        /// </summary>
        public static Vector3 BehindSpot(CharacterBody characterBody, HurtBox target, Vector3 forward, float behindGap, out Vector3 facing)
        {
            // Requires a non-null target with a health component; Arrive calls this only after
            // TargetAlive.
            CharacterBody targetBody = target.healthComponent.body;
            Vector3 targetPosition = targetBody ? targetBody.corePosition : target.transform.position;

            // The ground-plane direction from Dio to the target; if they overlap, the current
            // forward is used instead.
            Vector3 flat = targetPosition - characterBody.corePosition;
            flat.y = 0f;

            if (flat.sqrMagnitude < 0.01f)
                flat = forward;

            flat.Normalize();

            // The spot is past the target, so facing it is back along flat.
            facing = -flat;

            // Pull in when the spot behind is a wall.
            float distance = (targetBody ? targetBody.bestFitRadius : 1f) + behindGap;

            // A 0.5-radius sphere cast outward from the target; with bestFitRadius 1 and gap 2.5
            // the reach is 3.5, and a wall at 2 pulls it to 2 - 0.75 = 1.25, never below zero.
            if (Physics.SphereCast(targetPosition, 0.5f, flat, out RaycastHit blocked, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                distance = Mathf.Max(0f, blocked.distance - 0.75f);

            Vector3 spot = targetPosition + flat * distance;

            // World only, so Dio lands on the ground rather than on a body.
            if (Physics.Raycast(spot + Vector3.up * 2f, Vector3.down, out RaycastHit ground, 12f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return ground.point;

            // With no ground within 12 units below a point 2 up, the spot is lowered by Dio's
            // core-to-foot height, since it sits at the target's core height.
            return spot - Vector3.up * (characterBody.corePosition.y - characterBody.footPosition.y);
        }

        private bool TargetAlive()
        {
            // A destroyed hurtbox, missing health component, or dead target all count as not
            // alive.
            return target && target.healthComponent && target.healthComponent.alive;
        }

        private void Donut()
        {
            // The target's position while it lives, otherwise a point 3 units ahead of Dio.
            Vector3 hitPoint = HitPosition();

            // Blood burst heading away from Dio, pointing the way the target got launched.
            Vector3 away = hitPoint - characterBody.corePosition;
            away.y = 0f;
            // The ground-plane direction from Dio to the hit, falling back to forward when the two
            // nearly coincide.
            away = away.sqrMagnitude > 0.01f ? away.normalized : forward;

            if (DioFX.bloodSpray)
            {
                // Three sprays spaced along the launch direction, at 0, 0.8 and 1.6 units from the
                // hit point.
                for (int i = 0; i < 3; ++i)
                    EffectManager.SpawnEffect(DioFX.bloodSpray, new EffectData { origin = hitPoint + away * (0.8f * i), scale = 1f }, false);
            }

            Flash(hitPoint + away * 1.2f, 1.2f);

            // Shake with amplitude 3 and frequency 25 for 0.4 seconds within a 40 unit radius.
            ShakeEmitter.CreateSimpleShakeEmitter(hitPoint, new Wave { amplitude = 3f, frequency = 25f }, 0.4f, 40f, true);

            Util.PlaySound(DioSounds.heatHit, gameObject);

            // The finisher has no base force; its launch comes from bonusForce, 6000 away from Dio
            // plus 1200 up, and it carries no stun.
            Hit(DioStaticValues.heatFinisherDamageCoefficient, 0f, true, away * 6000f + Vector3.up * 1200f);
        }

        private Vector3 HitPosition()
        {
            if (TargetAlive())
                return target.transform.position;

            return characterBody.corePosition + forward * 3f;
        }

        private void Hit(float coefficient, float force, bool finisher, Vector3 bonusForce = default)
        {
            Vector3 hitPosition = HitPosition();

            // The swing and the hit ride the stand audio assets, not the self-punch ones.
            // Host makes the call; the effect event replicates to clients.
            if (DioAssets.standPunchHitSoundEvents != null && DioAssets.standPunchHitSoundEvents.Length > 0 && NetworkServer.active)
            {
                // Random.Range with int bounds excludes the maximum, so any entry in the array can
                // be picked.
                NetworkSoundEventDef soundDef = DioAssets.standPunchHitSoundEvents[Random.Range(0, DioAssets.standPunchHitSoundEvents.Length)];

                if (soundDef)
                    EffectManager.SimpleSoundEffect(soundDef.index, hitPosition, true);
            }

            // Like the sound, the impact effect is spawned on the server and transmitted to
            // clients.
            if (NetworkServer.active && SharedEffects.punchHitImpactEffect)
                EffectManager.SimpleImpactEffect(SharedEffects.punchHitImpactEffect, hitPosition, -forward, true);

            // Damage is dealt only on the server, on every copy's timeline reaching the hit.
            if (!NetworkServer.active)
                return;

            // No falloff, so full damage over a 3.5 unit radius for jabs and 5 for the finisher;
            // the attacker is never hit.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = hitPosition,
                radius = finisher ? 5f : 3.5f,
                baseDamage = coefficient * damageStat,
                baseForce = force,
                bonusForce = bonusForce,
                procCoefficient = 1f,
                crit = RollCrit(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = finisher ? DamageTypeCombo.GenericSpecial : DamageTypeCombo.GenericSpecial | DamageType.Stun1s,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        private void Hide(bool hide)
        {
            // The model and hurtbox counters are shared with other sources, so repeated calls with
            // the same value must not stack.
            if (hidden == hide)
                return;

            hidden = hide;

            Transform model = GetModelTransform();

            // Components are looked up once and cached for the unhide call.
            if (!characterModel && model)
                characterModel = model.GetComponent<CharacterModel>();

            if (!hurtBoxGroup && model)
                hurtBoxGroup = model.GetComponent<HurtBoxGroup>();

            if (characterModel)
                characterModel.invisibilityCount += hide ? 1 : -1;

            if (hurtBoxGroup)
                hurtBoxGroup.hurtBoxesDeactivatorCounter += hide ? 1 : -1;
        }

        private void Flash(Vector3 origin, float scale)
        {
            if (DioFX.goldFlash)
                EffectManager.SpawnEffect(DioFX.goldFlash, new EffectData { origin = origin, scale = scale }, false);
        }

        public override void OnExit()
        {
            // Undoes the hide if the state ends before Arrive; Hide ignores the call if already
            // visible.
            Hide(false);

            PlayAnimation("Gesture, Override", "BufferEmpty");

            // Releases the stand action begun in Arrive.
            if (standUser)
                standUser.EndAction();

            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);

            // Carries the target so remote copies resolve it in OnEnter.
            writer.Write(targetReference);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);

            targetReference = reader.ReadHurtBoxReference();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority keeps ordinary inputs from interrupting the strike.
            return InterruptPriority.Death;
        }
    }
}
