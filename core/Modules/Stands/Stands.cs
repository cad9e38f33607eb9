using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace JJBAMod.Modules.Stands
{
    // What a stand looks like, where it stands and how big its meter is.
    public class StandDefinition
    {
        public string standNameToken;
        public Color color = Color.white;
        public GameObject standModelPrefab;
        // Model scale while idle beside the user, and while acting.
        public float modelScale = 1f;
        public float actionModelScale = 1f;
        // Idle place relative to the user's facing: right, up, forward.
        public Vector3 standOffset = new Vector3(0.7f, 0f, -1f);
        // Distance kept from a targeted enemy.
        public float standoffFromTarget = 1.3f;
        // The stand's hit box, in front of it.
        public Vector3 hitboxCenter = new Vector3(0f, 0f, 1f);
        public Vector3 hitboxSize = new Vector3(3f, 3f, 3f);
        public float maxGauge = 100f;
    }

    public static class Stands
    {
        // Gives the body prefab a stand; its meter starts full.
        public static StandUser AddStandUser(GameObject bodyPrefab, string bodyName, StandDefinition definition)
        {
            StandUser user = bodyPrefab.GetComponent<StandUser>();
            if (!user) user = bodyPrefab.AddComponent<StandUser>();
            user.definition = definition;
            user.standName = (bodyName.EndsWith("Body") ? bodyName.Substring(0, bodyName.Length - 4) : bodyName) + "Stand";
            user.gauge = definition.maxGauge;
            return user;
        }
    }

    // A skill that needs the stand: not ready unless the meter can pay standCost. The state pays.
    public class StandSkillDef : SkillDef
    {
        public float standCost;

        private bool CanPay(GenericSkill skillSlot)
        {
            StandUser user = skillSlot ? skillSlot.GetComponent<StandUser>() : null;
            return !user || user.CanUseStand(standCost);
        }

        public override bool IsReady(GenericSkill skillSlot) => base.IsReady(skillSlot) && CanPay(skillSlot);

        public override bool CanExecute(GenericSkill skillSlot) => base.CanExecute(skillSlot) && CanPay(skillSlot);
    }

    // Locks on to the nearest enemy in front of the body within maxTrackingDistance.
    public class StandTracker : MonoBehaviour
    {
        public float maxTrackingDistance = 20f;
        // Degrees from the aim: 90 is everything in front.
        public float maxTrackingAngle = 90f;

        private InputBankTest inputBank;
        private TeamComponent teamComponent;

        public static StandTracker Of(GameObject owner) => owner ? owner.GetComponent<StandTracker>() : null;

        private void Awake()
        {
            inputBank = GetComponent<InputBankTest>();
            teamComponent = GetComponent<TeamComponent>();
        }

        public HurtBox GetTrackingTarget()
        {
            Ray aim = inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
            Vector3 direction = new Vector3(aim.direction.x, 0f, aim.direction.z);
            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(teamComponent ? teamComponent.teamIndex : TeamIndex.Neutral),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = direction.sqrMagnitude > 0.0001f ? direction.normalized : aim.direction,
                maxDistanceFilter = maxTrackingDistance,
                maxAngleFilter = maxTrackingAngle,
                sortMode = BullseyeSearch.SortMode.Distance,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            foreach (HurtBox hurtBox in search.GetResults())
                return hurtBox;
            return null;
        }
    }
}
