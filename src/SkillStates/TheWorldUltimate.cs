/*
 * On the authority, queues TheWorldTimeStop as a Death-priority interrupt on the "Body" state
 * machine, then ends this skill state at once. If no such machine exists, the skill just ends.
 */
using UnityEngine;
using EntityStates;
using RoR2;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    public class TheWorldUltimate : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                EntityStateMachine mainSM = EntityStateMachine.FindByCustomName(gameObject, "Body");
                if (mainSM)
                    mainSM.SetInterruptState(new TheWorldTimeStop(), InterruptPriority.Death);
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
