using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio.Components
{
    /// <summary>
    /// Forced on bodies caught in stopped time: holds them completely still, animation included,
    /// for duration seconds, then returns them to their main state.
    /// </summary>
    public class TimeStoppedState : EntityState
    {
        public float duration = 1f;

        private Vector3 heldPosition;
        private Animator animator;
        private float animatorSpeed;

        public override void OnEnter()
        {
            base.OnEnter();
            heldPosition = transform.position;
            animator = GetModelAnimator();
            if (animator)
            {
                animatorSpeed = animator.speed;
                animator.speed = 0f;
            }
            Hold();
        }

        /// <summary>
        /// Keeps the body held for at least seconds from now; never shortens the hold.
        /// </summary>
        public void HoldFor(float seconds)
        {
            duration = Mathf.Max(duration, fixedAge + seconds);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        // Hits and gravity may have moved it since the last tick; the position is pinned as well.
        private void Hold()
        {
            if (characterMotor)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.moveDirection = Vector3.zero;
            }
            if (characterDirection) characterDirection.moveVector = Vector3.zero;
            if (rigidbody && !rigidbody.isKinematic) rigidbody.velocity = Vector3.zero;
            transform.position = heldPosition;
        }

        public override void OnExit()
        {
            if (animator) animator.speed = animatorSpeed;
            base.OnExit();
        }

        // A freeze takes over from the hold, as it would from a frozen body; stuns and pain do not.
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(duration);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            duration = reader.ReadSingle();
        }
    }
}
