/*
 * Performs one swing of the three-step stand punch combo against the "SwordGroup" hit box. OnEnter
 * sets all attack fields before base.OnEnter starts the attack. The overlap attack is then tagged
 * with the vampire damage type, so the survivor's damage hook heals on hit.
 */
using JJBAMod.Modules;
using JJBAMod.Modules.BaseStates;
using R2API;
using RoR2;
using RoR2.Audio;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    /// <summary>
    /// A quick stand punch tagged with Dio's vampire damage type, which the survivor
    /// turns into healing on hit in DioSurvivor.OnServerDamageDealt.
    /// </summary>
    public class VampireStrike : BaseMeleeAttack
    {
        public override void OnEnter()
        {
            hitboxGroupName = "SwordGroup";

            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = DioStaticValues.vampireDamageCoefficient;
            procCoefficient = 1f;
            pushForce = 250f;

            baseDuration = 0.7f;

            attackStartPercentTime = 0.2f;
            attackEndPercentTime = 0.45f;
            earlyExitPercentTime = 0.55f;

            hitStopDuration = 0.03f;
            attackRecoil = 0.5f;
            hitHopVelocity = 5f;

            // Steps 0 and 2 swing from "SwingLeft" and step 1 from "SwingRight".
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";

            // The modulo keeps the index inside the swing sound array whatever its length.
            swingSoundString = DioSounds.dioSwings[swingIndex % DioSounds.dioSwings.Length];
            swingEffectPrefab = SharedEffects.punchSwingEffect;
            // Uses Dio's blood spray when it is loaded, otherwise the shared punch impact.
            hitEffectPrefab = DioFX.bloodSpray ? DioFX.bloodSpray : SharedEffects.punchHitImpactEffect;
            impactSound = DioAssets.dioPunchHitSoundEvent.index;

            base.OnEnter();

            // the closing swing yells
            if (swingIndex == 2)
                Util.PlaySound(DioSounds.PunchShout(swingIndex), gameObject);
        }

        protected override void ModifyOverlapAttack(OverlapAttack attack)
        {
            base.ModifyOverlapAttack(attack);
            // The base changes are applied first, and the damage type is added on top of them.
            attack.AddModdedDamageType(DioAssets.vampireDamageType);
        }
    }
}
