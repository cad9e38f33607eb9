/*
 * A short dash skill state. On entry it aims along the view, hides the character and disables its
 * hurtboxes; when StopsTime is set, it also starts a 0.5 s time stop and surges the aura. For
 * dashDuration the authority sets the motor velocity to cover Distance. Each frame spawns
 * afterimages, and when UsesStand is set an overlap attack hits along the path. On exit the state
 * restores visibility, leaves a small carry-over velocity and flashes again. Derived states can
 * override the three virtual properties to drop the stand or the time stop.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using R2API;
using RoR2;
using RoR2.Audio;
using System.Collections.Generic;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    public class TimeSkip : BaseSkillState
    {
        /// <summary>
        /// Distance sets the dash speed: a distance of 18 over 0.18 s gives 100 units per second.
        /// </summary>
        public static float dashDuration = 0.18f;
        public static float exitSpeed = 10f;
        public static float afterimageEvery = 0.03f;
        public static Vector3 hitboxSize = new Vector3(6, 5, 6);

        protected virtual float Distance => DioStaticValues.timeSkipDistance;
        protected virtual bool StopsTime => true;
        protected virtual bool UsesStand => true;

        private Vector3 dashDirection;
        private float dashSpeed;
        private readonly List<HurtBox> hits = new List<HurtBox>();
        private OverlapAttack attack;
        private bool hitSomething;
        private StandUser standUser;
        private CharacterModel characterModel;
        private HurtBoxGroup hurtBoxGroup;
        private bool hidden;
        /// <summary>
        /// The first timed afterimage comes one interval in, because OnEnter already spawns one.
        /// </summary>
        private float nextAfterimage = afterimageEvery;

        public override void OnEnter()
        {
            base.OnEnter();
            standUser = GetComponent<StandUser>();

            if (StopsTime)
            {
                Util.PlaySound(DioSounds.timeStop, gameObject);
                Util.PlaySound(DioSounds.timeSkip, gameObject);
                var timeStop = GetComponent<Components.TimeStop>();
                // A stop that is already running is left alone rather than extended.
                if (timeStop && !timeStop.Running) timeStop.Begin(0.5f);
                Components.DioAura.Surge(gameObject, 0.6f);
            }
            else
            {
                Util.PlaySound(DioSounds.step, gameObject);
            }

            PlayAnimation("Gesture, Override", "Blink", "ThrowBomb.playbackRate", 0.3f);
            Flash(StopsTime ? 1f : 0.6f);
            Components.DioAfterimage.Spawn(characterBody);
            // OnExit's Hide(false) undoes the counters raised here, so visibility comes back only
            // through OnExit.
            Hide(true);

            dashDirection = GetAimRay().direction;
            // On the ground, a downward aim is flattened, and the upward part is capped at 0.5
            // before normalising.
            if (isGrounded && dashDirection.y < 0f) dashDirection.y = 0f;
            dashDirection.y = Mathf.Min(dashDirection.y, 0.5f);
            // A grounded aim straight down leaves almost nothing after flattening, so the
            // character's facing is used instead.
            if (dashDirection.sqrMagnitude < 0.01f)
                dashDirection = characterDirection ? characterDirection.forward : transform.forward;
            dashDirection.Normalize();
            dashSpeed = Distance / dashDuration;

            // The character turns to the dash's horizontal direction; a near-vertical dash leaves
            // its facing unchanged.
            var flat = new Vector3(dashDirection.x, 0, dashDirection.z);
            if (characterDirection && flat.sqrMagnitude > 0.01f)
                characterDirection.forward = flat.normalized;

            if (standUser && UsesStand)
            {
                standUser.UseStand(DioStaticValues.timeSkipStandCost);
                standUser.BeginAction(dashDirection, 1.5f, 0.3f);
                standUser.PlayStandAnimation("Punch3", 0.05f);
            }

            // Without the stand no attack is built, and the null check in FixedUpdate skips
            // firing.
            if (!UsesStand) return;

            // The attack's force pushes targets along the dash and upward, and its damage scales
            // with the damage stat.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = DioStaticValues.timeSkipDamageCoefficient * damageStat,
                procCoefficient = 1f,
                hitEffectPrefab = SharedEffects.punchHitImpactEffect,
                forceVector = dashDirection * 1500f + Vector3.up * 600f,
                hitBoxGroup = GetPathHitBoxGroup(),
                isCrit = RollCrit(),
                damageType = DamageTypeCombo.GenericUtility | DamageType.Silent,
                impactSound = DioAssets.timeSkipHitSoundEvent ? DioAssets.timeSkipHitSoundEvent.index : NetworkSoundEventIndex.Invalid,
            };
        }

        private HitBoxGroup GetPathHitBoxGroup()
        {
            // The path hitbox is a child created on the first dash and found again on later ones.
            // It is raised 1 unit and scaled to hitboxSize.
            var existing = transform.Find("DioTimeSkipHitbox");
            if (!existing)
            {
                existing = new GameObject("DioTimeSkipHitbox").transform;
                existing.SetParent(transform, false);
                existing.localPosition = Vector3.up;
                existing.localScale = hitboxSize;
                var group = existing.gameObject.AddComponent<HitBoxGroup>();
                group.groupName = "DioTimeSkip";
                group.hitBoxes = new[] { existing.gameObject.AddComponent<HitBox>() };
            }
            return existing.GetComponent<HitBoxGroup>();
        }

        private void Hide(bool hide)
        {
            // The guard keeps the invisibility and hurtbox counters to a single raise and a single
            // lower per dash.
            if (hidden == hide) return;
            hidden = hide;
            var modelTransform = GetModelTransform();
            if (!characterModel && modelTransform) characterModel = modelTransform.GetComponent<CharacterModel>();
            if (!hurtBoxGroup && modelTransform) hurtBoxGroup = modelTransform.GetComponent<HurtBoxGroup>();
            // These are counters, so other effects hiding the model at the same time keep their
            // own hold.
            if (characterModel) characterModel.invisibilityCount += hide ? 1 : -1;
            if (hurtBoxGroup) hurtBoxGroup.hurtBoxesDeactivatorCounter += hide ? 1 : -1;
        }

        public override void Update()
        {
            base.Update();
            // Spawns an afterimage about every 0.03 s, dimmer when time is not stopped.
            if (hidden && age >= nextAfterimage)
            {
                nextAfterimage = age + afterimageEvery;
                Components.DioAfterimage.Spawn(characterBody, 0.35f, StopsTime ? 0.4f : 0.3f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Movement and hits run only on the authority.
            if (!isAuthority) return;

            if (characterMotor)
            {
                // Ungrounding for 0.1 s lets an upward dash leave the ground.
                if (dashDirection.y > 0f) characterMotor.Motor.ForceUnground(0.1f);
                characterMotor.velocity = dashDirection * dashSpeed;
            }

            hits.Clear();
            // The shout plays only on the first fixed frame that hits anything.
            if (attack != null && attack.Fire(hits) && !hitSomething)
            {
                hitSomething = true;
                Util.PlaySound(DioSounds.PunchShout(2), gameObject);
            }

            if (fixedAge >= dashDuration) outer.SetNextStateToMain();
        }

        private void Flash(float scale)
        {
            if (DioFX.goldFlash && characterBody)
                EffectManager.SpawnEffect(DioFX.goldFlash, new EffectData { origin = characterBody.corePosition, scale = scale }, false);
        }

        public override void OnExit()
        {
            // Leaves 10 units per second along the dash so the movement does not stop dead.
            if (isAuthority && characterMotor)
                characterMotor.velocity = dashDirection * exitSpeed;
            Hide(false);
            Flash(StopsTime ? 1f : 0.6f);
            base.OnExit();
        }

        /// <summary>
        /// Only interrupts at PrioritySkill or higher can cut the dash short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
