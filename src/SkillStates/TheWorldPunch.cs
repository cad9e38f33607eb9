/*
 * Runs one swing of a melee combo that is either a stand punch or a plain punch. The authority
 * picks the stand version only when the stand can pay the cost and a tracked target exists. That
 * choice, the aim direction and the target are serialized, so every client configures the same
 * swing. The stand version moves the stand to the target, uses the stand's hit boxes and sounds,
 * and skips the user's swing effect.
 */
using UnityEngine;
using RoR2;
using JJBAMod.Modules.BaseStates;
using JJBAMod.Modules.Stands;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    public class TheWorldPunch : BaseMeleeAttack
    {
        private bool useStand;
        private Vector3 punchDirection;
        private HurtBoxReference lockedTarget;
        private StandUser standUser;

        public override void OnEnter()
        {
            standUser = GetComponent<StandUser>();

            // The stand cost shrinks with attack speed, and the divisor is floored at 0.1. For
            // example, a cost of 10 at attack speed 2 costs 5, and at attack speed 0 it costs 100.
            float cost = DioStaticValues.punchStandCost / Mathf.Max(characterBody.attackSpeed, 0.1f);
            if (isAuthority)
            {
                punchDirection = GetAimRay().direction;
                // Without enough gauge no tracker is consulted, so the plain punch is used.
                StandTracker tracker = standUser && standUser.CanUseStand(cost) ? StandTracker.Of(gameObject) : null;
                HurtBox t = tracker ? tracker.GetTrackingTarget() : null;
                // The stand punch is chosen only when a tracked target was found.
                useStand = t;
                lockedTarget = HurtBoxReference.FromHurtBox(t);
            }

            // All attack fields are assigned before base.OnEnter so they are in place when the
            // base state starts.
            hitboxGroupName = "SwordGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            procCoefficient = 1f;
            bonusForce = Vector3.zero;
            attackStartPercentTime = 0.2f;
            attackEndPercentTime = 0.4f;
            earlyExitPercentTime = 0.55f;
            attackRecoil = 0.5f;
            hitSoundString = "";
            // Even swing indices use the left muzzle and odd ones the right.
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";
            playbackRateParam = "Slash.playbackRate";
            swingEffectPrefab = Modules.SharedEffects.punchSwingEffect;
            hitEffectPrefab = Modules.SharedEffects.punchHitImpactEffect;

            if (useStand)
            {
                damageCoefficient = DioStaticValues.punchDamageCoefficient;
                hitStopDuration = 0f;
                aimUser = false;
                pushForce = 300f;
                baseDuration = 0.75f;
                hitHopVelocity = 0f;
                swingSoundString = DioSounds.standPunchSwings[swingIndex % DioSounds.standPunchSwings.Length];
                // Swing sounds come from the stand object, and the swing index cycles through the
                // sound arrays with modulo.
                swingSoundSource = standUser.StandObject;
                impactSound = DioAssets.standPunchHitSoundEvents[swingIndex % DioAssets.standPunchHitSoundEvents.Length].index;
                // The gauge is spent only on the stand branch. On clients this reads useStand from
                // OnDeserialize.
                standUser.UseStand(cost);
            }
            else
            {
                damageCoefficient = DioStaticValues.dioPunchDamageCoefficient;
                hitStopDuration = 0.012f;
                pushForce = 150f;
                baseDuration = 0.9f;
                hitHopVelocity = 4f;
                swingSoundString = DioSounds.dioSwings[swingIndex % DioSounds.dioSwings.Length];
                impactSound = DioAssets.dioPunchHitSoundEvent.index;
            }

            base.OnEnter();
            // The shout plays for both variants.
            Util.PlaySound(DioSounds.PunchShout(swingIndex), gameObject);

            if (useStand)
            {
                // On clients this resolves the deserialized reference. If the target is gone, the
                // stand moves 1.6 along punchDirection instead.
                HurtBox t = lockedTarget.ResolveHurtBox();
                // The stand reaches the target when the hit window opens. For example, with a
                // duration of 0.75 s the lead time is 0.2 × 0.75 = 0.15 s.
                if (t) standUser.BeginTargetedAction(t, duration, attackStartPercentTime * duration);
                else standUser.BeginAction(punchDirection, 1.6f, duration);
                standUser.PlayStandAnimation("Punch" + (1 + swingIndex), 0.05f);
            }
        }

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            // Hits are checked against the stand's hit boxes instead of the user's SwordGroup,
            // when the stand has them.
            if (useStand && standUser && standUser.hitBoxGroup)
                attack.hitBoxGroup = standUser.hitBoxGroup;
        }

        protected override void PlaySwingEffect()
        {
            // The stand punch plays no user swing effect.
            if (useStand) return;
            base.PlaySwingEffect();
        }

        protected override void PlayAttackAnimation()
        {
            if (useStand)
            {
                PlayCrossfade("Gesture, Override", "StandPunch" + (1 + swingIndex), playbackRateParam, duration, 0.1f * duration);
                return;
            }

            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.1f * duration);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Field order here must match the reads in OnDeserialize.
            writer.Write(useStand);
            writer.Write(punchDirection);
            writer.Write(lockedTarget);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            useStand = reader.ReadBoolean();
            punchDirection = reader.ReadVector3();
            lockedTarget = reader.ReadHurtBoxReference();
        }
    }
}
