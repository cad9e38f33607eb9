/*
 * Gathers the characters' prefabs, defs and state types into static lists while the plugins set
 * up. A provider then copies those lists into one content pack when the game loads its content.
 * Only what has been added by the time LoadStaticContentAsync runs makes it into the pack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace JJBAMod.Modules
{
    // Collects everything the characters make; the content pack provider hands it to the game
    // when the game loads its content.
    public static class Content
    {
        /// <summary>
        /// These lists fill during plugin setup and are read once, by LoadStaticContentAsync.
        /// </summary>
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();
        internal static readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        private static void Add<T>(List<T> list, T item)
        {
            // Null items are dropped and an item already in the list isn't added again, so
            // registering twice is harmless.
            if (item != null && !list.Contains(item)) list.Add(item);
        }

        internal static void AddCharacterBodyPrefab(GameObject prefab) => Add(bodyPrefabs, prefab);
        internal static void AddMasterPrefab(GameObject prefab) => Add(masterPrefabs, prefab);
        internal static void AddSurvivorDef(SurvivorDef def) => Add(survivorDefs, def);
        internal static void AddUnlockableDef(UnlockableDef def) => Add(unlockableDefs, def);
        internal static void AddSkillDef(SkillDef def) => Add(skillDefs, def);
        internal static void AddSkillFamily(SkillFamily family) => Add(skillFamilies, family);

        public static void AddProjectilePrefab(GameObject prefab) => Add(projectilePrefabs, prefab);

        public static void AddEntityState(Type entityStateType) => Add(entityStates, entityStateType);

        /// <summary>
        /// Unlike the Add methods, this never checks for duplicates: each call makes and lists a
        /// new def, so a prefab passed twice is registered twice.
        /// </summary>
        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef def = new EffectDef(effectPrefab);
            effectDefs.Add(def);
            return def;
        }

        public static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            // Each call creates a new def for the event name, even if that name has been used
            // before.
            NetworkSoundEventDef def = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            def.eventName = eventName;
            networkSoundEventDefs.Add(def);
            return def;
        }
    }

    internal class ContentPacks : IContentPackProvider
    {
        private readonly ContentPack pack = new ContentPack();

        /// <summary>
        /// This is the same identifier the core plugin declares.
        /// </summary>
        public string identifier => "com.teltelix.JJBACore";

        /// <summary>
        /// The lists are turned into arrays at this moment, so anything added later is left out of
        /// the pack.
        /// </summary>
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            pack.identifier = identifier;
            pack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            pack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            pack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            pack.survivorDefs.Add(Content.survivorDefs.ToArray());
            pack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            pack.skillDefs.Add(Content.skillDefs.ToArray());
            pack.skillFamilies.Add(Content.skillFamilies.ToArray());
            pack.entityStateTypes.Add(Content.entityStates.ToArray());
            pack.effectDefs.Add(Content.effectDefs.ToArray());
            pack.networkSoundEventDefs.Add(Content.networkSoundEventDefs.ToArray());
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the pack built above into the game's output.
            ContentPack.Copy(pack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
