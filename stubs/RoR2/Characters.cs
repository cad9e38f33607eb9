// Stand-in for the game's character parts (CharacterBody, model, direction, input, teams, buffs, layers, ChildLocator, Wave): stats, positions, timed buffs, instances.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags
        {
            None = 0,
            IgnoreFallDamage = 1,
            Mechanical = 2,
            ImmuneToExecutes = 8,
            SprintAnyDirection = 16,
        }

        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instancesList);

        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.white;
        public GameObject preferredPodPrefab;
        public GameObject defaultCrosshairPrefab;
        public BodyFlags bodyFlags;

        public float baseMaxHealth = 100f;
        public float baseRegen;
        public float baseArmor;
        public float baseMoveSpeed = 7f;
        public float baseAcceleration = 80f;
        public int baseJumpCount = 1;
        public float baseDamage = 12f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public float level = 1f;
        public float levelMaxHealth;
        public float levelRegen;
        public float levelArmor;
        public float levelMoveSpeed;
        public float levelDamage;
        public float levelAttackSpeed;
        public float levelCrit;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float moveSpeed { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }

        public bool isChampion { get; set; }
        public bool isBoss { get; set; }
        public bool isPlayerControlled { get; set; }
        public CharacterMaster master { get; set; }

        private HealthComponent _healthComponent;
        private TeamComponent _teamComponent;
        private InputBankTest _inputBank;
        private CharacterMotor _characterMotor;
        private CharacterDirection _characterDirection;
        private SkillLocator _skillLocator;
        private ModelLocator _modelLocator;

        public HealthComponent healthComponent => Find(ref _healthComponent);
        public TeamComponent teamComponent => Find(ref _teamComponent);
        public InputBankTest inputBank => Find(ref _inputBank);
        public CharacterMotor characterMotor => Find(ref _characterMotor);
        public CharacterDirection characterDirection => Find(ref _characterDirection);
        public SkillLocator skillLocator => Find(ref _skillLocator);
        public ModelLocator modelLocator => Find(ref _modelLocator);

        private T Find<T>(ref T cached) where T : Component => cached ? cached : (cached = GetComponent<T>());

        public HurtBoxGroup hurtBoxGroup => modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
        public HurtBox mainHurtBox => hurtBoxGroup ? hurtBoxGroup.mainHurtBox : null;

        // The transform sits at the capsule's centre.
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                return transform.position - new Vector3(0f, capsule ? capsule.height * 0.5f : 1f, 0f);
            }
        }
        public float bestFitRadius
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                return capsule ? Mathf.Max(capsule.radius, capsule.height * 0.5f) : 1f;
            }
        }

        private class TimedBuff
        {
            public BuffDef buffDef;
            public float timer;
        }

        private List<TimedBuff> timedBuffs = new List<TimedBuff>();

        private void Awake()
        {
            timedBuffs = new List<TimedBuff>();
            RecalculateStats();
        }

        private void Start() => RecalculateStats();

        private void OnEnable()
        {
            if (!instancesList.Contains(this)) instancesList.Add(this);
        }

        private void OnDisable() => instancesList.Remove(this);

        private void OnDestroy() => instancesList.Remove(this);

        /// <summary>
        /// Only level scaling and the ArmorBoost buff feed these stats in this stub, while the
        /// game's version also applies items and many other buffs; for example, at level 3 with
        /// baseMaxHealth 110 and levelMaxHealth 33, maxHealth comes out as 110 + 33 * 2 = 176.
        /// </summary>
        public void RecalculateStats()
        {
            float levels = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * levels;
            regen = baseRegen + levelRegen * levels;
            armor = baseArmor + levelArmor * levels + (HasBuff(RoR2Content.Buffs.ArmorBoost) ? 200f : 0f);
            moveSpeed = baseMoveSpeed + levelMoveSpeed * levels;
            damage = baseDamage + levelDamage * levels;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * levels;
            crit = baseCrit + levelCrit * levels;
            if (healthComponent) healthComponent.OnMaxHealthChanged(maxHealth);
        }

        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            TimedBuff existing = buffDef.canStack ? null : timedBuffs.Find(b => b.buffDef == buffDef);
            if (existing != null) existing.timer = Mathf.Max(existing.timer, duration);
            else timedBuffs.Add(new TimedBuff { buffDef = buffDef, timer = duration });
            RecalculateStats();
        }

        /// <summary>
        /// This stub counts only entries added through AddTimedBuff, one per call for a stacking
        /// buff, whereas the game also counts buffs added without a timer.
        /// </summary>
        public int GetBuffCount(BuffDef buffDef)
        {
            int count = 0;
            if (timedBuffs != null)
                foreach (TimedBuff buff in timedBuffs)
                    if (buff.buffDef == buffDef) count++;
            return count;
        }

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        private void FixedUpdate()
        {
            int removed = timedBuffs.RemoveAll(b => (b.timer -= Time.fixedDeltaTime) <= 0f);
            if (removed > 0) RecalculateStats();
        }
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public int invisibilityCount { get; set; }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform;
        public Vector3 moveVector;

        private Transform Target => targetTransform ? targetTransform : transform;

        // Flat facing; setting it turns the target transform.
        public Vector3 forward
        {
            get
            {
                Vector3 f = Target.forward;
                f.y = 0f;
                return f.sqrMagnitude > 1e-6f ? f.normalized : Vector3.forward;
            }
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 1e-6f) Target.rotation = Quaternion.LookRotation(value.normalized);
            }
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform { get; set; }
        public Transform modelBaseTransform;
        public bool autoUpdateModelTransform = true;
        public bool dontDetatchFromParent;
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;
        public Vector3 moveVector;

        private Vector3 _aimDirection;

        // Unset, it follows the body's facing.
        public Vector3 aimDirection
        {
            get
            {
                if (_aimDirection.sqrMagnitude > 0f) return _aimDirection;
                CharacterDirection direction = GetComponent<CharacterDirection>();
                return direction ? direction.forward : transform.forward;
            }
            set => _aimDirection = value.normalized;
        }

        public Vector3 aimOrigin
        {
            get
            {
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.corePosition : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Lunar,
        Void,
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex { get; set; } = TeamIndex.None;

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public struct TeamMask
    {
        public byte a;

        public static readonly TeamMask all = new TeamMask { a = 0x1f };
        public static readonly TeamMask allButNeutral = new TeamMask { a = 0x1e };

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && (a & (1 << (int)teamIndex)) != 0;

        public void AddTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0) a |= (byte)(1 << (int)teamIndex);
        }

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0) a &= (byte)~(1 << (int)teamIndex);
        }

        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            return mask;
        }
    }

    public static class TeleportHelper
    {
        /// <summary>
        /// forceOutOfVehicle is ignored in this stub, unlike the game, which can first take the
        /// body out of a vehicle seat; the offset between transform and foot is kept, so with a
        /// capsule of height 2 a target foot position of (0,0,0) puts the transform at (0,1,0).
        /// </summary>
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition, bool forceOutOfVehicle = false)
        {
            if (!body) return;
            body.transform.position = targetFootPosition + (body.transform.position - body.footPosition);
        }
    }

    public struct LayerIndex
    {
        /// <summary>
        /// Layer numbers are fixed here, whereas the game looks each layer up by name.
        /// </summary>
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex postProcess = new LayerIndex { intVal = 20 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };

        public int intVal { get; private set; }
        public LayerMask mask => 1 << intVal;

        public static class CommonMasks
        {
            public static readonly LayerMask bullet = world.mask | entityPrecise.mask;
        }
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public Sprite iconSprite;
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = Make("bdHiddenInvincibility");
            public static readonly BuffDef ArmorBoost = Make("bdArmorBoost");

            private static BuffDef Make(string name)
            {
                BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
                buffDef.name = name;
                return buffDef;
            }
        }
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public int Count => transformPairs.Length;

    public int FindChildIndex(string childName)
    {
        for (int i = 0; i < transformPairs.Length; i++)
            if (transformPairs[i].name == childName) return i;
        return -1;
    }

    public Transform FindChild(int childIndex) => childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;

    public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
}

public struct Wave
{
    public float amplitude;
    public float frequency;
    public float cycleOffset;
}
