// Stand-in for RoR2's effects (EffectManager and the effect components): effects are recorded, sounds posted to Wwise, nothing drawn.
using System;
using System.Collections.Generic;
using RoR2.Audio;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color color = Color.white;
        public GameObject rootObject;
    }

    public class EffectDef
    {
        public GameObject prefab;
        public string prefabName => prefab ? prefab.name : null;

        public EffectDef() { }
        public EffectDef(GameObject prefab) => this.prefab = prefab;
    }

    public static class EffectManager
    {
        // Every effect spawned: the prefab's name and where.
        public static readonly List<(string name, Vector3 position)> spawned = new();
        public static event Action<string, Vector3> onEffectSpawned;

        /// <summary>
        /// This only records the name and origin and raises onEffectSpawned; nothing is
        /// instantiated or sent. The game creates the effect prefab and, with transmit, sends it to
        /// clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            Vector3 at = effectData != null ? effectData.origin : Vector3.zero;
            spawned.Add((effectPrefab.name, at));
            onEffectSpawned?.Invoke(effectPrefab.name, at);
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = Util.QuaternionSafeLookRotation(normal) }, transmit);

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (obj) SpawnEffect(effectPrefab, new EffectData { origin = obj.transform.position, rootObject = obj }, transmit);
        }

        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit)
        {
            string eventName = NetworkSoundEventCatalog.GetEventNameFromNetworkSoundEventIndex(soundEventIndex);
            if (!string.IsNullOrEmpty(eventName)) AkSoundEngine.PostEvent(eventName, null);
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale, parentToReferencedTransform, positionAtReferencedTransform;
        public string soundName;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class ShakeEmitter : MonoBehaviour
    {
        /// <summary>
        /// The body is empty here, so no camera shake happens, unlike the game.
        /// </summary>
        public static void CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale) { }
    }
}
