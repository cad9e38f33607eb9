/*
 * Builds an AI master for the given body and gives it five skill drivers: secondary, utility,
 * special, primary and a plain chase. The AI tries the drivers in the order they are added and
 * uses the first whose conditions hold, so the order here is the priority order. Cooldown skills
 * come first when they are ready. The primary covers close range whenever they are not. The chase
 * driver has no range limit and picks up whatever case is left.
 */
using JJBAMod.Modules;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;

namespace JJBAMod.Survivors.Dio {
    public static class DioAI {
        public static void Init(GameObject bodyPrefab, string masterName) {
            GameObject masterPrefab = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);
            // The aim tuning goes on the BaseAI the blank master prefab already carries. A small
            // damp time with a high max speed lets the aim settle on the target quickly.
            BaseAI baseAI = masterPrefab.GetComponent<BaseAI>();
            baseAI.aimVectorDampTime = 0.1f;
            baseAI.aimVectorMaxSpeed = 360f;
            // Unlike the primary driver below, only the fields that differ are set here; everything
            // else keeps its component default.
            AISkillDriver secondaryDriver = masterPrefab.AddComponent<AISkillDriver>();
            secondaryDriver.customName = "Use Secondary First Bomb";
            secondaryDriver.skillSlot = SkillSlot.Secondary;
            // Needs the skill ready, otherwise it would take the same 0 to 8 range from the
            // primary driver below for good.
            secondaryDriver.requireSkillReady = true;
            secondaryDriver.minDistance = 0f;
            secondaryDriver.maxDistance = 8f;
            secondaryDriver.selectionRequiresTargetLoS = false;
            secondaryDriver.selectionRequiresOnGround = false;
            secondaryDriver.selectionRequiresAimTarget = false;
            // -1 removes the cap on how many times the driver may be picked. All four skill
            // drivers set it.
            secondaryDriver.maxTimesSelected = -1;
            secondaryDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            secondaryDriver.activationRequiresTargetLoS = false;
            secondaryDriver.activationRequiresAimTargetLoS = false;
            // The secondary is the only driver here that waits for aim confirmation before
            // pressing its button, so the skill is not spent while the body is still turning
            // toward the enemy.
            secondaryDriver.activationRequiresAimConfirmation = true;
            secondaryDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            secondaryDriver.moveInputScale = 1f;
            secondaryDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            secondaryDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            AISkillDriver utilityDriver = masterPrefab.AddComponent<AISkillDriver>();
            utilityDriver.customName = "Use Utility Bomb Dash";
            utilityDriver.skillSlot = SkillSlot.Utility;
            utilityDriver.requireSkillReady = true;
            // Covers the 8 to 20 band that the secondary does not reach. It is also the only
            // driver here that sets line of sight as a selection requirement.
            utilityDriver.minDistance = 8f;
            utilityDriver.maxDistance = 20f;
            utilityDriver.selectionRequiresTargetLoS = true;
            utilityDriver.selectionRequiresOnGround = false;
            utilityDriver.selectionRequiresAimTarget = false;
            utilityDriver.maxTimesSelected = -1;
            utilityDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            utilityDriver.activationRequiresTargetLoS = false;
            utilityDriver.activationRequiresAimTargetLoS = false;
            utilityDriver.activationRequiresAimConfirmation = false;
            // Flees instead of chasing, so the body moves away from the enemy while the utility
            // button is held.
            utilityDriver.movementType = AISkillDriver.MovementType.FleeMoveTarget;
            utilityDriver.moveInputScale = 1f;
            utilityDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            utilityDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            AISkillDriver specialDriver = masterPrefab.AddComponent<AISkillDriver>();
            specialDriver.customName = "Use Special Sheer Heart Attack";
            specialDriver.skillSlot = SkillSlot.Special;
            specialDriver.requireSkillReady = true;
            // Shares the 0 to 8 band with the secondary and primary drivers, so up close it runs
            // when the secondary is not ready, ahead of the primary.
            specialDriver.minDistance = 0f;
            // Example: an enemy is 12 units away and the utility is on cooldown. The secondary
            // fails on range and the utility fails on readiness, so this driver is chosen if the
            // special is ready. If it is not, the primary fails on its 8 unit limit and chase
            // takes over.
            specialDriver.maxDistance = 20f;
            specialDriver.selectionRequiresTargetLoS = false;
            specialDriver.selectionRequiresOnGround = false;
            specialDriver.selectionRequiresAimTarget = false;
            specialDriver.maxTimesSelected = -1;
            specialDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            specialDriver.activationRequiresTargetLoS = false;
            specialDriver.activationRequiresAimTargetLoS = false;
            specialDriver.activationRequiresAimConfirmation = false;
            specialDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            specialDriver.moveInputScale = 1f;
            specialDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            specialDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            AISkillDriver primaryDriver = masterPrefab.AddComponent<AISkillDriver>();
            primaryDriver.customName = "Use Primary Swing";
            primaryDriver.skillSlot = SkillSlot.Primary;
            // A null required skill means the driver does not check for any particular skill in
            // the primary slot.
            primaryDriver.requiredSkill = null;
            // The primary driver ignores cooldown readiness, so any enemy within 8 units that the
            // skill drivers above leave keeps it selected and the button held.
            primaryDriver.requireSkillReady = false;
            primaryDriver.requireEquipmentReady = false;
            // With infinite health bounds, neither the user's nor the target's health fraction can
            // rule this driver out.
            primaryDriver.minUserHealthFraction = float.NegativeInfinity;
            primaryDriver.maxUserHealthFraction = float.PositiveInfinity;
            primaryDriver.minTargetHealthFraction = float.NegativeInfinity;
            primaryDriver.maxTargetHealthFraction = float.PositiveInfinity;
            primaryDriver.minDistance = 0f;
            primaryDriver.maxDistance = 8f;
            primaryDriver.selectionRequiresTargetLoS = false;
            primaryDriver.selectionRequiresOnGround = false;
            primaryDriver.selectionRequiresAimTarget = false;
            primaryDriver.maxTimesSelected = -1;
            primaryDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            primaryDriver.activationRequiresTargetLoS = false;
            primaryDriver.activationRequiresAimTargetLoS = false;
            primaryDriver.activationRequiresAimConfirmation = false;
            primaryDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            primaryDriver.moveInputScale = 1f;
            primaryDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            primaryDriver.ignoreNodeGraph = false;
            primaryDriver.shouldSprint = false;
            primaryDriver.shouldFireEquipment = false;
            primaryDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            // -1 leaves the driver update timer at the AI's normal rate. With no next-priority
            // override, nothing is forced to run after this driver.
            primaryDriver.driverUpdateTimerOverride = -1f;
            primaryDriver.resetCurrentEnemyOnNextDriverSelection = false;
            primaryDriver.noRepeat = false;
            primaryDriver.nextHighPriorityOverride = null;
            // Last in order, with no skill slot, no readiness requirement and an unbounded range.
            // When every driver above fails, the body still runs at the current enemy without
            // pressing a skill.
            AISkillDriver chaseDriver = masterPrefab.AddComponent<AISkillDriver>();
            chaseDriver.customName = "Chase";
            chaseDriver.skillSlot = SkillSlot.None;
            chaseDriver.requireSkillReady = false;
            chaseDriver.minDistance = 0f;
            chaseDriver.maxDistance = float.PositiveInfinity;
            chaseDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            chaseDriver.activationRequiresTargetLoS = false;
            chaseDriver.activationRequiresAimTargetLoS = false;
            chaseDriver.activationRequiresAimConfirmation = false;
            chaseDriver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            chaseDriver.moveInputScale = 1f;
            chaseDriver.aimType = AISkillDriver.AimType.AtMoveTarget;
            chaseDriver.buttonPressType = AISkillDriver.ButtonPressType.Hold;
        }
    }
}
