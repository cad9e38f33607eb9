/*
 * Configures the shared StandRush with this survivor's values: hit count, per-hit and finisher
 * damage, stand cost, start, finish and swing sounds, and networked hit sound events. Timing and
 * hit logic stay in StandRush.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using RoR2;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    // Dio's rush: the shared stand rush with Dio's numbers and sounds.
    public class MudaRush : StandRush
    {
        protected override int Hits => DioStaticValues.rushHits;
        protected override float HitDamageCoefficient => DioStaticValues.rushHitDamageCoefficient;
        protected override float FinisherDamageCoefficient => DioStaticValues.rushFinisherDamageCoefficient;
        protected override float StandCost => DioStaticValues.rushStandCost;
        protected override string StartSound => DioSounds.rushStart;
        protected override string FinishSound => DioSounds.rushFinish;
        protected override string[] SwingSounds => DioSounds.standPunchSwings;
        protected override NetworkSoundEventDef[] HitSounds => DioAssets.standPunchHitSoundEvents;
    }
}
