/*
 * Registers each Dio entity state type with the content module so the game can find the states
 * that skills and components refer to. Init only adds types and holds no state of its own. Each
 * type appears exactly once in the list.
 */
using JJBAMod.Modules;
using JJBAMod.Survivors.Dio.Components;
using JJBAMod.Survivors.Dio.SkillStates;
using UnityEngine;

namespace JJBAMod.Survivors.Dio {
    public static class DioStates {
        public static void Init() {
            Content.AddEntityState(typeof(TheWorldPunch));

            Content.AddEntityState(typeof(KnifeThrow));

            Content.AddEntityState(typeof(MudaRush));

            Content.AddEntityState(typeof(TheWorldUltimate));
            Content.AddEntityState(typeof(TheWorldTimeStop));

            Content.AddEntityState(typeof(TimeSkip));
            Content.AddEntityState(typeof(DioHeatAttack));
            Content.AddEntityState(typeof(DioHeatStrike));
            Content.AddEntityState(typeof(DioRoadRollerCutscene));

            Content.AddEntityState(typeof(StingyEyes));
            Content.AddEntityState(typeof(VaporizationFreezing));
            Content.AddEntityState(typeof(DioFreezeShatter));
            Content.AddEntityState(typeof(BehindYou));
            Content.AddEntityState(typeof(WryyyDive));
            Content.AddEntityState(typeof(WryyyDiveLanding));

            Content.AddEntityState(typeof(VampireStrike));
            Content.AddEntityState(typeof(MudaFinisher));
            Content.AddEntityState(typeof(DioBloodDrain));
            Content.AddEntityState(typeof(DioBloodDrink));

            // TimeStoppedState is listed apart from the skill states above but needs the same
            // registration.
            Content.AddEntityState(typeof(TimeStoppedState));
        }
    }
}
