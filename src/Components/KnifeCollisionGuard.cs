using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.Components
{
    /// <summary>
    /// Keeps a knife from striking the ground where it spawns. Knives start 0.8 m in front of the
    /// thrower, which can be inside or against the floor or a wall, and a knife dies on its first
    /// world hit. The thrower and its team need no guard: the projectile controller never hits them.
    /// Runs once, in Start, before the first impact check.
    /// </summary>
    public class KnifeCollisionGuard : MonoBehaviour
    {
        private void Start()
        {
            var controller = GetComponent<ProjectileController>();
            var sphere = GetComponent<SphereCollider>();
            float radius = sphere ? sphere.radius : 0f;
            int mask = LayerIndex.world.mask;

            // World between the thrower and the spawn point: start on the thrower's side of it.
            if (controller && controller.owner)
            {
                Vector3 from = controller.owner.transform.position;
                Vector3 to = transform.position - from;
                if (to.sqrMagnitude > 0f && Physics.Raycast(from, to.normalized, out RaycastHit wall,
                        to.magnitude + radius, mask, QueryTriggerInteraction.Ignore))
                    transform.position = wall.point - to.normalized * radius;
            }

            // Touching the floor: lifted until the sphere clears it.
            if (Physics.Raycast(transform.position + Vector3.up * radius, Vector3.down, out RaycastHit floor,
                    radius * 2f, mask, QueryTriggerInteraction.Ignore))
                transform.position = floor.point + Vector3.up * (radius + 0.01f);
        }
    }
}
