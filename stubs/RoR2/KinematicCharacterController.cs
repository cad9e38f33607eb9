// Stand-in for the KinematicCharacterController library: only the motor's ForceUnground that the game's CharacterMotor exposes.
using UnityEngine;

namespace KinematicCharacterController
{
    public class BaseCharacterController : MonoBehaviour
    {
        public KinematicCharacterMotor Motor = new KinematicCharacterMotor();
    }

    public class KinematicCharacterMotor
    {
        // Seconds left during which the ground may not catch the character.
        internal float ungroundTime;

        public void ForceUnground(float time = 0.1f)
        {
            ungroundTime = Mathf.Max(ungroundTime, time);
        }
    }
}
