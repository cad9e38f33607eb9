// Stand-in for RoR2's masters and monster AI: a master spawns its body; BaseAI takes the first skill driver whose conditions hold.
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool isBoss;
        private GameObject bodyInstanceObject;

        public GameObject GetBodyObject() => bodyInstanceObject;
        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            bodyInstanceObject = Instantiate(bodyPrefab, position, rotation);
            TeamComponent team = bodyInstanceObject.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            CharacterBody body = bodyInstanceObject.GetComponent<CharacterBody>();
            if (!body) return null;
            body.master = this;
            body.isBoss = isBoss;
            return body;
        }
    }
}

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, NearestFriendlyInSkillRange, CurrentLeader, Custom }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, AtCurrentLeader, MoveDirection }
        public enum ButtonPressType { Hold, Abstain, TapContinuous }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public SkillDef requiredSkill;
        public bool requireSkillReady, requireEquipmentReady;
        public float minUserHealthFraction = float.NegativeInfinity, maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity, maxTargetHealthFraction = float.PositiveInfinity;
        public float minDistance, maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS, selectionRequiresOnGround, selectionRequiresAimTarget;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public bool activationRequiresTargetLoS, activationRequiresAimTargetLoS, activationRequiresAimConfirmation;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public float moveInputScale = 1f;
        public AimType aimType = AimType.AtMoveTarget;
        public bool ignoreNodeGraph, shouldSprint, shouldFireEquipment;
        public ButtonPressType buttonPressType;
        public float driverUpdateTimerOverride = -1f;
        public bool resetCurrentEnemyOnNextDriverSelection, noRepeat;
        public AISkillDriver nextHighPriorityOverride;
        public int timesSelected { get; internal set; }
    }

    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public CharacterBody characterBody;
            public GameObject gameObject => characterBody ? characterBody.gameObject : null;
        }

        public float aimVectorDampTime, aimVectorMaxSpeed;
        public CharacterMaster master { get; private set; }
        public CharacterBody body => master ? master.GetBody() : null;
        public Target currentEnemy { get; private set; }
        public AISkillDriver[] skillDrivers { get; private set; }
        public AISkillDriver selectedSkilldriver { get; private set; }

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            currentEnemy = new Target();
            skillDrivers = GetComponents<AISkillDriver>();
        }

        /// <summary>
        /// Target and skill driver are chosen anew on every physics step here; RoR2's BaseAI
        /// refreshes them on timers.
        /// </summary>
        private void FixedUpdate()
        {
            CharacterBody self = body;
            if (!self || !self.healthComponent || !self.healthComponent.alive) return;
            CharacterBody target = currentEnemy.characterBody = NearestEnemy(self);
            AISkillDriver pick = skillDrivers.FirstOrDefault(d => d && d.enabled && Holds(d, self, target));
            if (pick && pick != selectedSkilldriver) pick.timesSelected++;
            selectedSkilldriver = pick;

            InputBankTest bank = self.inputBank;
            if (!bank) return;
            Vector3 move = Vector3.zero;
            if (pick && target)
            {
                Vector3 to = target.corePosition - self.corePosition;
                // Aim snaps to the target; aimVectorDampTime and aimVectorMaxSpeed are never read,
                // while RoR2 eases the aim with them.
                if (pick.aimType != AISkillDriver.AimType.None && to.sqrMagnitude > 0f) bank.aimDirection = to.normalized;
                Vector3 flat = new Vector3(to.x, 0f, to.z).normalized * pick.moveInputScale;
                // Movement runs straight at or away from the target with no node graph path, and
                // StrafeMovetarget gives no movement, unlike RoR2.
                if (pick.movementType == AISkillDriver.MovementType.ChaseMoveTarget) move = flat;
                else if (pick.movementType == AISkillDriver.MovementType.FleeMoveTarget) move = -flat;
            }
            bank.moveVector = move;
            // TapContinuous is held down like Hold here rather than tapped.
            SkillSlot slot = pick && pick.buttonPressType != AISkillDriver.ButtonPressType.Abstain ? pick.skillSlot : SkillSlot.None;
            bank.skill1.PushState(slot == SkillSlot.Primary);
            bank.skill2.PushState(slot == SkillSlot.Secondary);
            bank.skill3.PushState(slot == SkillSlot.Utility);
            bank.skill4.PushState(slot == SkillSlot.Special);
        }

        private static CharacterBody NearestEnemy(CharacterBody self)
        {
            TeamMask enemies = TeamMask.GetEnemyTeams(self.teamComponent ? self.teamComponent.teamIndex : TeamIndex.None);
            return CharacterBody.readOnlyInstancesList
                .Where(b => b && b != self && b.healthComponent && b.healthComponent.alive && b.teamComponent && enemies.HasTeam(b.teamComponent.teamIndex))
                .OrderBy(b => (b.corePosition - self.corePosition).sqrMagnitude).FirstOrDefault();
        }

        // Line of sight always holds on the flat ground.
        private static bool Holds(AISkillDriver d, CharacterBody self, CharacterBody target)
        {
            // Fields such as requireEquipmentReady, noRepeat and selectionRequiresAimTarget are
            // never checked here, though RoR2's BaseAI honours them.
            if (!target) return false;
            if (d.skillSlot != SkillSlot.None)
            {
                GenericSkill skill = self.skillLocator ? self.skillLocator.GetSkill(d.skillSlot) : null;
                if (!skill || (d.requiredSkill && skill.skillDef != d.requiredSkill) || (d.requireSkillReady && !skill.IsReady())) return false;
            }
            float distance = Vector3.Distance(self.corePosition, target.corePosition);
            float user = self.healthComponent.combinedHealthFraction, other = target.healthComponent.combinedHealthFraction;
            return distance >= d.minDistance && distance <= d.maxDistance
                && user >= d.minUserHealthFraction && user <= d.maxUserHealthFraction
                && other >= d.minTargetHealthFraction && other <= d.maxTargetHealthFraction
                && !(d.selectionRequiresOnGround && !(self.characterMotor && self.characterMotor.isGrounded))
                && (d.maxTimesSelected < 0 || d.timesSelected < d.maxTimesSelected);
        }
    }
}
