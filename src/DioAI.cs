using JJBAMod.Modules;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;

namespace JJBAMod.Survivors.Dio {
    /// <summary>
    /// Builds the AI master for the body and attaches its skill drivers. Drivers are added in
    /// priority order, and the AI takes the first one whose conditions pass, so reordering the
    /// AddComponent calls changes behaviour.
    /// </summary>
    public static class DioAI {
        public static void Init(GameObject bodyPrefab, string masterName) {
            GameObject gameObject = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);
            BaseAI component = gameObject.GetComponent<BaseAI>();
            // A short damp time with a 360 degrees-per-second cap lets the AI turn onto a target
            // quickly without snapping instantly.
            component.aimVectorDampTime = 0.1f;
            component.aimVectorMaxSpeed = 360f;
            // Unlike the primary driver below, only the fields that differ are set here; everything
            // else keeps its component default.
            AISkillDriver aISkillDriver2 = gameObject.AddComponent<AISkillDriver>();
            aISkillDriver2.customName = "Use Secondary First Bomb";
            aISkillDriver2.skillSlot = SkillSlot.Secondary;
            // Needs the skill ready, otherwise it would take the same 0 to 8 range from the
            // primary driver below for good.
            aISkillDriver2.requireSkillReady = true;
            aISkillDriver2.minDistance = 0f;
            aISkillDriver2.maxDistance = 8f;
            aISkillDriver2.selectionRequiresTargetLoS = false;
            aISkillDriver2.selectionRequiresOnGround = false;
            aISkillDriver2.selectionRequiresAimTarget = false;
            aISkillDriver2.maxTimesSelected = -1;
            aISkillDriver2.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            aISkillDriver2.activationRequiresTargetLoS = false;
            aISkillDriver2.activationRequiresAimTargetLoS = false;
            // The button is only pressed once the aim confirms on the target, unlike the other
            // drivers.
            aISkillDriver2.activationRequiresAimConfirmation = true;
            aISkillDriver2.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            aISkillDriver2.moveInputScale = 1f;
            aISkillDriver2.aimType = AISkillDriver.AimType.AtMoveTarget;
            aISkillDriver2.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            AISkillDriver aISkillDriver3 = gameObject.AddComponent<AISkillDriver>();
            aISkillDriver3.customName = "Use Utility Bomb Dash";
            aISkillDriver3.skillSlot = SkillSlot.Utility;
            aISkillDriver3.requireSkillReady = true;
            // The 8 to 20 range starts where the melee drivers stop, so this driver only fires
            // outside punch range.
            aISkillDriver3.minDistance = 8f;
            aISkillDriver3.maxDistance = 20f;
            // Selection needs line of sight, so the dash is not picked through walls.
            aISkillDriver3.selectionRequiresTargetLoS = true;
            aISkillDriver3.selectionRequiresOnGround = false;
            aISkillDriver3.selectionRequiresAimTarget = false;
            aISkillDriver3.maxTimesSelected = -1;
            aISkillDriver3.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            aISkillDriver3.activationRequiresTargetLoS = false;
            aISkillDriver3.activationRequiresAimTargetLoS = false;
            aISkillDriver3.activationRequiresAimConfirmation = false;
            // Moves away from the target while the dash is used.
            aISkillDriver3.movementType = AISkillDriver.MovementType.FleeMoveTarget;
            aISkillDriver3.moveInputScale = 1f;
            aISkillDriver3.aimType = AISkillDriver.AimType.AtMoveTarget;
            aISkillDriver3.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            AISkillDriver aISkillDriver4 = gameObject.AddComponent<AISkillDriver>();
            aISkillDriver4.customName = "Use Special Sheer Heart Attack";
            aISkillDriver4.skillSlot = SkillSlot.Special;
            aISkillDriver4.requireSkillReady = true;
            // Shares the 0 to 8 band with the secondary and primary drivers, so up close it runs
            // when the secondary is not ready, ahead of the primary.
            aISkillDriver4.minDistance = 0f;
            aISkillDriver4.maxDistance = 20f;
            aISkillDriver4.selectionRequiresTargetLoS = false;
            aISkillDriver4.selectionRequiresOnGround = false;
            aISkillDriver4.selectionRequiresAimTarget = false;
            aISkillDriver4.maxTimesSelected = -1;
            aISkillDriver4.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            aISkillDriver4.activationRequiresTargetLoS = false;
            aISkillDriver4.activationRequiresAimTargetLoS = false;
            aISkillDriver4.activationRequiresAimConfirmation = false;
            aISkillDriver4.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            aISkillDriver4.moveInputScale = 1f;
            aISkillDriver4.aimType = AISkillDriver.AimType.AtMoveTarget;
            aISkillDriver4.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            AISkillDriver aISkillDriver = gameObject.AddComponent<AISkillDriver>();
            aISkillDriver.customName = "Use Primary Swing";
            aISkillDriver.skillSlot = SkillSlot.Primary;
            aISkillDriver.requiredSkill = null;
            // The primary driver ignores cooldown readiness, so any enemy within 8 units that the
            // skill drivers above leave keeps it selected and the button held.
            aISkillDriver.requireSkillReady = false;
            aISkillDriver.requireEquipmentReady = false;
            // Infinite health bounds mean health fractions never exclude this driver.
            aISkillDriver.minUserHealthFraction = float.NegativeInfinity;
            aISkillDriver.maxUserHealthFraction = float.PositiveInfinity;
            aISkillDriver.minTargetHealthFraction = float.NegativeInfinity;
            aISkillDriver.maxTargetHealthFraction = float.PositiveInfinity;
            aISkillDriver.minDistance = 0f;
            aISkillDriver.maxDistance = 8f;
            aISkillDriver.selectionRequiresTargetLoS = false;
            aISkillDriver.selectionRequiresOnGround = false;
            aISkillDriver.selectionRequiresAimTarget = false;
            // -1 removes the limit on how many times the driver may be picked.
            aISkillDriver.maxTimesSelected = -1;
            aISkillDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            aISkillDriver.activationRequiresTargetLoS = false;
            aISkillDriver.activationRequiresAimTargetLoS = false;
            aISkillDriver.activationRequiresAimConfirmation = false;
            aISkillDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            aISkillDriver.moveInputScale = 1f;
            aISkillDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            aISkillDriver.ignoreNodeGraph = false;
            aISkillDriver.shouldSprint = false;
            aISkillDriver.shouldFireEquipment = false;
            aISkillDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            // -1 keeps the default update interval instead of forcing a custom one.
            aISkillDriver.driverUpdateTimerOverride = -1f;
            aISkillDriver.resetCurrentEnemyOnNextDriverSelection = false;
            aISkillDriver.noRepeat = false;
            aISkillDriver.nextHighPriorityOverride = null;
            // Fallback with no skill and unbounded range. It must stay last or it would block
            // every skill driver below it.
            AISkillDriver aISkillDriver5 = gameObject.AddComponent<AISkillDriver>();
            aISkillDriver5.customName = "Chase";
            aISkillDriver5.skillSlot = SkillSlot.None;
            aISkillDriver5.requireSkillReady = false;
            aISkillDriver5.minDistance = 0f;
            aISkillDriver5.maxDistance = float.PositiveInfinity;
            aISkillDriver5.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            aISkillDriver5.activationRequiresTargetLoS = false;
            aISkillDriver5.activationRequiresAimTargetLoS = false;
            aISkillDriver5.activationRequiresAimConfirmation = false;
            aISkillDriver5.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            aISkillDriver5.moveInputScale = 1f;
            aISkillDriver5.aimType = AISkillDriver.AimType.AtMoveTarget;
            aISkillDriver5.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
