/*
 * Collects Dio's tuning numbers in one place, grouped by skill: damage coefficients, stand costs,
 * cooldowns, ranges and speeds. All are compile-time constants except the ghost rotation, which is
 * static readonly because a Vector3 cannot be const.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace JJBAMod.Survivors.Dio {
    public static class DioStaticValues {
        /// <summary>
        /// DioAssets applies this to the knife ghost's first child as Euler angles.
        /// </summary>
        public static readonly Vector3 knifeGhostRotation = new Vector3(0f, 0f, 0f);

        public const float punchDamageCoefficient = 2.6f;
        public const float dioPunchDamageCoefficient = 1.2f;
        public const float punchLockOnRange = 15f;
        public const float punchStandCost = 4f;

        /// <summary>
        /// If all three knives land, one throw deals 3 × 1.6 = 4.8 times base damage.
        /// </summary>
        public const int knivesPerThrow = 3;
        public const float knifeDamageCoefficient = 1.6f;
        public const float knifeSpread = 7f;
        /// <summary>
        /// DioAssets reads this as the knife projectile's forward speed.
        /// </summary>
        public const float knifeSpeed = 110f;

        /// <summary>
        /// A full rush totals 12 × 0.7 = 8.4 from the hits plus 5 from the finisher, 13.4 in all.
        /// </summary>
        public const int rushHits = 12;
        public const float rushHitDamageCoefficient = 0.7f;
        public const float rushFinisherDamageCoefficient = 5f;
        public const float rushStandCost = 30f;

        public const float timeStopDuration = 5f;
        public const float timeStopStandCost = 50f;
        public const float timeStopCooldown = 40f;
        public const float knifeHangDistance = 1.5f;

        public const float timeSkipDistance = 24f;
        public const float timeSkipDamageCoefficient = 4f;
        public const float timeSkipStandCost = 20f;
        public const float timeSkipCooldown = 8f;

        public const float heatRange = 30f;
        public const float heatStandCost = 40f;
        public const float heatCooldown = 25f;
        public const float heatHitDamageCoefficient = 3f;
        public const float heatFinisherDamageCoefficient = 21f;
        public const float ghaOpeningDamageCoefficient = 3f;
        public const float ghaLandingDamageCoefficient = 12f;
        public const float ghaPoundDamageCoefficient = 0.6f;
        public const float ghaFinaleDamageCoefficient = 30f;

        public const float drainLungeSpeed = 22f;
        public const float drainTickDamageCoefficient = 1.2f;
        /// <summary>
        /// A full drain totals 6 × 1.2 = 7.2 over the ticks plus 5 at the end, 12.2 in all.
        /// </summary>
        public const int drainTicks = 6;
        public const float drainEndDamageCoefficient = 5f;
        /// <summary>
        /// Part of a drain hit's damage that heals Dio back.
        /// </summary>
        public const float drainHealFraction = 0.5f;
        public const float drainStandRestore = 4f;
        public const float drainStandCost = 10f;
        public const float drainCooldown = 12f;

        public const float freezeGrabDamageCoefficient = 2f;
        public const float freezeShatterDamageCoefficient = 8f;
        public const float freezeShatterRadius = 9f;
        public const float freezeStandCost = 15f;
        public const float freezeCooldown = 10f;

        public const float vampireDamageCoefficient = 2.4f;
        public const float vampireHealFraction = 0.12f;

        public const float stingyEyesDamageCoefficient = 3.2f;
        public const float stingyEyesRange = 120f;
        public const float stingyEyesCooldown = 6f;

        public const float behindYouRange = 30f;
        public const float behindYouBlinkDistance = 14f;
        public const float behindYouDamageCoefficient = 5f;
        public const float behindYouStandCost = 15f;
        public const float behindYouCooldown = 6f;

        public const float mudaDamageCoefficient = 3.5f;
        public const float mudaFinalDamageCoefficient = 9f;
        public const float mudaStandCost = 25f;
        public const float mudaCooldown = 8f;

        public const float diveLeapSpeed = 30f;
        public const float diveSpeed = 70f;
        public const float diveStopDuration = 3f;
        public const float diveDamageCoefficient = 16f;
        public const float diveRadius = 12f;
        public const float diveStandCost = 35f;
        public const float diveCooldown = 25f;
    }
}
