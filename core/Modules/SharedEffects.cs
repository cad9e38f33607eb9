using R2API;
using RoR2;
using UnityEngine;

namespace JJBAMod.Modules
{
    // Effects and sound banks every JJBA character shares, made from the game's own.
    public static class SharedEffects
    {
        public static GameObject punchSwingEffect;
        public static GameObject punchHitImpactEffect;

        // Vanilla banks holding the borrowed sounds, loaded by each character's body and display.
        public static string[] vanillaSoundbanks = { "char_Bandit2", "char_Loader", "char_Merc" };

        internal static void Init()
        {
            punchSwingEffect = CloneEffect("Prefabs/Effects/HandSlamTrail", "JJBAPunchSwingEffect");
            punchHitImpactEffect = CloneEffect("Prefabs/Effects/OmniEffect/OmniImpactVFXLoader", "JJBAPunchHitImpactEffect");
        }

        private static GameObject CloneEffect(string path, string name)
        {
            GameObject vanilla = LegacyResourcesAPI.Load<GameObject>(path);
            if (!vanilla) return null;
            GameObject effect = PrefabAPI.InstantiateClone(vanilla, name, false);
            if (!effect.GetComponent<EffectComponent>()) effect.AddComponent<EffectComponent>();
            Content.CreateAndAddEffectDef(effect);
            return effect;
        }
    }
}
