/*
 * Builds the skill and skin assets of a character body prefab. ClearGenericSkills empties the
 * body's slots, CreateGenericSkillWithSkillFamily adds a slot with a new, registered, empty family
 * and binds it in the SkillLocator, CreateSkillDef turns a SkillDefInfo into a registered
 * SkillDef, and the Add*Skills methods append those defs to the family of a slot. A slot must be
 * created before skills are added to it, because AddSkills finds the family through the locator.
 * Skins builds a SkinDef whose name token is taken from the body's own token.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace JJBAMod.Modules
{
    /// <summary>
    /// Settings for one SkillDef; the defaults describe a cooldown skill with one charge, a
    /// one-second recharge, Skill interrupt priority, run on the "Weapon" state machine.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        /// <summary>
        /// An empty array rather than null, so a def built from these defaults gets an empty
        /// keyword list.
        /// </summary>
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Skill;

        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool fullRestockOnAssign = true;
        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool cancelSprintingOnActivation = true;

        /// <summary>
        /// Keeps every field default, for callers that set the fields one by one.
        /// </summary>
        public SkillDefInfo() { }

        // A typical primary: no cooldown and no stock to spend, so it fires for as long as the
        // button is held; agile ones can be used while sprinting.
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            interruptPriority = InterruptPriority.Any;
            baseRechargeInterval = 0f;
            requiredStock = 0;
            stockToConsume = 0;
            cancelSprintingOnActivation = !agile;
            // Replaces the empty default, so only agile primaries carry the keyword.
            if (agile) keywordTokens = new[] { "KEYWORD_AGILE" };
        }
    }

    public static class Skills
    {
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // DestroyImmediate removes the components at once rather than at the end of the frame.
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                UnityEngine.Object.DestroyImmediate(skill);
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            // The locator's slots are cleared too, so they do not keep pointing at the removed
            // components.
            if (locator) locator.primary = locator.secondary = locator.utility = locator.special = null;
        }

        // A skill slot with an empty family, bound to the locator's slot of that kind.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot slot)
        {
            // The slot's name serves as both the skill name and the family name:
            // SkillSlot.Secondary on a body named "Body" gives a skill named "Secondary" and a
            // family "BodySecondaryFamily". The body must have a SkillLocator.
            GenericSkill skill = CreateGenericSkillWithSkillFamily(bodyPrefab, slot.ToString(), slot.ToString());
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            // A slot other than the four, such as None, is created but bound to no slot of the
            // locator.
            switch (slot)
            {
                case SkillSlot.Primary: locator.primary = skill; break;
                case SkillSlot.Secondary: locator.secondary = skill; break;
                case SkillSlot.Utility: locator.utility = skill; break;
                case SkillSlot.Special: locator.special = skill; break;
            }
            return skill;
        }

        // A skill slot with an empty family, outside the four slots of the locator.
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, string genericSkillName, string familyName)
        {
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            skill.skillName = genericSkillName;

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // The body name is part of the family name, so two bodies using the same slot name get
            // different families.
            family.name = bodyPrefab.name + familyName + "Family";
            family.variants = new SkillFamily.Variant[0];
            // Set through the backing field, since the family is assigned on the prefab before any
            // body exists.
            skill._skillFamily = family;
            // Registered with the content pack so the family is known to the game's catalogs.
            Content.AddSkillFamily(family);
            return skill;
        }

        /// <summary>
        /// The plain overload, for skills that need no SkillDef subclass.
        /// </summary>
        public static SkillDef CreateSkillDef(SkillDefInfo info) => CreateSkillDef<SkillDef>(info);

        // A registered skill def of type T carrying every value of the info.
        public static T CreateSkillDef<T>(SkillDefInfo info) where T : SkillDef
        {
            // CreateInstance<T> lets a caller get a subclass with its own extra fields, filled the
            // same way.
            T def = ScriptableObject.CreateInstance<T>();
            def.name = info.skillName;
            def.skillName = info.skillName;
            def.skillNameToken = info.skillNameToken;
            def.skillDescriptionToken = info.skillDescriptionToken;
            // The info's array itself is assigned, not a copy, so defs built from one info share
            // it.
            def.keywordTokens = info.keywordTokens;
            def.icon = info.skillIcon;
            def.activationState = info.activationState;
            def.activationStateMachineName = info.activationStateMachineName;
            def.interruptPriority = info.interruptPriority;
            def.baseRechargeInterval = info.baseRechargeInterval;
            def.baseMaxStock = info.baseMaxStock;
            def.rechargeStock = info.rechargeStock;
            def.requiredStock = info.requiredStock;
            def.stockToConsume = info.stockToConsume;
            def.fullRestockOnAssign = info.fullRestockOnAssign;
            def.mustKeyPress = info.mustKeyPress;
            def.isCombatSkill = info.isCombatSkill;
            def.cancelSprintingOnActivation = info.cancelSprintingOnActivation;
            // Registered here, so every def made through this method is in the content pack.
            Content.AddSkillDef(def);
            return def;
        }

        public static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkills(bodyPrefab, SkillSlot.Primary, skillDefs);
        public static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkills(bodyPrefab, SkillSlot.Secondary, skillDefs);
        public static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkills(bodyPrefab, SkillSlot.Utility, skillDefs);
        public static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs) => AddSkills(bodyPrefab, SkillSlot.Special, skillDefs);

        private static void AddSkills(GameObject bodyPrefab, SkillSlot slot, SkillDef[] skillDefs)
        {
            // GetSkill returns the slot bound by CreateGenericSkillWithSkillFamily; the defs go
            // in, in the order given.
            GenericSkill skill = bodyPrefab.GetComponent<SkillLocator>().GetSkill(slot);
            foreach (SkillDef def in skillDefs)
                AddSkillToFamily(skill.skillFamily, def);
        }

        // Appends the skill as the family's next variant; the first one is the default.
        public static void AddSkillToFamily(SkillFamily skillFamily, SkillDef skillDef)
        {
            // A null variants array is treated as empty; a new list is built because the array
            // cannot grow in place.
            var variants = new List<SkillFamily.Variant>(skillFamily.variants ?? new SkillFamily.Variant[0]);
            variants.Add(new SkillFamily.Variant { skillDef = skillDef, viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null) });
            // A family of two variants becomes three, the new def at index 2.
            skillFamily.variants = variants.ToArray();
        }
    }

    /// <summary>
    /// Builds skins whose name tokens follow the body's naming.
    /// </summary>
    public static class Skins
    {
        // The skin's name token follows the body's tokens: a body named by PREFIX_NAME gets
        // PREFIX_{skinName}_NAME.
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] rendererInfos, GameObject root)
        {
            // With no root or no CharacterModel the prefix stays empty and the token is just
            // skinName + "_NAME".
            CharacterModel model = root ? root.GetComponent<CharacterModel>() : null;
            string bodyToken = model && model.body ? model.body.baseNameToken : null;
            // Strips the trailing four letters "NAME": "ABC_NAME" gives "ABC_", so skin "RED"
            // becomes "ABC_RED_NAME". A token not ending in NAME gives no prefix.
            string prefix = bodyToken != null && bodyToken.EndsWith("NAME") ? bodyToken.Substring(0, bodyToken.Length - 4) : "";

            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = skinName;
            skin.nameToken = prefix + skinName + "_NAME";
            skin.icon = skinIcon;
            skin.rootObject = root;
            // The array is cloned, so later changes to the caller's array do not reach the skin.
            skin.rendererInfos = (CharacterModel.RendererInfo[])(rendererInfos ?? new CharacterModel.RendererInfo[0]).Clone();
            return skin;
        }
    }
}
