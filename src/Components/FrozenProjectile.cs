using System.Collections.Generic;
using RoR2.Projectile;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.Components
{
    /// <summary>
    /// Holds a projectile still in stopped time: no motion, no ageing, no hits, until Release.
    /// Its presence marks the projectile as frozen, so it stays until released.
    /// </summary>
    public class FrozenProjectile : MonoBehaviour
    {
        private Rigidbody body;
        private Vector3 velocity;
        private bool wasKinematic;
        private ProjectileSimple simple;
        private bool simpleWasEnabled;
        // Impacts need an enabled collider, so switching the colliders off keeps it from hitting.
        // The controller stays enabled: disabling it would edit the tracker list being frozen from.
        private readonly List<Collider> colliders = new List<Collider>();

        // Runs as soon as it is added, so the projectile stops on the tick it is caught.
        private void Awake()
        {
            body = GetComponent<Rigidbody>();
            if (body)
            {
                velocity = body.velocity;
                wasKinematic = body.isKinematic;
                body.velocity = Vector3.zero;
                body.isKinematic = true;
            }
            simple = GetComponent<ProjectileSimple>();
            if (simple)
            {
                simpleWasEnabled = simple.enabled;
                simple.enabled = false;
            }
            foreach (var c in GetComponents<Collider>())
                if (c.enabled)
                {
                    c.enabled = false;
                    colliders.Add(c);
                }
        }

        private void FixedUpdate()
        {
            // A launch that lands after the freeze (a late Start) is kept for Release.
            if (body && body.velocity.sqrMagnitude > 0f)
            {
                velocity = body.velocity;
                body.velocity = Vector3.zero;
            }
        }

        public void Release()
        {
            if (body)
            {
                body.isKinematic = wasKinematic;
                body.velocity = velocity;
            }
            if (simple) simple.enabled = simpleWasEnabled;
            foreach (var c in colliders)
                if (c) c.enabled = true;
            colliders.Clear();
            Destroy(this);
        }
    }
}
