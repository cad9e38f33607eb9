/*
 * Picks the target for the heat attack and routes it. Only the authority searches, taking the
 * stand tracker's target first and otherwise a bullseye search along the aim ray. The result is
 * stored as a reference that OnSerialize and OnDeserialize carry, so other copies resolve the same
 * hurtbox. A champion or boss target gets the wind-up animation and moves to DioRoadRollerCutscene
 * after bossStartDuration. Any other target, or none, moves to DioHeatStrike on the first
 * authority step. The server adds a short invincibility buff in both cases.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using RoR2;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    /// <summary>
    /// Picks a target: bosses get a short wind-up and hand off to the road roller set-piece,
    /// everything else goes straight to the strike from behind.
    /// </summary>
    public class DioHeatAttack : BaseSkillState
    {
        public static float bossStartDuration = 0.26666668f;

        private HurtBoxReference targetReference;
        private HurtBox target;
        private bool boss;

        private StandUser standUser;

        public override void OnEnter()
        {
            base.OnEnter();

            standUser = GetComponent<StandUser>();

            if (isAuthority)
            {
                target = FindTarget();
                targetReference = HurtBoxReference.FromHurtBox(target);
            }
            else
            {
                // Non-authority copies rely on targetReference having been filled by OnDeserialize
                // before entry.
                target = targetReference.ResolveHurtBox();
            }

            // With no target, boss stays false, so a miss takes the DioHeatStrike path with an
            // empty reference.
            CharacterBody targetBody = target && target.healthComponent ? target.healthComponent.body : null;
            boss = targetBody && (targetBody.isChampion || targetBody.isBoss);

            if (characterMotor)
                characterMotor.velocity = Vector3.zero;

            if (target)
            {
                // Facing uses only the ground-plane offset; the 0.01 guard skips turning when the
                // target is almost directly above or below.
                Vector3 look = target.transform.position - transform.position;
                look.y = 0f;

                if (characterDirection && look.sqrMagnitude > 0.01f)
                    characterDirection.forward = look.normalized;
            }

            if (standUser)
                standUser.UseStand(DioStaticValues.heatStandCost);

            // Only bosses play the wind-up.
            if (boss)
            {
                PlayAnimation("FullBody, Override", "GhaStart", "ShootGun.playbackRate", bossStartDuration);

                if (standUser)
                    standUser.PlayStandAnimation("GhaStart");

                Util.PlaySound(DioSounds.heatStart, gameObject);
            }

            // Buffs are added on the server; the 0.2 extra seconds apply to bosses and non-bosses
            // alike, about 0.47 seconds in total.
            if (NetworkServer.active)
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, bossStartDuration + 0.2f);
        }

        private HurtBox FindTarget()
        {
            // A target already tracked by the stand tracker takes priority over the cone search.
            StandTracker tracker = StandTracker.Of(gameObject);
            HurtBox tracked = tracker ? tracker.GetTrackingTarget() : null;

            if (tracked)
                return tracked;

            Ray aimRay = GetAimRay();

            // Enemies within heatRange, inside a 45 degree cone around the aim and in line of
            // sight, sorted by distance and angle; FirstOrDefault returns null if nothing
            // qualifies.
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = DioStaticValues.heatRange,
                maxAngleFilter = 45f
            };

            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);

            return search.GetResults().FirstOrDefault();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Dio is held still on every copy while the wind-up plays.
            if (characterMotor)
                characterMotor.velocity = Vector3.zero;

            // Bosses wait out the wind-up, then roll into the boss set-piece.
            // Everything else goes straight to the behind-and-barrage strike.
            if (!isAuthority)
                return;

            // Non-bosses leave on the first authority step, so the wind-up duration applies only
            // to bosses.
            if (!boss)
                outer.SetNextState(new DioHeatStrike { targetReference = targetReference });
            else if (fixedAge >= bossStartDuration)
                outer.SetNextState(new DioRoadRollerCutscene { targetReference = targetReference });
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);

            // Carries the chosen target so remote copies resolve it in OnEnter.
            writer.Write(targetReference);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);

            targetReference = reader.ReadHurtBoxReference();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Death priority keeps ordinary inputs from breaking the hand-off.
            return InterruptPriority.Death;
        }
    }
}
