// Stand-in for the game's health and damage (HealthComponent, DamageInfo, DamageReport, damage types, GlobalEventManager): armor, crit, buffs, the damage event, death.
using System;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Only a handful of the game's damage type flags exist here; the game defines many more.
    /// </summary>
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1 << 0,
        BypassArmor = 1 << 1,
        Stun1s = 1 << 5,
        Freeze2s = 1 << 8,
        Silent = 1 << 12,
        FallDamage = 1 << 16,
    }

    [Flags]
    public enum DamageSource : uint
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
    }

    public struct DamageTypeCombo : IEquatable<DamageTypeCombo>
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageSource = damageSource;
        }

        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageSource.Special);

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageSource.NoneSpecified);

        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) => new DamageTypeCombo(a.damageType | b.damageType, a.damageSource | b.damageSource);
        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b) => a.Equals(b);
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => !a.Equals(b);

        public bool Equals(DamageTypeCombo other) => damageType == other.damageType && damageSource == other.damageSource;
        public override bool Equals(object obj) => obj is DamageTypeCombo other && Equals(other);
        public override int GetHashCode() => ((int)damageType * 397) ^ (int)damageSource;
    }

    public struct ProcChainMask
    {
        public uint mask;
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
        public bool rejected;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public GameObject attacker;
        public CharacterBody attackerBody;
        public CharacterMaster attackerMaster;
        public HealthComponent victim;
        public CharacterBody victimBody;
        public float damageDealt;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            victimBody = victim ? victim.body : null;
        }
    }

    public interface IOnIncomingDamageServerReceiver
    {
        void OnIncomingDamageServer(DamageInfo damageInfo);
    }

    public class GlobalEventManager
    {
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
        internal static void CharacterDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        // The max health already added to health, so a raised maximum raises health by the difference.
        private float appliedMaxHealth;
        private CharacterBody _body;

        public static event Action<HealthComponent, float, ProcChainMask> onCharacterHealServer;

        public CharacterBody body => _body ? _body : (_body = GetComponent<CharacterBody>());
        public float fullHealth => body ? body.maxHealth : 100f;
        public bool alive => health > 0f;
        /// <summary>
        /// This is health alone over max health. The game's HealthComponent also counts shield in
        /// this fraction, and this stub has no shield at all.
        /// </summary>
        public float combinedHealthFraction => fullHealth > 0f ? health / fullHealth : 0f;

        internal void OnMaxHealthChanged(float maxHealth)
        {
            if (maxHealth > appliedMaxHealth && (alive || appliedMaxHealth <= 0f))
                health += maxHealth - appliedMaxHealth;
            appliedMaxHealth = maxHealth;
            health = Mathf.Min(health, maxHealth);
        }

        private void FixedUpdate()
        {
            float regen = body ? body.regen : 0f;
            if (alive && regen > 0f && health < fullHealth)
                health = Mathf.Min(fullHealth, health + regen * Time.fixedDeltaTime);
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive || damageInfo.rejected) return;
            // Invincibility first, so nothing (a stand soaking half the hit, say) pays for a hit that never lands.
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                damageInfo.rejected = true;
                return;
            }
            foreach (IOnIncomingDamageServerReceiver receiver in GetComponents<IOnIncomingDamageServerReceiver>())
                receiver.OnIncomingDamageServer(damageInfo);
            if (damageInfo.rejected) return;

            DamageType type = damageInfo.damageType.damageType;
            float damage = damageInfo.damage;
            // A crit always doubles damage here. The game instead multiplies by the attacker
            // body's crit multiplier, which items can raise above two.
            if (damageInfo.crit) damage *= 2f;
            if ((type & DamageType.BypassArmor) == 0 && body)
            {
                float armor = body.armor;
                damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            if ((type & DamageType.NonLethal) != 0 && damage >= health)
                damage = Mathf.Max(0f, health - 1f);
            health -= damage;

            if (damageInfo.force != Vector3.zero)
            {
                CharacterMotor motor = body ? body.characterMotor : null;
                if (motor) motor.ApplyForce(damageInfo.force);
            }

            DamageReport report = new DamageReport(damageInfo, this, damage);
            GlobalEventManager.ServerDamageDealt(report);

            if (alive)
            {
                SetStateOnHurt setStateOnHurt = GetComponent<SetStateOnHurt>();
                if (setStateOnHurt)
                {
                    if ((type & DamageType.Stun1s) != 0) setStateOnHurt.SetStun(1f);
                    if ((type & DamageType.Freeze2s) != 0) setStateOnHurt.SetFrozen(2f);
                }
                return;
            }

            health = 0f;
            GlobalEventManager.CharacterDeath(report);
            CharacterDeathBehavior deathBehavior = GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.OnDeath();
            Destroy(gameObject, 2f);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Max(health, Mathf.Min(health + amount, fullHealth));
            float healed = health - before;
            if (healed > 0f) onCharacterHealServer?.Invoke(this, healed, procChainMask);
            return healed;
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void OnDeath()
        {
            EntityStateMachine machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (machine)
                machine.SetNextState(deathState.stateType != null ? EntityStateMachine.InstantiateState(deathState) : new GenericCharacterDeath());
            if (idleStateMachine != null)
                foreach (EntityStateMachine idle in idleStateMachine)
                    if (idle) idle.SetNextState(new Idle());
        }
    }
}
