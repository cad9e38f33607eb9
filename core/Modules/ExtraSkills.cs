/*
 * Binds the three extra keys from the config when the core plugin wakes. A component on each body
 * keeps that body's extra skill slots. Every frame, for player-controlled bodies only, it checks
 * each key and fires its slot. AddStandSpecial creates the slot and records it on that component.
 */
using BepInEx.Configuration;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace JJBAMod.Modules
{
    // Skill slots beyond the game's four: the stand special, the ultimate and the heat attack,
    // each fired by a key of its own.
    public static class ExtraSkills
    {
        /// <summary>
        /// These stay null until BindKeys runs, which is why Key takes a fallback.
        /// </summary>
        internal static ConfigEntry<KeyCode> standSpecialKey, ultimateKey, heatAttackKey;

        internal static void BindKeys(ConfigFile config)
        {
            standSpecialKey = config.Bind("Keys", "Stand Special", KeyCode.F, "Key that uses the stand special skill.");
            ultimateKey = config.Bind("Keys", "Ultimate", KeyCode.V, "Key that uses the ultimate skill.");
            heatAttackKey = config.Bind("Keys", "Heat Attack", KeyCode.G, "Key that uses the heat attack.");
        }

        /// <summary>
        /// Falls back to the given key when the config was never bound. The fallbacks passed in
        /// Update match the config defaults.
        /// </summary>
        internal static KeyCode Key(ConfigEntry<KeyCode> entry, KeyCode fallback) => entry != null ? entry.Value : fallback;

        // The stand special slot, with the skill as its family's first choice.
        public static GenericSkill AddStandSpecial(GameObject bodyPrefab, SkillDef firstSkill)
        {
            GenericSkill skill = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "StandSpecial", "StandSpecial");
            Skills.AddSkillToFamily(skill.skillFamily, firstSkill);
            // The slot is stored on the body's ExtraSkillSlots component, which is added if the
            // body has none yet.
            Slots(bodyPrefab).standSpecial = skill;
            return skill;
        }

        public static ExtraSkillSlots Slots(GameObject bodyPrefab)
        {
            ExtraSkillSlots slots = bodyPrefab.GetComponent<ExtraSkillSlots>();
            // An existing component is reused, so every slot on a body ends up on one component.
            return slots ? slots : bodyPrefab.AddComponent<ExtraSkillSlots>();
        }
    }

    // The body's extra slots; `skill` is the ultimate.
    public class ExtraSkillSlots : MonoBehaviour
    {
        public GenericSkill standSpecial;
        public GenericSkill skill;
        public GenericSkill heatAttack;

        private CharacterBody body;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void Update()
        {
            // Bodies without a player, such as AI-driven ones, never fire these slots from here.
            if (!body || !body.isPlayerControlled) return;
            Fire(standSpecial, ExtraSkills.Key(ExtraSkills.standSpecialKey, KeyCode.F));
            Fire(skill, ExtraSkills.Key(ExtraSkills.ultimateKey, KeyCode.V));
            Fire(heatAttack, ExtraSkills.Key(ExtraSkills.heatAttackKey, KeyCode.G));
        }

        private static void Fire(GenericSkill slot, KeyCode key)
        {
            // GetKeyDown is true only on the frame the key goes down, so holding the key fires the
            // slot once. An empty slot is skipped.
            if (slot && Input.GetKeyDown(key)) slot.ExecuteIfReady();
        }
    }
}
