/*
 * Runs a two-stage grab. DioBloodDrain lunges along a clamped aim direction, and on the authority
 * copy it fires an overlap attack each fixed step. The first hurtbox caught is handed, as a
 * serializable reference, to the state returned by Caught, which by default is DioBloodDrink. If
 * the lunge misses by lungeTime, Dio slows and returns to the main state. DioBloodDrink waits
 * grabTime, then fires drain ticks paced by elapsed time, ends early if the victim dies, and
 * partway through its ending phase reuses the same attack for one heavier knockback hit. The
 * virtual hooks let subclasses change cost, lunge attack and follow-up state.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    /// <summary>
    /// Dio's blood drain: lunge at a target, grab it and drain it.
    /// </summary>
    public class DioBloodDrain : BaseSkillState
    {
        /// <summary>
        /// Length of the lunge window in seconds: the timeout for a miss, the playback time of the
        /// start animation, and part of the surge length.
        /// </summary>
        public static float lungeTime = 0.35f;

        private Vector3 lungeDirection;
        private OverlapAttack attack;
        private readonly List<HurtBox> hits = new List<HurtBox>();

        public override void OnEnter()
        {
            base.OnEnter();

            StandUser standUser = GetComponent<StandUser>();

            if (standUser)
                standUser.UseStand(StandCost);

            lungeDirection = GetAimRay().direction;
            // Clamping the vertical component before normalizing keeps most lunges close to level;
            // aim (0.6, 0.8, 0) becomes (0.6, 0.25, 0), which normalizes to about (0.92, 0.38, 0).
            lungeDirection.y = Mathf.Clamp(lungeDirection.y, -0.2f, 0.25f);
            lungeDirection.Normalize();

            // Only the ground-plane part turns the body; the 0.01 guard skips facing changes when
            // the aim is almost vertical and the flat vector is too short to normalize.
            Vector3 flat = new Vector3(lungeDirection.x, 0f, lungeDirection.z);
            if (characterDirection && flat.sqrMagnitude > 0.01f)
                characterDirection.forward = flat.normalized;

            PlayAnimation("FullBody, Override", "DrainStart", "ShootGun.playbackRate", lungeTime);

            Util.PlaySound(DioSounds.drainLunge, gameObject);

            DioAura.Surge(gameObject, lungeTime + 0.3f);

            // Built once and reused every step, so an OverlapAttack's own record of health
            // components it has already hit stops one target from being struck repeatedly during
            // the lunge.
            attack = LungeAttack();
        }

        /// <summary>Subclass hook: cheaper or free variants of the drain.</summary>
        protected virtual float StandCost { get { return DioStaticValues.drainStandCost; } }

        /// <summary>Subclass hook: the attack that checks for a catch during the lunge.</summary>
        protected virtual OverlapAttack LungeAttack()
        {
            // The catch hit deals 1.2 times damageStat and carries the drain marker and stun
            // through MakeAttack, using the body's SwordGroup hitboxes.
            return DioBloodDrink.MakeAttack(gameObject, GetTeam(), 1.2f * damageStat, RollCrit(), FindHitBoxGroup("SwordGroup"));
        }

        /// <summary>Subclass hook: the state entered once the lunge catches a target.</summary>
        protected virtual EntityState Caught(HurtBoxReference victim)
        {
            // The victim travels as a HurtBoxReference so DioBloodDrink can serialize it to other
            // copies.
            return new DioBloodDrink { victim = victim };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Only the authority moves Dio and changes state; other copies keep the animation and
            // sound started in OnEnter.
            if (!isAuthority)
                return;

            // Velocity is rewritten each step, so gravity and other forces can't bend the lunge
            // path.
            if (characterMotor)
                characterMotor.velocity = lungeDirection * DioStaticValues.drainLungeSpeed;

            // The list is cleared so Fire reports only this step's new hits; the first entry
            // becomes the victim and any others are ignored.
            hits.Clear();
            if (attack.Fire(hits) && hits.Count > 0)
            {
                // Stopping here keeps Dio from carrying lunge momentum into the grab.
                if (characterMotor)
                    characterMotor.velocity = Vector3.zero;

                outer.SetNextState(Caught(HurtBoxReference.FromHurtBox(hits[0])));
                return;
            }

            // Missed - settle down rather than sliding through open air.
            if (fixedAge >= lungeTime)
            {
                // Keeps 20% of the lunge speed so the exit isn't a dead stop.
                if (characterMotor)
                    characterMotor.velocity *= 0.2f;

                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only interrupts of PrioritySkill or higher can cut the lunge short.
            return InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// Holds the caught target, drains it in ticks and throws it off at the end.
    /// </summary>
    public class DioBloodDrink : BaseSkillState
    {
        /// <summary>
        /// All three times are seconds of fixed time: the grab pause before the first tick, the gap
        /// between ticks, and the length of the ending phase.
        /// </summary>
        public static float grabTime = 0.25f;
        public static float tickInterval = 0.2f;      // six ticks in all
        public static float endTime = 0.45f;

        /// <summary>
        /// Set by DioBloodDrain before the state starts and carried to other copies by OnSerialize.
        /// </summary>
        public HurtBoxReference victim;

        /// <summary>
        /// Resolved once on entry; can be null if the victim no longer exists, which every later
        /// use checks.
        /// </summary>
        private HurtBox victimBox;
        private OverlapAttack attack;
        private readonly List<HurtBox> hits = new List<HurtBox>();
        /// <summary>
        /// ticks counts drain ticks already fired, and ending switches FixedUpdate to the throw
        /// phase.
        /// </summary>
        private int ticks;
        private bool ending;
        /// <summary>
        /// endAge is the ending phase's own clock, because fixedAge keeps counting from OnEnter;
        /// thrown makes the throw fire once.
        /// </summary>
        private float endAge;
        private bool thrown;

        public override void OnEnter()
        {
            base.OnEnter();

            victimBox = victim.ResolveHurtBox();

            PlayAnimation("FullBody, Override", "DrainGrab", "ShootGun.playbackRate", grabTime);

            Util.PlaySound(DioSounds.drainGrab, gameObject);

            Blood();

            // Covers grab, every tick and the ending; with 6 drain ticks that is 0.25 + 1.2 + 0.45
            // = 1.9 seconds.
            DioAura.Surge(gameObject, grabTime + tickInterval * DioStaticValues.drainTicks + endTime);

            // One attack serves every drain tick and, with its fields rewritten, the final throw.
            attack = MakeAttack(gameObject, GetTeam(), DioStaticValues.drainTickDamageCoefficient * damageStat, RollCrit(), FindHitBoxGroup("SwordGroup"));
        }

        /// <summary>
        /// Drain attacks carry the drain damage type marker.
        /// </summary>
        public static OverlapAttack MakeAttack(GameObject owner, TeamIndex team, float damage, bool crit, HitBoxGroup group)
        {
            // Shared with DioBloodDrain's lunge: half proc coefficient and a one-second stun on
            // every hit.
            OverlapAttack attack = new OverlapAttack
            {
                attacker = owner,
                inflictor = owner,
                teamIndex = team,
                damage = damage,
                procCoefficient = 0.5f,
                hitBoxGroup = group,
                isCrit = crit,
                damageType = DamageTypeCombo.GenericSpecial | DamageType.Stun1s
            };

            // Tags the attack with drainDamageType through R2API's DamageAPI so code checking for
            // that modded type can tell these hits apart.
            DamageAPI.AddModdedDamageType(attack, DioAssets.drainDamageType);

            return attack;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Dio holds still while draining.
            if (isAuthority && characterMotor)
                characterMotor.velocity = Vector3.zero;

            if (!ending)
            {
                // Nothing is dealt during the grab pause.
                if (fixedAge < grabTime)
                    return;

                // Elapsed time decides how many ticks are due.
                int due = Mathf.Min(DioStaticValues.drainTicks, 1 + (int)((fixedAge - grabTime) / tickInterval));

                // Due ticks are one at grabTime, then one more per tickInterval, capped at
                // drainTicks; at fixedAge 0.66, (0.66 - 0.25) / 0.2 = 2.05 gives 1 + 2 = 3. The
                // loop fires every missed tick if a step ran long.
                while (ticks < due)
                    Tick(ticks++);

                // Gone covers a destroyed hurtbox, a missing health component, or a dead victim.
                bool gone = !(victimBox && victimBox.healthComponent && victimBox.healthComponent.alive);

                // Ends after the last tick, or on the authority once the victim is gone, but only
                // after at least one tick so a dead victim still gets the opening drain.
                if (ticks >= DioStaticValues.drainTicks || (isAuthority && gone && ticks > 0))
                    End();
            }
            else
            {
                // Advanced by the fixed step because fixedAge measures from OnEnter, not from End.
                endAge += Time.fixedDeltaTime;

                // The throw lands 30% into the ending, 0.3 × 0.45 = 0.135 seconds after End.
                if (!thrown && endAge >= endTime * 0.3f)
                {
                    thrown = true;

                    if (isAuthority)
                    {
                        // Reset so the drained victim, already recorded as hit, can be struck
                        // again; the throw swaps in the end damage, drops the stun and pushes 3000
                        // forward and 1200 up.
                        attack.ResetIgnoredHealthComponents();
                        attack.damage = DioStaticValues.drainEndDamageCoefficient * damageStat;
                        attack.damageType = DamageTypeCombo.GenericSpecial;
                        attack.forceVector = transform.forward * 3000f + Vector3.up * 1200f;

                        hits.Clear();
                        attack.Fire(hits);
                    }

                    // The flash plays on every copy, while damage stays with the authority.
                    if (DioFX.goldFlash && characterBody)
                        EffectManager.SpawnEffect(DioFX.goldFlash, new EffectData { origin = characterBody.corePosition + transform.forward, scale = 1f }, false);
                }

                // Only the authority leaves, so other copies follow its state change.
                if (isAuthority && endAge >= endTime)
                    outer.SetNextStateToMain();
            }
        }

        private void Tick(int index)
        {
            // The loop animation starts with the first tick, crossfaded over 0.05 seconds with a
            // playback length of two tick intervals.
            if (index == 0)
                PlayCrossfade("FullBody, Override", "DrainLoop", "ShootGun.playbackRate", tickInterval * 2f, 0.05f);

            // The sucking noise lands with every other tick, not all six.
            if (index % 2 == 0)
                Util.PlaySound(DioSounds.drainSuck, gameObject);

            // Blood and sound play on every copy; damage below runs only on the authority.
            Blood();

            if (!isAuthority)
                return;

            // Each tick must be able to hit the same victim again, so the attack's record of
            // already hit health components is cleared first.
            attack.ResetIgnoredHealthComponents();
            hits.Clear();

            attack.Fire(hits);
        }

        private void End()
        {
            // Setting ending sends FixedUpdate into its ending branch, so no more ticks are
            // counted.
            ending = true;

            PlayAnimation("FullBody, Override", "DrainEnd", "ShootGun.playbackRate", endTime);

            Util.PlaySound(DioSounds.drainEnd, gameObject);
        }

        private void Blood()
        {
            // Skipped when the effect prefab is unset or the victim is gone.
            if (DioFX.bloodSpray && victimBox)
                EffectManager.SpawnEffect(DioFX.bloodSpray, new EffectData { origin = victimBox.transform.position, scale = 1f }, false);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            
            // The victim reference is written so receiving copies resolve the same hurtbox for
            // their blood effects.
            writer.Write(victim);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);

            victim = reader.ReadHurtBoxReference();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority keeps ordinary skill and movement inputs from breaking the drain.
            return InterruptPriority.Death;
        }
    }
}
