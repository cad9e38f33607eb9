using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.Components
{
    /// <summary>
    /// A knife thrown while its own side has time stopped flies knifeHangDistance, then hangs in
    /// the air (no motion, no ageing, no hits) until time moves again, and flies on from there.
    /// Runs after the projectile scripts, so its velocity is the one the physics step uses.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public class TimeStopKnife : MonoBehaviour
    {
        private Rigidbody body;
        private ProjectileSimple simple;
        private Collider hitCollider;
        private TeamFilter teamFilter;
        private Vector3 start;
        private Vector3 flight;
        private bool thrownInStop, shortened, hanging;

        private bool Stopped => TimeStop.Active && (!teamFilter || TimeStop.movingTeams.Contains(teamFilter.teamIndex));

        private void Start()
        {
            body = GetComponent<Rigidbody>();
            simple = GetComponent<ProjectileSimple>();
            hitCollider = GetComponent<SphereCollider>();
            teamFilter = GetComponent<TeamFilter>();
            start = transform.position;
            thrownInStop = Stopped;
        }

        private void FixedUpdate()
        {
            if (!body) return;
            if (hanging)
            {
                if (Stopped) body.velocity = Vector3.zero;
                else Resume();
                return;
            }
            // Time moved again before it got there: it simply flies on.
            if (!thrownInStop || !Stopped) return;

            if (!shortened) flight = body.velocity;
            float left = DioStaticValues.knifeHangDistance - (transform.position - start).magnitude;
            if (left <= 0.01f)
            {
                Hang();
                return;
            }
            // The last step is cut short so the knife stops exactly at the hang distance.
            Vector3 step = body.velocity * Time.fixedDeltaTime;
            if (step.sqrMagnitude > left * left)
            {
                body.velocity = step.normalized * (left / Time.fixedDeltaTime);
                shortened = true;
            }
        }

        private void Hang()
        {
            hanging = true;
            body.velocity = Vector3.zero;
            if (simple) simple.enabled = false;
            if (hitCollider) hitCollider.enabled = false;
        }

        private void Resume()
        {
            hanging = thrownInStop = false;
            body.velocity = flight;
            if (simple) simple.enabled = true;
            if (hitCollider) hitCollider.enabled = true;
        }
    }
}
