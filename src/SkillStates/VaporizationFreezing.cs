/*
 * Turns the blood-drain lunge into a freezing grab: the lunge hit adds a two-second freeze, and a
 * caught victim hands off to DioFreezeShatter. That state holds the user still, sends the stand at
 * the victim and puffs frost at the victim on a fixed interval. At shatterTime it fires one
 * freezing blast with upward knockback, then leaves at duration. The victim reference is
 * serialized so every copy targets the same hurt box.
 */
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using EntityStates;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    public class VaporizationFreezing : DioBloodDrain
    {
        protected override float StandCost => DioStaticValues.freezeStandCost;

        protected override OverlapAttack LungeAttack()
        {
            return new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = DioStaticValues.freezeGrabDamageCoefficient * damageStat,
                procCoefficient = 1f,
                hitBoxGroup = FindHitBoxGroup("SwordGroup"),
                isCrit = RollCrit(),
                damageType = DamageTypeCombo.GenericSpecial | DamageType.Freeze2s
            };
        }

        /// <summary>
        /// Replaces the base follow-up for a caught victim with the shatter state, passing the
        /// victim reference along.
        /// </summary>
        protected override EntityState Caught(HurtBoxReference victim)
        {
            return new DioFreezeShatter { victim = victim };
        }
    }

    public class DioFreezeShatter : BaseSkillState
    {
        /// <summary>
        /// The timeline runs on fixedAge in seconds: the grab animation takes 0.25, the shatter
        /// comes at 0.7 and the exit at 1.05. The shatter animation gets the remaining 0.35.
        /// </summary>
        public static float grabTime = 0.25f;
        public static float shatterTime = 0.7f;
        public static float duration = 1.05f;
        /// <summary>
        /// One burst fires at entry, then small puffs at 0.15, 0.30, 0.45 and 0.60. The next puff
        /// would be at 0.75, which is past shatterTime, so it never fires.
        /// </summary>
        public static float frostEvery = 0.15f;

        public HurtBoxReference victim;
        HurtBox victimBox;
        StandUser standUser;
        bool shattered;
        float nextFrost;

        public override void OnEnter()
        {
            base.OnEnter();
            victimBox = victim.ResolveHurtBox();
            standUser = GetComponent<StandUser>();

            PlayAnimation("FullBody, Override", "DrainGrab", "ShootGun.playbackRate", grabTime, 0.0f);
            Util.PlaySound(DioSounds.drainGrab, gameObject);

            DioAura.Surge(gameObject, duration);

            if (standUser && victimBox)
            {
                standUser.BeginTargetedAction(victimBox, duration, 0.2f);
                standUser.PlayStandAnimation("Appear", 0.05f);
            }

            // Entry burst. nextFrost is then set to the first interval.
            Frost(1.2f);
            nextFrost = frostEvery;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Velocity is zeroed on every fixed step so the user stays in place for the whole
            // grab.
            if (isAuthority && characterMotor) characterMotor.velocity = Vector3.zero;

            // Puffs stop once shatterTime is reached, even if one was due.
            if (!shattered && fixedAge >= nextFrost && fixedAge < shatterTime)
            {
                nextFrost += frostEvery;
                Frost(0.6f);
            }

            // Shatter runs on every instance for its effects, and the shattered flag keeps it to
            // once.
            if (!shattered && fixedAge >= shatterTime) Shatter();

            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        Vector3 VictimPosition()
        {
            // Falls back to 2 units ahead of the user's core when the victim no longer resolves,
            // so effects and the blast still have a position.
            if (victimBox) return victimBox.transform.position;
            return characterBody.corePosition + transform.forward * 2f;
        }

        void Shatter()
        {
            shattered = true;
            PlayAnimation("FullBody, Override", "DrainEnd", "ShootGun.playbackRate", duration - shatterTime, 0.0f);
            if (standUser) standUser.PlayStandAnimation("Punch3", 0.05f);
            Util.PlaySound(DioSounds.heatHit, gameObject);
            Util.PlaySound(DioSounds.PunchShout(2), gameObject);

            Vector3 at = VictimPosition();
            Frost(5.4f);
            ShakeEmitter.CreateSimpleShakeEmitter(at, new Wave { amplitude = 2f, frequency = 25f }, 0.3f, 30f, true);

            // Sound, frost and shake run on every copy, but only the authority fires the blast.
            if (!isAuthority) return;
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = at,
                radius = DioStaticValues.freezeShatterRadius,
                baseDamage = DioStaticValues.freezeShatterDamageCoefficient * damageStat,
                baseForce = 800f,
                bonusForce = Vector3.up * 600f,
                procCoefficient = 1f,
                crit = RollCrit(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSpecial | DamageType.Freeze2s,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
        }

        void Frost(float scale)
        {
            if (DioFX.frostBurst) EffectManager.SpawnEffect(DioFX.frostBurst, new EffectData { origin = VictimPosition(), scale = scale }, false);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(victim);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            victim = reader.ReadHurtBoxReference();
        }

        /// <summary>
        /// Only Death-priority interrupts can cut the grab short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
