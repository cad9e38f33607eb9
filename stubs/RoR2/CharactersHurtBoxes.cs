// Stand-in for the game's hurt boxes (HurtBox, HurtBoxGroup, HurtBoxReference and its network read/write).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public short indexInGroup;

        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex => healthComponent ? TeamComponent.GetObjectTeam(healthComponent.gameObject) : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        private int _hurtBoxesDeactivatorCounter;

        // While above zero, the group's hurt boxes are switched off (their objects inactive).
        public int hurtBoxesDeactivatorCounter
        {
            get => _hurtBoxesDeactivatorCounter;
            set
            {
                bool wasActive = _hurtBoxesDeactivatorCounter <= 0;
                _hurtBoxesDeactivatorCounter = value;
                bool active = value <= 0;
                if (active == wasActive || hurtBoxes == null) return;
                foreach (HurtBox hurtBox in hurtBoxes)
                    if (hurtBox && hurtBox.gameObject != gameObject) hurtBox.gameObject.SetActive(active);
            }
        }
    }

    public struct HurtBoxReference
    {
        public GameObject rootObject;
        public byte hurtBoxIndexPlusOne;

        public static HurtBoxReference FromHurtBox(HurtBox hurtBox)
        {
            if (!hurtBox) return default;
            return new HurtBoxReference
            {
                rootObject = hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : null,
                hurtBoxIndexPlusOne = (byte)(hurtBox.indexInGroup + 1),
            };
        }

        public HurtBox ResolveHurtBox()
        {
            if (!rootObject || hurtBoxIndexPlusOne == 0) return null;
            ModelLocator modelLocator = rootObject.GetComponent<ModelLocator>();
            HurtBoxGroup group = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
            int index = hurtBoxIndexPlusOne - 1;
            return group && group.hurtBoxes != null && index < group.hurtBoxes.Length ? group.hurtBoxes[index] : null;
        }
    }

    public static class NetworkExtensions
    {
        /// <summary>
        /// This stub writes the object's local instance ID, which the reader can only resolve
        /// within the same process, whereas the game writes the object's network identity.
        /// </summary>
        public static void Write(this NetworkWriter writer, HurtBoxReference value)
        {
            writer.Write(value.rootObject ? value.rootObject.GetInstanceID() : 0);
            writer.Write(value.hurtBoxIndexPlusOne);
        }

        public static HurtBoxReference ReadHurtBoxReference(this NetworkReader reader)
        {
            int id = reader.ReadInt32();
            byte index = reader.ReadByte();
            return new HurtBoxReference
            {
                rootObject = id != 0 ? UnityEngine.Object.FindObjectFromInstanceID(id) as GameObject : null,
                hurtBoxIndexPlusOne = index,
            };
        }
    }
}
