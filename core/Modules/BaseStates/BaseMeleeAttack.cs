/*
 * Runs one timed melee swing as an entity state. OnEnter scales the duration by attack speed,
 * builds the overlap attack and starts the animation. FixedUpdate advances a stopwatch, plays the
 * swing sound and effect once and fires the attack on each tick inside the hit window. A hit
 * triggers an air hop and a hit stop, which freezes the stopwatch, the animator and the user's
 * velocity until it runs out. The combo step is set before OnEnter and travels over the network
 * with the state.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Modules.BaseStates
{
    // One swing of a melee combo. The subclass sets the fields before base.OnEnter; the swing
    // hits with the hit box group between attackStartPercentTime and attackEndPercentTime of
    // its duration, and can be cancelled into the next swing after earlyExitPercentTime. The
    // combo step comes from the SteppedSkillDef.
    public abstract class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Set through SetStep before OnEnter and sent with the state, so every peer plays the same
        /// animation.
        /// </summary>
        public int swingIndex;

        protected string hitboxGroupName = "SwordGroup";
        protected DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
        protected float damageCoefficient = 3f;
        protected float procCoefficient = 1f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;
        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;
        protected float earlyExitPercentTime = 0.4f;
        protected float hitStopDuration = 0.012f;
        // Camera kick of a swing; the camera is the game's, so nothing here reads it.
        protected float attackRecoil = 0.75f;
        protected float hitHopVelocity = 4f;

        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected GameObject swingSoundSource;
        protected string muzzleString = "SwingCenter";
        protected string playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        // False leaves the user free to face where it walks, e.g. while its stand fights.
        protected bool aimUser = true;

        protected float duration;

        private OverlapAttack attack;
        private Animator animator;
        private float stopwatch;
        private float hitPauseTimer;
        private bool inHitPause, hasSwung, hasHopped;
        private Vector3 storedVelocity;

        public void SetStep(int i)
        {
            swingIndex = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, with a base of 1 s and an attack speed of 1.25 the swing lasts 0.8 s,
            // and the default window of 0.2 to 0.4 becomes 0.16 s to 0.32 s.
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            if (aimUser) StartAimMode(0.5f + duration, false);

            // The attack is built once per swing and fired on each tick of the window, so the crit
            // rolled here holds for the whole swing.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound,
                damageType = damageType,
            };
            // Subclasses change the attack here, after the fields have gone in and before the
            // swing starts.
            ModifyOverlapAttack(attack);
            PlayAttackAnimation();
        }

        protected virtual void PlayAttackAnimation()
        {
            // Step 0 plays "Slash1", step 1 plays "Slash2", and so on.
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);
        }

        protected virtual void ModifyOverlapAttack(OverlapAttack attack) { }

        protected virtual void PlaySwingEffect()
        {
            if (swingEffectPrefab) EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, true);
        }

        protected virtual void OnHitEnemyAuthority()
        {
            if (!string.IsNullOrEmpty(hitSoundString)) Util.PlaySound(hitSoundString, gameObject);

            // The hop happens only once per swing and only in the air. Max keeps a faster upward
            // speed, so a y speed of 10 stays at 10 while -3 becomes 4.
            if (!hasHopped && characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
            {
                Vector3 velocity = characterMotor.velocity;
                velocity.y = Mathf.Max(velocity.y, hitHopVelocity);
                characterMotor.velocity = velocity;
                hasHopped = true;
            }

            // Hit stop: the swing and its user hang for a moment on impact.
            if (!inHitPause && hitStopDuration > 0f)
            {
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                if (animator) animator.speed = 0f;
                // The pause shrinks with attack speed: 0.012 s at an attack speed of 1.5 lasts
                // 0.008 s.
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void ExitHitPause()
        {
            inHitPause = false;
            if (characterMotor) characterMotor.velocity = storedVelocity;
            if (animator) animator.speed = 1f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // While paused, the stopwatch stands still, so the hit window and the end of the swing
            // both move later by the length of the pause.
            if (inHitPause)
            {
                hitPauseTimer -= Time.fixedDeltaTime;
                // The user's velocity is zeroed on every tick so that it hangs in place. The
                // stored velocity is given back when the pause ends.
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                if (hitPauseTimer <= 0f) ExitHitPause();
            }
            else
            {
                stopwatch += Time.fixedDeltaTime;
            }

            if (stopwatch >= duration * attackStartPercentTime && stopwatch <= duration * attackEndPercentTime)
            {
                // The swing sound and effect play only once, on the first tick inside the window.
                if (!hasSwung)
                {
                    hasSwung = true;
                    if (!string.IsNullOrEmpty(swingSoundString))
                        Util.PlaySound(swingSoundString, swingSoundSource ? swingSoundSource : gameObject);
                    PlaySwingEffect();
                }
                // Only the authority fires the attack and reacts to hits, so the attack isn't
                // fired twice.
                if (isAuthority && attack.Fire()) OnHitEnemyAuthority();
            }

            if (isAuthority && stopwatch >= duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // A swing interrupted mid-pause would otherwise leave the animator stopped and the
            // user's velocity lost.
            if (inHitPause) ExitHitPause();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the early-exit point, only states of Skill priority or higher can cut the
            // swing short.
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // This must stay in step with OnDeserialize, which reads the same int back.
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
