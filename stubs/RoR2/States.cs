// Stand-in for the game's entity states (EntityStates, RoR2.EntityStateMachine, SetStateOnHurt): pending next state, interrupt priorities, lifecycle.
using System;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public struct CommonComponentCache
        {
            public CharacterBody characterBody;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public HealthComponent healthComponent;
            public SkillLocator skillLocator;
            public InputBankTest inputBank;
            public ModelLocator modelLocator;
            public TeamComponent teamComponent;
            public Rigidbody rigidbody;
        }

        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public CommonComponentCache commonComponents;
        public EntityState state { get; private set; }
        private EntityState nextState;

        // Host hook: raised after each state's OnEnter.
        public static event Action<EntityStateMachine, EntityState> onStateEntered;

        private void Awake()
        {
            CacheComponents();
            state = null;
            nextState = null;
        }

        // Refreshed again in Start, for machines added before the body's other components.
        private void CacheComponents()
        {
            commonComponents = new CommonComponentCache
            {
                characterBody = GetComponent<CharacterBody>(),
                characterMotor = GetComponent<CharacterMotor>(),
                characterDirection = GetComponent<CharacterDirection>(),
                healthComponent = GetComponent<HealthComponent>(),
                skillLocator = GetComponent<SkillLocator>(),
                inputBank = GetComponent<InputBankTest>(),
                modelLocator = GetComponent<ModelLocator>(),
                teamComponent = GetComponent<TeamComponent>(),
                rigidbody = GetComponent<Rigidbody>(),
            };
        }

        private void Start()
        {
            CacheComponents();
            if (state == null)
                SetState(InstantiateState(initialStateType.stateType != null ? initialStateType : mainStateType));
        }

        internal static EntityState InstantiateState(SerializableEntityStateType type)
        {
            return type.stateType != null ? (EntityState)Activator.CreateInstance(type.stateType) : new Idle();
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update()
        {
            state?.Update();
        }

        private void OnDestroy()
        {
            state?.OnExit();
            state = null;
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            newState.OnEnter();
            onStateEntered?.Invoke(this, newState);
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(InstantiateState(mainStateType));

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName) return machine;
            return null;
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;
        public bool canBeFrozen = true;

        public void SetStun(float duration)
        {
            if (canBeStunned) Set(new StunState { stunDuration = duration }, InterruptPriority.Stun);
        }

        public void SetFrozen(float duration)
        {
            if (canBeFrozen) Set(new FrozenState { freezeDuration = duration }, InterruptPriority.Frozen);
        }

        private void Set(EntityState newState, InterruptPriority priority)
        {
            EntityStateMachine target = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!target || !target.SetInterruptState(newState, priority)) return;
            if (idleStateMachine != null)
                foreach (EntityStateMachine idle in idleStateMachine)
                    if (idle) idle.SetNextState(new Idle());
        }
    }
}

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death,
    }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        public Type stateType { get; set; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;

        public float age { get; protected set; }
        public float fixedAge { get; protected set; }

        protected GameObject gameObject => outer.gameObject;
        protected Transform transform => outer.transform;
        /// <summary>
        /// This is fixed to true in this stub, so every state acts as if it owned the object. The
        /// game's EntityState checks network authority here.
        /// </summary>
        protected bool isAuthority => true;

        protected CharacterBody characterBody => Cache.characterBody;
        protected CharacterMotor characterMotor => Cache.characterMotor;
        protected CharacterDirection characterDirection => Cache.characterDirection;
        protected HealthComponent healthComponent => Cache.healthComponent;
        protected SkillLocator skillLocator => Cache.skillLocator;
        protected InputBankTest inputBank => Cache.inputBank;
        protected ModelLocator modelLocator => Cache.modelLocator;
        protected TeamComponent teamComponent => Cache.teamComponent;
        protected Rigidbody rigidbody => Cache.rigidbody;

        private EntityStateMachine.CommonComponentCache Cache => outer.commonComponents;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected T GetComponent<T>() where T : Component => outer.GetComponent<T>();

        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        protected Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        /// <summary>
        /// layerName is ignored in this stub and Animator.Play is called without a layer, so Unity
        /// plays the first state of that name it finds. The game's helper plays on the named layer.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.Play(animationStateName);
        }

        /// <summary>
        /// The rate parameter is set to 1 and duration is not used, unlike the game's helper, which
        /// sets the parameter so the clip fills the given duration. layerName is ignored here too.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            Animator animator = GetModelAnimator();
            if (!animator) return;
            if (!string.IsNullOrEmpty(playbackRateParam)) animator.SetFloat(playbackRateParam, 1f);
            if (transition > 0f) animator.CrossFadeInFixedTime(animationStateName, transition);
            else animator.Play(animationStateName);
        }

        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration);
        }

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            Animator animator = GetModelAnimator();
            if (!animator) return;
            if (!string.IsNullOrEmpty(playbackRateParam)) animator.SetFloat(playbackRateParam, 1f);
            animator.CrossFadeInFixedTime(animationStateName, crossfadeDuration);
        }
    }

    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat = 1f;
        protected float critStat;
        protected float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }

        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        protected Ray GetAimRay()
        {
            return inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        }

        protected bool RollCrit() => characterBody && Util.CheckRoll(critStat);

        protected TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);

        /// <summary>
        /// duration and snap are ignored in this stub, so the body turns to the aim once, where the
        /// game's version keeps aiming for the duration.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            if (characterDirection && inputBank) characterDirection.forward = inputBank.aimDirection;
        }

        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            if (!model) return null;
            foreach (HitBoxGroup group in model.GetComponentsInChildren<HitBoxGroup>())
                if (group.groupName == groupName) return group;
            return null;
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }

        protected bool IsKeyDownAuthority()
        {
            if (!inputBank || !skillLocator || !activatorSkillSlot) return false;
            switch (skillLocator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return inputBank.skill1.down;
                case SkillSlot.Secondary: return inputBank.skill2.down;
                case SkillSlot.Utility: return inputBank.skill3.down;
                case SkillSlot.Special: return inputBank.skill4.down;
                default: return false;
            }
        }
    }

    // Walks where the input bank points, faces the aim, and turns held skill buttons into skill activations.
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!inputBank) return;
            if (characterMotor) characterMotor.moveDirection = inputBank.moveVector;
            if (characterDirection)
            {
                characterDirection.moveVector = inputBank.moveVector;
                characterDirection.forward = inputBank.aimDirection;
            }
            if (!skillLocator) return;
            HandleSkill(skillLocator.primary, inputBank.skill1);
            HandleSkill(skillLocator.secondary, inputBank.skill2);
            HandleSkill(skillLocator.utility, inputBank.skill3);
            HandleSkill(skillLocator.special, inputBank.skill4);
        }

        private static void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && skill.skillDef && button.down && (!skill.skillDef.mustKeyPress || button.justPressed))
                skill.ExecuteIfReady();
        }

        public override void OnExit()
        {
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            base.OnExit();
        }
    }

    public class SpawnTeleporterState : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            outer.SetNextStateToMain();
        }
    }

    public class Idle : EntityState
    {
    }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    public class FrozenState : BaseState
    {
        public float freezeDuration = 0.35f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (fixedAge >= freezeDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    public class GenericCharacterDeath : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
