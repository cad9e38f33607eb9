// Stand-in for RoR2's small helpers: Util (sounds, character raycast, rolls), InstanceTracker and the english Language table.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.PostEvent(soundString, gameObject);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => QuaternionSafeLookRotation(forward, Vector3.up);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards) =>
            forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;

        // Each point of luck is one more roll: the best of them when positive, the worst when negative.
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            bool any = false, all = true;
            for (int i = 0; i <= Mathf.Abs((int)luck); i++)
            {
                bool hit = percentChance >= 100f || Random.Range(0f, 100f) < percentChance;
                any |= hit;
                all &= hit;
            }
            return percentChance > 0f && (luck >= 0f ? any : all);
        }

        // The nearest of the ground and the hurt boxes of other bodies along the ray.
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            Vector3 origin = ray.origin, dir = ray.direction.normalized;
            float best = maxDistance;
            bool found = false;
            if (HitTest.HasLayer(layerMask, LayerIndex.world) && HitTest.RayGround(origin, dir, out float g) && g <= best)
            {
                best = g;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * g, normal = Vector3.up, distance = g };
            }
            if (!HitTest.HasLayer(layerMask, LayerIndex.entityPrecise)) return found;
            foreach (HurtBox box in HitTest.HurtBoxes())
            {
                if (bodyObject && box.healthComponent.gameObject == bodyObject) continue;
                Vector3 centre = box.transform.position;
                if (!HitTest.RaySphere(origin, dir, 0f, centre, HitTest.Radius(box), out float t) || t > best) continue;
                best = t;
                found = true;
                Vector3 point = origin + dir * t;
                hitInfo = new RaycastHit { point = point, normal = (point - centre).normalized, distance = t, collider = HitTest.ColliderOf(box) };
            }
            return found;
        }
    }

    public static class InstanceTracker
    {
        private static class Store<T>
        {
            internal static readonly List<T> list = new();
        }

        // A copy, so callers may add or disable components while they walk it.
        public static List<T> GetInstancesList<T>() where T : MonoBehaviour => new List<T>(Store<T>.list);
        public static void Add<T>(T instance) where T : MonoBehaviour => Store<T>.list.Add(instance);
        public static void Remove<T>(T instance) where T : MonoBehaviour => Store<T>.list.Remove(instance);
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> english = new();

        public static string GetString(string token) => token != null && english.TryGetValue(token, out string text) ? text : token;
    }
}
