// Stand-in for R2API's PrefabAPI, LanguageAPI and the compatibility/networking names the plugin imports.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        // A quiet copy of the hierarchy that stays an asset: no lifecycle calls until it is instantiated.
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // registerNetwork is ignored, while R2API registers the clone as a network prefab when
            // it is true.
            var map = new Dictionary<UnityEngine.Object, UnityEngine.Object>();
            GameObject clone = Cloner.CopyTree(g, map);
            Cloner.CopyFields(map);
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class LanguageAPI
    {
        /// <summary>
        /// Sets English only; R2API's two-argument Add serves every language.
        /// </summary>
        public static void Add(string key, string value) => RoR2.Language.english[key] = value;
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }

        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod,
            VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        {
            CompatibilityLevel = compatibility;
            VersionStrictness = versionStrictness;
        }
    }
}

namespace R2API.Networking
{
    public static class NetworkingAPI { }
}

namespace R2API.Networking.Interfaces
{
    public interface INetMessage
    {
        void OnReceived();
    }
}
