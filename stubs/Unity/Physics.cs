// Stand-in for UnityEngine's physics (flat ground y = 0 on layer 11, colliders, rigidbodies), Input, Debug and Application.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        internal const int GroundLayer = 11;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // A sphere swept against the ground plane; like Unity, a sphere already touching it at the start does not hit it.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Only the ground plane at y = 0 is tested, and the trigger option is ignored. Scene
            // colliders are never hit and hitInfo.collider stays null, whereas Unity casts against
            // every collider.
            hitInfo = default;
            Vector3 d = direction.normalized;
            float height = origin.y - radius;
            if ((layerMask & (1 << GroundLayer)) == 0 || height < 0f || d.y >= 0f) return false;
            float distance = height / -d.y;
            if (distance > maxDistance) return false;
            Vector3 centre = origin + d * distance;
            hitInfo = new RaycastHit { point = new Vector3(centre.x, 0f, centre.z), normal = Vector3.up, distance = distance };
            return true;
        }

        /// <summary>
        /// Moves non-kinematic bodies by their velocity, with gravity as the only force. There are
        /// no collisions, so bodies fall through the ground, and mass and freezeRotation have no
        /// effect, unlike Unity's simulation.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (GameObject g in Engine.gameObjects.ToArray())
                if (g.IsLive)
                    foreach (Rigidbody rb in g.components.OfType<Rigidbody>())
                    {
                        if (rb.isKinematic) continue;
                        if (rb.useGravity) rb.velocity += gravity * dt;
                        g.transform.position += rb.velocity * dt;
                    }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float mass { get; set; } = 1f;
    }

    public enum KeyCode
    {
        None = 0, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), current = new HashSet<KeyCode>();

        // Host hook: the key is down (and just pressed) during the next Engine.Tick only.
        public static void PressKey(KeyCode key) => pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => current.Contains(key);
        /// <summary>
        /// Gives the same answer as GetKeyDown: a key counts as held only during the one tick after
        /// PressKey, whereas Unity's GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => current.Contains(key);

        internal static void BeginFrame()
        {
            current = pressed;
            pressed = new HashSet<KeyCode>();
        }

        internal static void EndFrame() => current.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }
}
