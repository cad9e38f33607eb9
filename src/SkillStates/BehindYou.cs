/*
 * Runs a short teleport-strike skill on a fixed timeline. On entry it picks a target, spends stand
 * gauge, starts a time stop if none is running and hides the body. At arriveTime it teleports
 * behind the target, or blinks forward when there is none, and reappears. At kickTime it fires a
 * point-blank blast, and at duration it hands back to the main state. The authority picks the
 * target and passes it to other clients through OnSerialize/OnDeserialize, so every client plays
 * matching effects, while movement, teleport and damage run only on the authority.
 */
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using RoR2;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio.SkillStates
{
    // Appear behind the nearest enemy during a brief time stop, then kick point-blank.
    public class BehindYou : BaseSkillState
    {
        public static float arriveTime = 0.12f; // barely visible — it's a teleport, not a stroll
        public static float kickTime = 0.3f;
        public static float duration = 0.5f;

        /// <summary>
        /// Network handle to the target. It is set on the authority and carried to other clients by
        /// OnSerialize/OnDeserialize.
        /// </summary>
        private HurtBoxReference targetReference;
        private HurtBox target;
        private StandUser standUser;
        private CharacterModel characterModel;
        private HurtBoxGroup hurtBoxGroup;
        /// <summary>
        /// hidden records whether this state currently holds an invisibility count. arrived and
        /// kicked make each timed step run once.
        /// </summary>
        private bool hidden, arrived, kicked;
        /// <summary>
        /// Flattened facing used for the blink, the stand action and the kick. Arrive may overwrite
        /// it with the direction toward the target.
        /// </summary>
        private Vector3 forward;

        public override void OnEnter()
        {
            base.OnEnter();

            standUser = GetComponent<StandUser>();
            // Only the authority searches. Other clients resolve the reference they received, so
            // both sides end up with the same target, or with none.
            if (isAuthority)
            {
                target = FindTarget();
                targetReference = HurtBoxReference.FromHurtBox(target);
            }
            else
            {
                target = targetReference.ResolveHurtBox();
            }

            Vector3 aimForward = GetAimRay().direction;
            aimForward.y = 0f;
            // If the aim is nearly vertical, the flattened vector is too short to normalize
            // reliably, so the body's facing is used. For example, aiming straight down at
            // (0,-1,0) flattens to zero, and transform.forward is used instead.
            forward = aimForward.sqrMagnitude > 0.01f ? aimForward.normalized : transform.forward;

            if (standUser) standUser.UseStand(DioStaticValues.behindYouStandCost);

            Util.PlaySound(DioSounds.timeStop, gameObject);
            Util.PlaySound(DioSounds.timeSkip, gameObject);

            TimeStop timeStop = GetComponent<TimeStop>();
            // An already running stop is left as it is rather than restarted.
            if (timeStop && !timeStop.Running) timeStop.Begin(0.6f);

            DioAura.Surge(gameObject, duration);

            PlayAnimation("Gesture, Override", "Blink", "ThrowBomb.playbackRate", arriveTime + 0.15f, 0f);
            Flash(characterBody.corePosition, 0.8f);
            DioAfterimage.Spawn(characterBody, 0.6f, 0.6f);
            // The body stays hidden from entry until Arrive. The hidden flag in Hide keeps this
            // paired with exactly one reveal.
            Hide(true);
        }

        // The tracked enemy, else the one nearest the crosshair within range. If none, blink-kick still works.
        private HurtBox FindTarget()
        {
            // A target already tracked by the stand tracker takes priority over a fresh search.
            StandTracker tracker = StandTracker.Of(gameObject);
            HurtBox tracked = tracker ? tracker.GetTrackingTarget() : null;
            if (tracked) return tracked;

            Ray aim = GetAimRay();
            // Looks for enemies in line of sight within behindYouRange and 30 degrees of the
            // crosshair, ranked by distance and angle together.
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = DioStaticValues.behindYouRange,
                maxAngleFilter = 30f
            };
            search.RefreshCandidates();
            // Drops this body from the candidates so the user can never be its own target.
            search.FilterOutGameObject(gameObject);
            // Returns null when nothing qualifies. Arrive and Kick then fall back to the
            // blink-forward path.
            return search.GetResults().FirstOrDefault();
        }

        private bool TargetAlive()
        {
            // This is re-checked at each step because the target can die between arrival and the
            // kick.
            return target && target.healthComponent && target.healthComponent.alive;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // hover through the blink, then drop back to earth for the kick
            if (isAuthority && characterMotor)
                characterMotor.velocity = new Vector3(0f, Mathf.Min(characterMotor.velocity.y, 0f), 0f);

            // Timeline: arrive at 0.12 s, kick at 0.3 s, exit at 0.5 s. Arrive sets arrived before
            // the kick check, so if one tick passes both times, the teleport still comes first.
            if (!arrived && fixedAge >= arriveTime) Arrive();
            if (arrived && !kicked && fixedAge >= kickTime) Kick();

            // Only the authority ends the state. Other clients follow through the networked state
            // machine.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        private void Arrive()
        {
            arrived = true;

            // Behind the target, facing them
            if (isAuthority)
            {
                // BehindSpot also returns, through out, the new facing toward the target, which
                // replaces forward for the teleport, the kick and the blast force.
                Vector3 spot = TargetAlive()
                    ? DioHeatStrike.BehindSpot(characterBody, target, forward, 2f, out forward)
                    : BlinkSpot(); // nothing to hit: blink forward
                // The small upward lift keeps the teleport point from landing in the ground.
                TeleportHelper.TeleportBody(characterBody, spot + Vector3.up * 0.1f, false);
                if (characterDirection) characterDirection.forward = forward;
            }

            // Reveal and effects run on every client, not just the authority.
            Hide(false);
            DioAfterimage.Spawn(characterBody, 0.4f, 0.5f);
            Flash(characterBody.corePosition, 0.8f);

            if (standUser)
            {
                // The stand acts for the rest of the skill, 0.5 - 0.12 = 0.38 s. With no target it
                // moves 2.5 units along forward instead.
                if (TargetAlive()) standUser.BeginTargetedAction(target, duration - arriveTime, 0.1f);
                else standUser.BeginAction(forward, 2.5f, duration - arriveTime);
                standUser.PlayStandAnimation("Appear", 0.05f);
            }
        }

        // No enemy to cross: blink forward, stopping short of walls, and land on the ground below.
        private Vector3 BlinkSpot()
        {
            Vector3 origin = characterBody.corePosition;
            float distance = DioStaticValues.behindYouBlinkDistance;

            RaycastHit wallHit;
            // A 0.5 radius sphere is swept along forward. On a wall hit, the blink stops 0.75
            // short, clamped at zero. For example, a wall 3 m ahead gives a 2.25 m blink, and a
            // wall 0.5 m ahead gives no movement.
            if (Physics.SphereCast(origin, 0.5f, forward, out wallHit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                distance = Mathf.Max(0f, wallHit.distance - 0.75f);

            Vector3 candidate = origin + forward * distance;
            RaycastHit groundHit;
            // The ray starts 2 above the candidate point and reaches 12 down, so it finds ground
            // up to 10 below that point.
            if (Physics.Raycast(candidate + Vector3.up * 2f, Vector3.down, out groundHit, 12f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return groundHit.point;

            // With no ground found, the candidate is lowered by the core-to-foot height so the
            // result is still a foot position.
            return candidate - Vector3.up * (characterBody.corePosition.y - characterBody.footPosition.y);
        }

        private void Kick()
        {
            kicked = true;
            if (standUser) standUser.PlayStandAnimation("Punch3", 0.05f);
            PlayCrossfade("Gesture, Override", "StandPunch3", "Slash.playbackRate", duration - kickTime, 0.05f);
            Util.PlaySound(DioSounds.PunchShout(2), gameObject);

            // The blast centres on the live target, or 2.5 ahead along forward when there is none.
            Vector3 center = TargetAlive()
                ? target.transform.position
                : characterBody.corePosition + forward * 2.5f;
            Flash(center, 1f);

            // The sound, animations and flash above play everywhere. The impact effect and damage
            // below come only from the authority.
            if (!isAuthority) return;

            if (SharedEffects.punchHitImpactEffect)
                EffectManager.SimpleImpactEffect(SharedEffects.punchHitImpactEffect, center, -forward, true);

            // Radius 4 with no falloff, so everything inside takes full damage. The bonus force
            // shoves hits along forward and upward, and the hit also applies Freeze2s.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = center,
                radius = 4f,
                baseDamage = DioStaticValues.behindYouDamageCoefficient * damageStat,
                baseForce = 0f,
                bonusForce = forward * 4000f + Vector3.up * 1000f,
                procCoefficient = 1f,
                crit = RollCrit(),
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericUtility | DamageType.Freeze2s,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        private void Hide(bool hide)
        {
            // Repeated calls with the same value do nothing. This keeps invisibilityCount and
            // hurtBoxesDeactivatorCounter balanced, so the reveal in OnExit after Arrive has no
            // effect.
            if (hidden == hide) return;
            hidden = hide;

            Transform model = GetModelTransform();
            // The components are looked up lazily and cached for the reveal.
            if (!characterModel && model) characterModel = model.GetComponent<CharacterModel>();
            if (!hurtBoxGroup && model) hurtBoxGroup = model.GetComponent<HurtBoxGroup>();

            // Both values are shared counters, so this state adds or removes only its own one.
            if (characterModel) characterModel.invisibilityCount += hide ? 1 : -1;
            if (hurtBoxGroup) hurtBoxGroup.hurtBoxesDeactivatorCounter += hide ? 1 : -1;
        }

        private void Flash(Vector3 origin, float scale)
        {
            if (DioFX.goldFlash)
                EffectManager.SpawnEffect(DioFX.goldFlash, new EffectData { origin = origin, scale = scale }, false);
        }

        public override void OnExit()
        {
            Hide(false); // never ending up invisible if the skill is cancelled before arriving
            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Only the target is sent. Facing and timing are rebuilt on each client.
            writer.Write(targetReference);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            targetReference = reader.ReadHurtBoxReference();
        }

        /// <summary>
        /// The state can only be cut short by interrupts at PrioritySkill or higher.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
