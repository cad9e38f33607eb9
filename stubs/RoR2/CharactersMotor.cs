// Stand-in for the game's CharacterMotor: velocity, walking toward moveDirection, gravity, landing on the flat ground (y = 0), snapping to it and fall damage.
using System;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public class CharacterMotor : BaseCharacterController
    {
        public const float groundAcceleration = 80f;
        public const float airAcceleration = 30f;
        public const float safeFallSpeed = 38f;
        private const float groundTolerance = 0.001f;
        // A body that was on the ground is snapped back down to it from up to this height, as the kinematic motor's
        // ground probing does (say after a teleport to a spot just above the floor).
        private const float groundSnapDistance = 0.5f;

        public Vector3 velocity;
        public Vector3 moveDirection;
        public float mass = 100f;
        public bool isGrounded { get; private set; }

        private void Awake()
        {
            Motor = new KinematicCharacterMotor();
        }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            velocity += force * (1f / mass);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Motor.ungroundTime = Mathf.Max(0f, Motor.ungroundTime - dt);
            CharacterBody body = GetComponent<CharacterBody>();

            // Horizontal velocity approaches moveDirection * moveSpeed.
            Vector3 target = moveDirection * (body ? body.moveSpeed : 7f);
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 toTarget = new Vector3(target.x, 0f, target.z) - flat;
            float step = (isGrounded ? groundAcceleration : airAcceleration) * dt;
            float distance = (float)Math.Sqrt(toTarget.sqrMagnitude);
            flat = distance <= step ? flat + toTarget : flat + toTarget * (step / distance);
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (!isGrounded) velocity += Physics.gravity * dt;

            transform.position += velocity * dt;

            float foot = body ? body.footPosition.y : transform.position.y;
            bool wasGrounded = isGrounded;
            isGrounded = (foot <= groundTolerance || wasGrounded && foot <= groundSnapDistance) && velocity.y <= 0f && Motor.ungroundTime <= 0f;
            if (!isGrounded) return;

            if (foot < 0f || foot > groundTolerance) transform.position += new Vector3(0f, -foot, 0f);
            float landingSpeed = -velocity.y;
            velocity.y = 0f;
            if (wasGrounded || landingSpeed <= safeFallSpeed || !body || (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return;
            HealthComponent health = body.healthComponent;
            if (health)
                health.TakeDamage(new DamageInfo
                {
                    damage = health.fullHealth * (landingSpeed - safeFallSpeed) / 60f,
                    position = body.footPosition,
                    procCoefficient = 0f,
                    damageType = DamageType.NonLethal | DamageType.FallDamage,
                });
        }
    }
}
