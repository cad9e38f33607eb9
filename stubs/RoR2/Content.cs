// Stand-in for RoR2's content loading (providers, content packs, catalogs) and the content definitions it lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public abstract class ContentLoadArgs
    {
        /// <summary>
        /// Progress reports are dropped in this stub, whereas the game passes them on to its
        /// loading progress.
        /// </summary>
        public void ReportProgress(float fraction) { }
    }

    public class LoadStaticContentAsyncArgs : ContentLoadArgs { }
    public class FinalizeAsyncArgs : ContentLoadArgs { }
    public class GetContentPackAsyncArgs : ContentLoadArgs
    {
        public ContentPack output = new();
    }

    internal interface IAssetCollection
    {
        void CopyFrom(object other);
    }

    public class NamedAssetCollection<T> : IEnumerable<T>, IAssetCollection
    {
        private readonly List<T> items = new();
        public int Length => items.Count;
        public T this[int i] => items[i];
        public void Add(T[] assets) => items.AddRange(assets);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        void IAssetCollection.CopyFrom(object other)
        {
            items.Clear();
            items.AddRange((NamedAssetCollection<T>)other);
        }
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new(),
            masterPrefabs = new(), projectilePrefabs = new();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new();
        public readonly NamedAssetCollection<Type> entityStateTypes = new();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            foreach (var field in typeof(ContentPack).GetFields())
                if (field.GetValue(dest) is IAssetCollection collection) collection.CopyFrom(field.GetValue(src));
        }
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;

        private static readonly List<ContentPack> packs = new();
        private static T[] All<T>(Func<ContentPack, NamedAssetCollection<T>> pick) => packs.SelectMany(pick).ToArray();

        public static GameObject[] bodyPrefabs => All(p => p.bodyPrefabs);
        public static GameObject[] masterPrefabs => All(p => p.masterPrefabs);
        public static GameObject[] projectilePrefabs => All(p => p.projectilePrefabs);
        public static EffectDef[] effectDefs => All(p => p.effectDefs);
        public static SurvivorDef[] survivorDefs => All(p => p.survivorDefs);
        public static SkillDef[] skillDefs => All(p => p.skillDefs);
        public static SkillFamily[] skillFamilies => All(p => p.skillFamilies);
        public static Type[] entityStateTypes => All(p => p.entityStateTypes);
        public static NetworkSoundEventDef[] networkSoundEventDefs => All(p => p.networkSoundEventDefs);
        public static BuffDef[] buffDefs => All(p => p.buffDefs);
        public static UnlockableDef[] unlockableDefs => All(p => p.unlockableDefs);

        // Host hook: collects the providers, runs their three steps to the end and fills the catalogs.
        public static void LoadContentPacks()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            packs.Clear();
            var vanilla = new ContentPack { identifier = "RoR2.BaseContent" };
            vanilla.bodyPrefabs.Add(new[] { LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody") });
            vanilla.masterPrefabs.Add(new[] { LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster") });
            vanilla.projectilePrefabs.Add(new[] { "CommandoGrenadeProjectile", "FMJ" }.Select(n => LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/" + n)).ToArray());
            vanilla.buffDefs.Add(new[] { RoR2Content.Buffs.HiddenInvincibility, RoR2Content.Buffs.ArmorBoost });
            packs.Add(vanilla);
            foreach (var provider in providers) Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (var provider in providers)
            {
                var args = new GetContentPackAsyncArgs();
                Run(provider.GenerateContentPackAsync(args));
                packs.Add(args.output);
            }
            foreach (var provider in providers) Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            NetworkSoundEventCatalog.SetDefs(networkSoundEventDefs);
        }

        /// <summary>
        /// Each step sequence is driven to its end within one call, recursing into yielded
        /// enumerators, and any other yielded value is skipped rather than awaited, whereas the
        /// game steps these coroutines over several frames.
        /// </summary>
        private static void Run(IEnumerator steps)
        {
            while (steps != null && steps.MoveNext())
                if (steps.Current is IEnumerator inner) Run(inner);
        }
    }
}

namespace RoR2
{
    public static class BodyCatalog
    {
        public static GameObject[] bodyPrefabs => ContentManager.bodyPrefabs;
        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(b => b && b.name == bodyName);
    }

    public static class MasterCatalog
    {
        public static GameObject FindMasterPrefab(string name) => ContentManager.masterPrefabs.FirstOrDefault(m => m && m.name == name);
    }

    public static class SurvivorCatalog
    {
        public static IEnumerable<SurvivorDef> allSurvivorDefs => ContentManager.survivorDefs.OrderBy(s => s.desiredSortPosition);
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab == body);
    }

    public static class SkillCatalog
    {
        public static IEnumerable<SkillDef> allSkillDefs => ContentManager.skillDefs;
        public static IEnumerable<SkillFamily> allSkillFamilies => ContentManager.skillFamilies;
    }

    public static class EntityStateCatalog
    {
        // -1 when the state type was not registered.
        public static int GetStateIndex(Type stateType) => Array.IndexOf(ContentManager.entityStateTypes, stateType);
    }

    public static class EffectCatalog
    {
        public static int FindEffectIndexFromPrefab(GameObject prefab) => Array.FindIndex(ContentManager.effectDefs, d => d.prefab == prefab);
    }

    public static class ProjectileCatalog
    {
        public static int FindProjectileIndex(string name) => Array.FindIndex(ContentManager.projectilePrefabs, p => p && p.name == name);
    }

    public static class NetworkSoundEventCatalog
    {
        private static NetworkSoundEventDef[] defs = new NetworkSoundEventDef[0];

        internal static void SetDefs(NetworkSoundEventDef[] all)
        {
            defs = all;
            for (int i = 0; i < all.Length; i++) all[i].index = (NetworkSoundEventIndex)i;
        }

        public static string GetEventNameFromNetworkSoundEventIndex(NetworkSoundEventIndex index) =>
            index >= 0 && (int)index < defs.Length ? defs[(int)index].eventName : null;
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
        public uint akId;
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public UnlockableDef unlockableDef;
        public float desiredSortPosition;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }

    public class ItemDisplayRuleSet : ScriptableObject { }

    public class CharacterCameraParams : ScriptableObject
    {
        public float pivotVerticalOffset;
        public Vector3 idealLocalCameraPos;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }
}

namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex { Invalid = -1 }
}

namespace RoR2.WwiseUtils
{
    public class SoundbankLoader : MonoBehaviour
    {
        public string[] soundbankStrings;
    }
}
