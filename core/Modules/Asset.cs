using System.Collections.Generic;
using System.IO;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace JJBAMod.Modules
{
    public static class Asset
    {
        private static readonly List<string> folders = new List<string>();
        private static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
        private static Shader hopooShader;

        // Folders are searched for bundles in the order they were added.
        public static void AddBundleFolder(string folder)
        {
            if (!string.IsNullOrEmpty(folder) && !folders.Contains(folder))
                folders.Add(folder);
        }

        // Loads the bundle from the first folder that has it. Bundles are cached by name, since
        // the engine refuses to load the same file twice; a missing bundle gives null.
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            if (bundles.TryGetValue(bundleName, out AssetBundle cached) && cached)
                return cached;
            foreach (string folder in folders)
            {
                string path = Path.Combine(folder, bundleName);
                if (!File.Exists(path)) continue;
                AssetBundle bundle = AssetBundle.LoadFromFile(path);
                if (!bundle) continue;
                bundles[bundleName] = bundle;
                return bundle;
            }
            Log.Warning($"asset bundle {bundleName} not found");
            return null;
        }

        public static GameObject LoadCrosshair(string crosshairName)
        {
            return LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
        }

        // A registered copy of a vanilla tracer, or null when the game has none by that name.
        public static GameObject CloneTracer(string vanillaTracerName, string newName)
        {
            GameObject vanilla = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/" + vanillaTracerName);
            if (!vanilla) return null;
            GameObject tracer = PrefabAPI.InstantiateClone(vanilla, newName, false);
            if (!tracer.GetComponent<EffectComponent>()) tracer.AddComponent<EffectComponent>();
            Content.CreateAndAddEffectDef(tracer);
            return tracer;
        }

        // A networked copy of a vanilla projectile; the caller registers it once it is set up.
        public static GameObject CloneProjectilePrefab(string vanillaProjectileName, string newName)
        {
            GameObject vanilla = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + vanillaProjectileName);
            if (!vanilla)
            {
                Log.Error($"no vanilla projectile {vanillaProjectileName}");
                return null;
            }
            return PrefabAPI.InstantiateClone(vanilla, newName, true);
        }

        // Turns a bundle object into a projectile ghost, the visible part of a projectile.
        public static GameObject CreateProjectileGhostPrefab(AssetBundle bundle, string ghostName)
        {
            GameObject ghost = bundle ? bundle.LoadAsset<GameObject>(ghostName) : null;
            if (!ghost) return null;
            if (!ghost.GetComponent<ProjectileGhostController>()) ghost.AddComponent<ProjectileGhostController>();
            if (!ghost.GetComponent<VFXAttributes>()) ghost.AddComponent<VFXAttributes>();
            ConvertAllRenderersToHopooShader(ghost);
            return ghost;
        }

        // Gives every material under the object the game's own lit shader.
        public static void ConvertAllRenderersToHopooShader(GameObject prefab)
        {
            if (!prefab) return;
            if (!hopooShader) hopooShader = Shader.Find("Hopoo Games/Deferred/Standard");
            if (!hopooShader) return;
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.sharedMaterials == null) continue;
                foreach (Material material in renderer.sharedMaterials)
                    if (material) material.shader = hopooShader;
            }
        }
    }
}
