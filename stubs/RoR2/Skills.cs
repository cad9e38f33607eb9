// Stand-in for the game's skill system (SkillLocator, GenericSkill, SkillDef, SteppedSkillDef, SkillFamily): stocks, recharge, activation on the named machine.
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special,
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill[] allSkills => gameObject.GetComponents<GenericSkill>();

        public GenericSkill FindSkill(string skillName)
        {
            foreach (GenericSkill skill in allSkills)
                if (skill.skillName == skillName) return skill;
            return null;
        }

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef defaultSkillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }
        public CharacterBody characterBody { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }

        public int stock { get; set; }
        public float rechargeStopwatch { get; set; }
        /// <summary>
        /// maxStock and baseRechargeInterval come straight from the def in this stub. The game's
        /// GenericSkill adds stock bonuses from the body and scales the recharge interval, and
        /// nothing here does either.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 1;
        public float baseRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, baseRechargeInterval - rechargeStopwatch);

        private void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            skillDef = null;
            skillInstanceData = null;
            SetBaseSkill(defaultSkillDef);
        }

        private void Start()
        {
            if (!skillDef && defaultSkillDef) SetBaseSkill(defaultSkillDef);
        }

        // The loadout's choice: replaces the assigned def.
        public void SetBaseSkill(SkillDef newSkillDef)
        {
            if (skillDef) skillDef.OnUnassigned(this);
            baseSkill = newSkillDef;
            skillDef = newSkillDef;
            skillInstanceData = null;
            rechargeStopwatch = 0f;
            if (!skillDef) return;
            stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            skillInstanceData = skillDef.OnAssigned(this);
            stock = skillDef.fullRestockOnAssign ? maxStock : Mathf.Min(stock, maxStock);
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool CanExecute()
        {
            if (!skillDef) return false;
            if (!stateMachine) stateMachine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            return skillDef.CanExecute(this);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        private void FixedUpdate()
        {
            if (!skillDef) return;
            if (stock < maxStock)
            {
                rechargeStopwatch += Time.fixedDeltaTime;
                if (rechargeStopwatch >= baseRechargeInterval)
                {
                    rechargeStopwatch -= baseRechargeInterval;
                    stock = Mathf.Min(stock + skillDef.rechargeStock, maxStock);
                    if (stock >= maxStock) rechargeStopwatch = 0f;
                }
            }
            skillDef.OnFixedUpdate(this);
        }
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;

            /// <summary>
            /// isFolder and parent are ignored in this stub, so nodes form no tree, unlike the
            /// game's catalog, which links each node under its parent.
            /// </summary>
            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
            }
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData
        {
        }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
        public bool canceledFromSprinting;
        public bool isCombatSkill = true;
        public bool mustKeyPress;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;

        public virtual void OnUnassigned(GenericSkill skillSlot) { }

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;

        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        /// <summary>
        /// Only the interrupt state, the stock and the stopwatch reset are handled here.
        /// cancelSprintingOnActivation is never read, whereas the game's SkillDef stops the body
        /// sprinting on activation when it is set.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
        }

        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateMachine.InstantiateState(activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot) { }
    }

    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public class InstanceData : BaseSkillInstanceData
        {
            public int step;
            public float idleTime;
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        private static InstanceData Data(GenericSkill skillSlot)
        {
            if (!(skillSlot.skillInstanceData is InstanceData data))
                skillSlot.skillInstanceData = data = new InstanceData();
            return data;
        }

        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter) setter.SetStep(Data(skillSlot).step);
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            InstanceData data = Data(skillSlot);
            data.step = stepCount > 0 ? (data.step + 1) % stepCount : 0;
            data.idleTime = 0f;
        }

        // The combo goes back to its first step once the machine has been out of the activation state for longer than the grace.
        public override void OnFixedUpdate(GenericSkill skillSlot)
        {
            base.OnFixedUpdate(skillSlot);
            InstanceData data = Data(skillSlot);
            EntityStateMachine machine = skillSlot.stateMachine;
            if (machine && machine.state != null && machine.state.GetType() == activationState.stateType)
            {
                data.idleTime = 0f;
                return;
            }
            data.idleTime += Time.fixedDeltaTime;
            if (data.idleTime > stepGraceDuration) data.step = 0;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
}
