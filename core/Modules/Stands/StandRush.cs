/*
 * Plays the stand barrage as a skill state timed by attack speed. On entering, the authority picks
 * the tracked target, which is serialized to the other peers; the stand is sent either at that
 * target or along the aim, and one OverlapAttack is prepared. FixedUpdate fires each blow at its
 * scheduled time: the animation and sounds play on every peer, while only the authority sets
 * damage, crit and force and fires the attack. Leaving the state ends the stand's action.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Modules.Stands
{
    // The stand barrage: the stand flies to the locked-on enemy (or in front of its user) and
    // lands Hits quick blows, then one finisher. Its cost is paid from the stand meter.
    public abstract class StandRush : BaseSkillState
    {
        protected abstract int Hits { get; }
        protected abstract float HitDamageCoefficient { get; }
        protected abstract float FinisherDamageCoefficient { get; }
        protected abstract float StandCost { get; }
        protected abstract string StartSound { get; }
        protected abstract string FinishSound { get; }
        protected abstract string[] SwingSounds { get; }
        protected abstract NetworkSoundEventDef[] HitSounds { get; }

        // Seconds at attack speed 1: the blows land from 10% to 70% of it, the finisher at 80%.
        protected virtual float BaseDuration => 2f;

        /// <summary>
        /// Set by the authority from the tracker and by the other peers from OnDeserialize.
        /// </summary>
        private HurtBoxReference targetReference;
        private StandUser standUser;
        private OverlapAttack attack;
        /// <summary>
        /// The aim at the start, used for the free action and the direction of knockback.
        /// </summary>
        private Vector3 aim;
        private float duration;
        /// <summary>
        /// Index of the next blow; Hits is the finisher.
        /// </summary>
        private int hitIndex;

        /// <summary>
        /// With Hits 10 and duration 2: blow 0 lands at 0.2 s, blow 9 at 2 × (0.1 + 0.54) = 1.28 s,
        /// the finisher at 1.6 s. Max(1, Hits) keeps Hits 0 from dividing by zero, leaving only the
        /// finisher.
        /// </summary>
        private float HitTime(int i) => i < Hits ? duration * (0.1f + 0.6f * i / Mathf.Max(1, Hits)) : duration * 0.8f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed 2 halves it: a 2 s base becomes 1 s.
            duration = BaseDuration / attackSpeedStat;
            aim = GetAimRay().direction;
            standUser = GetComponent<StandUser>();

            if (isAuthority)
            {
                StandTracker tracker = StandTracker.Of(gameObject);
                targetReference = HurtBoxReference.FromHurtBox(tracker ? tracker.GetTrackingTarget() : null);
            }
            // Null when no target was tracked or it no longer resolves, which chooses the free
            // action below.
            HurtBox target = targetReference.ResolveHurtBox();

            // Keeps the user aiming 0.3 s past the end of the barrage.
            StartAimMode(duration + 0.3f, false);
            Util.PlaySound(StartSound, gameObject);

            HitBoxGroup group = null;
            if (standUser)
            {
                standUser.UseStand(StandCost);
                // Passes the first blow's time along with the duration.
                if (target) standUser.BeginTargetedAction(target, duration, HitTime(0));
                else standUser.BeginAction(aim, 2f, duration);
                group = standUser.hitBoxGroup;
            }
            else
            {
                Transform model = GetModelTransform();
                group = model ? model.GetComponentInChildren<HitBoxGroup>() : null;
            }

            // Damage, crit, force and sound are left for Hit, which sets them per blow.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                procCoefficient = 1f,
                hitBoxGroup = group,
                hitEffectPrefab = SharedEffects.punchHitImpactEffect,
                damageType = DamageTypeCombo.GenericSpecial,
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // A while, not an if, so a step that passes several blow times fires them all in
            // order; it stops after the finisher at index Hits.
            while (hitIndex <= Hits && fixedAge >= HitTime(hitIndex))
                Hit(hitIndex++);
            // The finisher lands at 80% of the duration, so the state ends 20% later.
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        private void Hit(int index)
        {
            bool finisher = index == Hits;
            // Quick blows cycle Muda1, Muda2, Muda3 by index; the finisher uses Punch3.
            if (standUser) standUser.PlayStandAnimation(finisher ? "Punch3" : "Muda" + (1 + index % 3), 0.05f);
            GameObject source = standUser ? standUser.StandObject : gameObject;
            string[] swings = SwingSounds;
            if (swings != null && swings.Length > 0) Util.PlaySound(swings[index % swings.Length], source);
            if (finisher) Util.PlaySound(FinishSound, gameObject);

            // Sounds play on every peer; the authority deals the damage.
            if (!isAuthority || !attack.hitBoxGroup) return;

            NetworkSoundEventDef[] hitSounds = HitSounds;
            NetworkSoundEventDef sound = hitSounds != null && hitSounds.Length > 0 ? hitSounds[index % hitSounds.Length] : null;
            // Flattened to the ground plane; aiming straight up or down gives a zero vector and no
            // push.
            Vector3 push = new Vector3(aim.x, 0f, aim.z).normalized;

            // Each blow is a hit of its own, so the attack forgets whom it has hit.
            attack.ResetIgnoredHealthComponents();
            attack.damage = (finisher ? FinisherDamageCoefficient : HitDamageCoefficient) * damageStat;
            attack.isCrit = RollCrit();
            // Quick blows push 100 along the flat aim; the finisher pushes 3000 along it plus 1000
            // upward.
            attack.forceVector = finisher ? push * 3000f + Vector3.up * 1000f : push * 100f;
            // Invalid when no hit sounds are set, so the attack plays none.
            attack.impactSound = sound ? sound.index : NetworkSoundEventIndex.Invalid;
            attack.Fire();
        }

        public override void OnExit()
        {
            if (standUser) standUser.EndAction();
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Sends the target the authority chose, so the other peers send the stand at the same
            // enemy.
            writer.Write(targetReference);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            targetReference = reader.ReadHurtBoxReference();
        }

        /// <summary>
        /// Only skills of PrioritySkill priority or higher can cut the barrage short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
