// Stand-in for RoR2's projectiles: fired from a prefab, flown by their rigidbody, hitting the first enemy hurt box or the ground, expiring.
using UnityEngine;

namespace RoR2
{
    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex { get; set; } = TeamIndex.None;
    }

    /// <summary>
    /// The body is empty in this stub, so no torque is applied. In the game this component spins
    /// the rigidbody on start.
    /// </summary>
    public class ApplyTorqueOnStart : MonoBehaviour { }
}

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact, estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();

        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return;
            GameObject go = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            ProjectileController controller = go.GetComponent<ProjectileController>();
            if (controller) controller.owner = info.owner;
            TeamFilter filter = go.GetComponent<TeamFilter>();
            if (filter) filter.teamIndex = HitTest.TeamOf(info.owner);
            ProjectileDamage pd = go.GetComponent<ProjectileDamage>();
            if (!pd) return;
            pd.damage = info.damage;
            pd.crit = info.crit;
            pd.force = info.force;
            if (info.damageTypeOverride.HasValue) pd.damageType = info.damageTypeOverride.Value;
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        /// <summary>
        /// ghostPrefab is never instantiated in this stub, unlike the game's controller, which
        /// spawns the ghost for the projectile.
        /// </summary>
        public GameObject owner, ghostPrefab;
        public string startSound;
        public float procCoefficient = 1f;
        private Vector3 lastPosition;

        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        private void OnEnable()
        {
            InstanceTracker.Add(this);
            lastPosition = transform.position;
        }

        private void OnDisable() => InstanceTracker.Remove(this);

        private void Start()
        {
            if (!string.IsNullOrEmpty(startSound)) Util.PlaySound(startSound, gameObject);
        }

        // Sweeps the sphere collider from where it was last tick: the first enemy hurt box, else the ground.
        private void FixedUpdate()
        {
            Vector3 from = lastPosition, to = transform.position;
            lastPosition = to;
            SphereCollider sphere = GetComponent<SphereCollider>();
            if (!sphere || !sphere.enabled) return;
            float r = sphere.radius * HitTest.Scale(transform), length = Vector3.Distance(from, to), best = float.PositiveInfinity;
            Vector3 dir = length > 0f ? (to - from) / length : Vector3.zero;
            TeamFilter filter = teamFilter;
            TeamIndex team = filter ? filter.teamIndex : TeamIndex.None;
            HurtBox hit = null;
            foreach (HurtBox box in HitTest.HurtBoxes())
                if (HitTest.CanHit(box, team, owner, AttackerFiltering.NeverHitSelf)
                    && HitTest.RaySphere(from, dir, r, box.transform.position, HitTest.Radius(box), out float t) && t <= length && t < best)
                {
                    best = t;
                    hit = box;
                }
            ProjectileImpactInfo impact;
            if (hit)
            {
                Vector3 centre = from + dir * best;
                impact = new ProjectileImpactInfo { collider = HitTest.ColliderOf(hit), estimatedPointOfImpact = centre,
                    estimatedImpactNormal = (centre - hit.transform.position).normalized };
            }
            else if (to.y - r <= 0f)
                impact = new ProjectileImpactInfo { estimatedPointOfImpact = new Vector3(to.x, 0f, to.z), estimatedImpactNormal = Vector3.up };
            else return;
            foreach (IProjectileImpactBehavior behaviour in GetComponents<IProjectileImpactBehavior>())
                if (!(behaviour is Behaviour b) || b.enabled) behaviour.OnProjectileImpact(impact);
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5f, stopwatch;
        public bool updateAfterFiring;

        private void Start() => SetVelocity();

        private void SetVelocity()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body) body.velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            if (updateAfterFiring) SetVelocity();
            if (!GetComponent<Rigidbody>()) transform.position += transform.forward * (desiredForwardSpeed * Time.fixedDeltaTime);
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch > lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool destroyOnWorld, destroyWhenNotAlive = true;
        public GameObject impactEffect;
        public NetworkSoundEventDef enemyHitSound;
        private bool alive = true;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!alive) return;
            HurtBox box = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            Vector3 at = impactInfo.estimatedPointOfImpact;
            if (box && box.healthComponent)
            {
                ProjectileController controller = GetComponent<ProjectileController>();
                ProjectileDamage pd = GetComponent<ProjectileDamage>();
                HitTest.Deal(gameObject, box.healthComponent, new DamageInfo
                {
                    attacker = controller ? controller.owner : null, inflictor = gameObject, position = at,
                    damage = pd ? pd.damage : 0f, crit = pd && pd.crit, force = pd ? transform.forward * pd.force : Vector3.zero,
                    procCoefficient = controller ? controller.procCoefficient : 1f, damageType = pd ? pd.damageType : default,
                });
                if (enemyHitSound) EffectManager.SimpleSoundEffect(enemyHitSound.index, at, true);
            }
            else if (!destroyOnWorld) return;
            alive = false;
            if (impactEffect) EffectManager.SimpleImpactEffect(impactEffect, at, impactInfo.estimatedImpactNormal, true);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The body is empty here, so nothing explodes. The game's component deals area damage on
    /// impact or when its fuse runs out.
    /// </summary>
    public class ProjectileImpactExplosion : MonoBehaviour { }

    /// <summary>
    /// The body is empty here. In the game this component drives the visible ghost that follows a
    /// projectile.
    /// </summary>
    public class ProjectileGhostController : MonoBehaviour { }
}
