// Stand-in for RoR2's attacks (OverlapAttack, BlastAttack, BulletAttack, BullseyeSearch): hit tests against hurt-box spheres on the flat ground.
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    // A hit box is the box of its transform (position, rotation, lossy scale as size).
    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    // Shared geometry: a hurt box is a sphere at its transform, the world is the plane y = 0.
    internal static class HitTest
    {
        // Every usable hurt box of a live body.
        internal static List<HurtBox> HurtBoxes()
        {
            var boxes = new List<HurtBox>();
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList.ToArray())
                if (body && body.healthComponent && body.healthComponent.alive)
                    boxes.AddRange(body.GetComponentsInChildren<HurtBox>().Where(Usable));
            return boxes;
        }

        internal static bool Usable(HurtBox box) => box && box.healthComponent && box.gameObject.activeInHierarchy
            && !(box.hurtBoxGroup && box.hurtBoxGroup.hurtBoxesDeactivatorCounter > 0);

        internal static float Scale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        internal static Collider ColliderOf(HurtBox box) => box.collider ? box.collider : box.GetComponent<Collider>();

        internal static float Radius(HurtBox box)
        {
            Collider c = ColliderOf(box);
            // A capsule counts as a sphere whose radius is the larger of its radius and half its
            // height, and any other collider as radius 0.5, all times the largest scale axis; RoR2
            // tests each collider's real shape.
            float r = c is CapsuleCollider cap ? Mathf.Max(cap.radius, cap.height / 2f) : c is SphereCollider sph ? sph.radius : 0.5f;
            return r * Scale(box.transform);
        }

        internal static TeamIndex TeamOf(GameObject go)
        {
            TeamComponent team = go ? go.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }

        // Whether an attack of this team (and attacker) may hit the box.
        internal static bool CanHit(HurtBox box, TeamIndex team, GameObject attacker, AttackerFiltering filtering)
        {
            if (attacker && box.healthComponent.gameObject == attacker) return filtering == AttackerFiltering.AlwaysHitSelf;
            // A same-team box is never hit here, whatever the friendly fire setting, while RoR2
            // lets teammates be hit when friendly fire is on.
            return team == TeamIndex.None || box.teamIndex != team;
        }

        internal static bool HasLayer(LayerMask mask, LayerIndex layer) => (mask.value & layer.mask.value) != 0;

        // Distance along a unit ray to a sphere grown by thickness; 0 when the origin is inside.
        internal static bool RaySphere(Vector3 origin, Vector3 dir, float thickness, Vector3 centre, float radius, out float t)
        {
            t = 0f;
            float r = radius + thickness;
            Vector3 m = origin - centre;
            float b = Vector3.Dot(m, dir), c = m.sqrMagnitude - r * r;
            if (c <= 0f) return true;
            float disc = b * b - c;
            if (b > 0f || disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            return true;
        }

        internal static bool RayGround(Vector3 origin, Vector3 dir, out float t)
        {
            t = origin.y <= 0f ? 0f : dir.y < 0f ? origin.y / -dir.y : float.PositiveInfinity;
            return t < float.PositiveInfinity;
        }

        /// <summary>
        /// Damage is applied at once wherever this runs; RoR2 attacks fired from a client send
        /// their hits to the server to deal.
        /// </summary>
        internal static void Deal(object attack, HealthComponent victim, DamageInfo info)
        {
            DamageAPI.CopyModdedDamageTypes(attack, info);
            victim.TakeDamage(info);
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public float damage = 1f, procCoefficient = 1f, pushAwayForce;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        private readonly List<HealthComponent> ignored = new();

        public void ResetIgnoredHealthComponents() => ignored.Clear();

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup || hitBoxGroup.hitBoxes == null) return false;
            var hits = new List<(HurtBox box, Vector3 from)>();
            foreach (HurtBox box in HitTest.HurtBoxes())
            {
                HealthComponent hc = box.healthComponent;
                if (ignored.Contains(hc) || hits.Any(h => h.box.healthComponent == hc) || !HitTest.CanHit(box, teamIndex, attacker, attackerFiltering))
                    continue;
                float radius = HitTest.Radius(box);
                HitBox inside = hitBoxGroup.hitBoxes.FirstOrDefault(h => h && h.gameObject.activeInHierarchy && InBox(box.transform.position, radius, h.transform));
                if (inside) hits.Add((box, inside.transform.position));
            }
            foreach (var (box, from) in hits)
            {
                ignored.Add(box.healthComponent);
                Vector3 at = box.transform.position;
                HitTest.Deal(this, box.healthComponent, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = at,
                    force = forceVector + pushAwayForce * (at - from).normalized, procCoefficient = procCoefficient, damageType = damageType,
                });
                if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, at, from - at, true);
                if (impactSound != NetworkSoundEventIndex.Invalid) EffectManager.SimpleSoundEffect(impactSound, at, true);
                hitResults?.Add(box);
            }
            return hits.Count > 0;
        }

        // Sphere against the hit box: a box at the transform, rotated with it, sized by its lossy scale.
        private static bool InBox(Vector3 centre, float radius, Transform box)
        {
            Vector3 local = Quaternion.Inverse(box.rotation) * (centre - box.position);
            Vector3 half = box.lossyScale * 0.5f;
            Vector3 nearest = new Vector3(Clamp(local.x, half.x), Clamp(local.y, half.y), Clamp(local.z, half.z));
            return (local - nearest).sqrMagnitude <= radius * radius;
        }

        private static float Clamp(float v, float half) => Mathf.Clamp(v, -Mathf.Abs(half), Mathf.Abs(half));
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct Result { public int hitCount; }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius = 1f, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;

        public Result Fire()
        {
            // The nearest box of each health component inside the sphere.
            var nearest = new Dictionary<HealthComponent, (HurtBox box, float distance)>();
            foreach (HurtBox box in HitTest.HurtBoxes())
            {
                if (!HitTest.CanHit(box, teamIndex, attacker, attackerFiltering)) continue;
                float d = Mathf.Max(0f, Vector3.Distance(box.transform.position, position) - HitTest.Radius(box));
                if (d <= radius && (!nearest.TryGetValue(box.healthComponent, out var seen) || d < seen.distance))
                    nearest[box.healthComponent] = (box, d);
            }
            foreach (var (box, distance) in nearest.Values)
            {
                // SweetSpot falls off like Linear here; RoR2 keeps full damage near the centre and
                // cuts it by a fixed step farther out.
                float scale = falloffModel == FalloffModel.None || radius <= 0f ? 1f : 1f - Mathf.Clamp01(distance / radius);
                Vector3 at = box.transform.position;
                HitTest.Deal(this, box.healthComponent, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * scale, crit = crit, position = at,
                    force = ((at - position).normalized * baseForce + bonusForce) * scale, procCoefficient = procCoefficient, damageType = damageType,
                });
            }
            return new Result { hitCount = nearest.Count };
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, damage = 1f, maxDistance = 200f, force, procCoefficient = 1f, radius;
        public uint bulletCount = 1;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public LayerMask hitMask = LayerIndex.CommonMasks.bullet, stopperMask = LayerIndex.CommonMasks.bullet;
        public bool smartCollision, isCrit;

        public void Fire()
        {
            TeamIndex team = HitTest.TeamOf(owner);
            // Shared by every bullet of one Fire, so a body takes at most one hit per call even
            // when bulletCount is above 1; in RoR2 each bullet deals its own hit.
            var hit = new HashSet<HealthComponent>();
            for (uint i = 0; i < bulletCount; i++)
            {
                Vector3 dir = Spread(aimVector.normalized);
                float end = maxDistance;
                bool ground = HitTest.HasLayer(stopperMask, LayerIndex.world) && HitTest.RayGround(origin, dir, out end) && end <= maxDistance;
                if (!ground) end = maxDistance;
                var along = new List<(HurtBox box, float t)>();
                if (HitTest.HasLayer(hitMask, LayerIndex.entityPrecise))
                    foreach (HurtBox box in HitTest.HurtBoxes())
                        if (HitTest.CanHit(box, team, owner, AttackerFiltering.NeverHitSelf)
                            && HitTest.RaySphere(origin, dir, radius, box.transform.position, HitTest.Radius(box), out float t) && t <= end)
                            along.Add((box, t));
                foreach (var (box, t) in along.OrderBy(a => a.t))
                {
                    if (!hit.Add(box.healthComponent)) continue;
                    Vector3 at = origin + dir * t;
                    // falloffModel is never read, so damage stays the same at any range, while
                    // RoR2's DefaultBullet and Buckshot falloffs lower it with distance.
                    HitTest.Deal(this, box.healthComponent, new DamageInfo
                    {
                        attacker = owner, inflictor = weapon, damage = damage, crit = isCrit, position = at,
                        force = dir * force, procCoefficient = procCoefficient, damageType = damageType,
                    });
                    if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, at, -dir, true);
                    if (HitTest.HasLayer(stopperMask, LayerIndex.entityPrecise))
                    {
                        end = t;
                        ground = false;
                        break;
                    }
                }
                if (ground && hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, origin + dir * end, Vector3.up, true);
                if (tracerEffectPrefab) EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = origin + dir * end, start = origin }, true);
            }
        }

        private Vector3 Spread(Vector3 dir)
        {
            if (maxSpread <= 0f) return dir;
            Vector3 axis = Vector3.Cross(dir, Vector3.up);
            if (axis.sqrMagnitude < 1e-6f) axis = Vector3.right;
            return Quaternion.AngleAxis(Random.Range(0f, 360f), dir) * (Quaternion.AngleAxis(Random.Range(minSpread, maxSpread), axis) * dir);
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        public TeamMask teamMaskFilter = TeamMask.allButNeutral;
        public bool filterByLoS = true;
        public Vector3 searchOrigin, searchDirection;
        public float minDistanceFilter, maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        private List<(HurtBox box, float distance, float dot)> candidates = new();

        // The main hurt box of every live body that passes the filters, sorted.
        public void RefreshCandidates()
        {
            candidates.Clear();
            Vector3 forward = searchDirection.normalized;
            float minDot = maxAngleFilter >= 180f ? -2f : Mathf.Cos(maxAngleFilter * Mathf.Deg2Rad);
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                HurtBox box = body.mainHurtBox ? body.mainHurtBox : body.GetComponentInChildren<HurtBox>();
                if (!HitTest.Usable(box) || !teamMaskFilter.HasTeam(box.teamIndex)) continue;
                Vector3 to = box.transform.position - searchOrigin;
                float distance = to.magnitude;
                float dot = forward == Vector3.zero || distance <= 0f ? 1f : Vector3.Dot(forward, to / distance);
                // The flat ground only hides what is below it.
                bool visible = searchOrigin.y >= 0f && box.transform.position.y >= 0f;
                if (distance < minDistanceFilter || distance > maxDistanceFilter || dot < minDot || (filterByLoS && !visible)) continue;
                candidates.Add((box, distance, dot));
            }
            if (sortMode == SortMode.Distance) candidates = candidates.OrderBy(c => c.distance).ToList();
            else if (sortMode == SortMode.Angle) candidates = candidates.OrderByDescending(c => c.dot).ToList();
            else if (sortMode == SortMode.DistanceAndAngle) candidates = candidates.OrderBy(c => c.distance * (2f - c.dot)).ToList();
        }

        public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(c => c.box.healthComponent.gameObject == gameObject);

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.box).ToArray();
    }
}
