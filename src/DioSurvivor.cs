/*
 * Builds the Dio survivor from an asset bundle. Initialize loads the bundle and stops early when
 * the model prefab is missing; otherwise the base setup runs. InitializeCharacter runs the states,
 * tokens and assets setup first, then builds the entity state machines, skills, skin and AI
 * master, and last calls AdditionalBodySetup, which adds the stand, tracking, aura and sound
 * components to the body prefab. Skills bind to state machines by the names "Body", "Weapon" and
 * "Weapon2", so those machines have to exist for the skills to run. A static damage hook,
 * subscribed only once, turns hits that carry Dio's vampire or drain damage types into healing and
 * stand gauge.
 */
using BepInEx.Configuration;
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Characters;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using JJBAMod.Survivors.Dio.SkillStates;
using R2API;
using RoR2;
using RoR2.Skills;
using RoR2.WwiseUtils;
using System.Collections.Generic;
using UnityEngine;

namespace JJBAMod.Survivors.Dio
{
    /// <summary>
    /// Dio Brando.
    /// </summary>
    public class DioSurvivor : SurvivorBase<DioSurvivor>
    {
        /// <summary>
        /// Prefix for every language token this survivor builds, such as DIO_PREFIX + "NAME" for
        /// the body name.
        /// </summary>
        public const string DIO_PREFIX = "TELTELIX_DIO_";
        /// <summary>
        /// AdditionalBodySetup multiplies the model and display transforms by this value, so it
        /// compounds with whatever scale the prefab already has. A model at scale 1.0 ends at 1.34.
        /// </summary>
        public const float modelScale = 1.34f;

        public override string assetBundleName => "jjbadio";
        public override string bodyName => "TeltelixDioBody";
        public override string masterName => "TeltelixDioMonsterMaster";
        public override string modelPrefabName => "mdlDio";
        public override string displayPrefabName => "DioDisplay";
        public override string survivorTokenPrefix => DIO_PREFIX;

        /// <summary>
        /// True only when a bundle was loaded and it contains the model prefab. The check goes
        /// through Unity's overloaded bool, so a missing or destroyed bundle counts as false and
        /// Initialize skips Dio instead of building him.
        /// </summary>
        public bool Available => assetBundle && assetBundle.Contains(modelPrefabName);

        /// <summary>
        /// The expression body builds a new BodyInfo on every read. Each access therefore calls
        /// Icon, LoadCrosshair and LegacyResourcesAPI.Load again.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = DIO_PREFIX + "NAME",
            subtitleNameToken = DIO_PREFIX + "SUBTITLE",

            characterPortrait = Icon<Texture>("texDioIcon", "texHenryIcon"),
            bodyColor = new Color(0.95f, 0.78f, 0.25f),

            sortPosition = 104,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 110f,
            healthRegen = 1.5f,
            armor = 0f,

            moveSpeed = 7.5f,

            jumpCount = 1,

            cameraParamsVerticalOffset = 1.7f,
            cameraParamsDepth = -12f,
        };

        /// <summary>
        /// Builds one renderer entry for each ChildLocator child whose name begins with "Mesh", in
        /// locator order, and fills in only the child name. With no model object or no ChildLocator
        /// it returns an empty array.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos
        {
            get
            {
                ChildLocator childLocator = characterModelObject ? characterModelObject.GetComponent<ChildLocator>() : null;
                if (!childLocator)
                    return new CustomRendererInfo[0];

                List<CustomRendererInfo> rendererInfos = new List<CustomRendererInfo>();
                foreach (ChildLocator.NameTransformPair t in childLocator.transformPairs)
                {
                    // The StartsWith check is case-sensitive, so a child named "mesh_Body" is left
                    // out.
                    if (t.name.StartsWith("Mesh"))
                        rendererInfos.Add(new CustomRendererInfo { childName = t.name });
                }

                return rendererInfos.ToArray();
            }
        }

        public override UnlockableDef characterUnlockableDef => null;
        public override ItemDisplaysBase itemDisplays => null;

        public override AssetBundle assetBundle { get; protected set; }
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        /// <summary>
        /// Loads the named asset. When that asset is missing (Unity null), it loads the fallback
        /// name instead, and if both are absent the result is null. It reads assetBundle, so it
        /// works only after Initialize has loaded the bundle.
        /// </summary>
        private T Icon<T>(string name, string fallback) where T : Object
        {
            T image = assetBundle.LoadAsset<T>(name);
            return image ? image : assetBundle.LoadAsset<T>(fallback);
        }

        public override void Initialize()
        {
            // The bundle has to be loaded before Available is checked and before anything calls
            // Icon.
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            // When the model is missing, base.Initialize never runs, so no body, skills or damage
            // hook are created for Dio.
            if (!Available)
            {
                Log.Warning("the asset bundle has no dio in it yet, skipping him (rebuild it with Tools/build_bundle.sh)");
                return;
            }
            base.Initialize();
        }

        public override void InitializeCharacter()
        {
            // Base setup runs first because every later step reads bodyPrefab,
            // characterModelObject or prefabCharacterModel.
            base.InitializeCharacter();

            DioStates.Init();
            DioTokens.Init();
            // DioAssets must be initialized before AdditionalBodySetup, which takes the stand
            // model from DioAssets.theWorldModel. It must also come before any hit uses the
            // vampire or drain damage types.
            DioAssets.Init(assetBundle);

            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            // Runs last because it scales the model and adds components to the finished body
            // prefab.
            AdditionalBodySetup();
        }

        private void AdditionalBodySetup()
        {
            // Scales multiply, so running this setup twice would leave the model at 1.34 × 1.34 ≈
            // 1.80.
            characterModelObject.transform.localScale *= modelScale;
            // The display prefab is optional. A missing one is skipped rather than dereferenced.
            if (displayPrefab) displayPrefab.transform.localScale *= modelScale;

            // "SwordGroup" is the name VampireStrike sets as hitboxGroupName, which is how the
            // melee state finds this hit box.
            Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", "SwordHitbox");

            // AkGameObj is added only when the body lacks one, so the object never ends up with
            // two. TimeStop, StandTracker and DioAura below are added without such a check.
            if (!bodyPrefab.GetComponent<AkGameObj>())
                bodyPrefab.AddComponent<AkGameObj>();

            bodyPrefab.AddComponent<TimeStop>();

            Stands.AddStandUser(bodyPrefab, bodyName, new StandDefinition
            {
                standNameToken = DIO_PREFIX + "STAND_NAME",
                color = new Color(1f, 0.82f, 0.25f),
                standModelPrefab = DioAssets.theWorldModel,
                modelScale = 1.29f,
                actionModelScale = 1.5f,
                standOffset = new Vector3(0.7f, 0f, -1f),
                standoffFromTarget = 1.3f,
                hitboxCenter = new Vector3(0f, 0f, 1.2f),
                hitboxSize = new Vector3(3.3f, 3.3f, 3.5f),
                maxGauge = 130f,
            });

            // The tracker's reach is tied to DioStaticValues.punchLockOnRange rather than to a
            // literal.
            bodyPrefab.AddComponent<StandTracker>().maxTrackingDistance = DioStaticValues.punchLockOnRange;

            bodyPrefab.AddComponent<DioAura>();

            // The flag is static, so the handler is subscribed once per process even if body setup
            // runs again. Without the flag, each run would add another subscription and heal
            // several times per hit.
            if (!hooked)
            {
                hooked = true;
                GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            }

            // Both prefabs get a SoundbankLoader with the shared vanilla soundbank list. A null
            // displayPrefab fails the Unity null check and is skipped.
            foreach (GameObject g in new GameObject[] { bodyPrefab, displayPrefab })
            {
                if (!g) continue;
                g.AddComponent<SoundbankLoader>().soundbankStrings = SharedEffects.vanillaSoundbanks;
            }
        }

        private static bool hooked;

        /// <summary>
        /// Runs for every damage event the server reports, not only Dio's. Hits without either
        /// modded type fall through with no effect, and a hit tagged with both types gets both
        /// heals.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            DamageInfo info = report.damageInfo;
            CharacterBody attacker = report.attackerBody;
            // Leaves when there is no damage info, no attacker body, or no health component to
            // heal.
            if (info == null || !attacker || !attacker.healthComponent) return;

            // vampire hits steal a little health
            if (info.HasModdedDamageType(DioAssets.vampireDamageType))
            {
                // Healing scales with the damage actually dealt: 40 damage with a fraction of 0.25
                // heals 10. The final true marks it as non-regeneration healing.
                attacker.healthComponent.Heal(report.damageDealt * DioStaticValues.vampireHealFraction, default, true);
            }

            // drain hits heal more and feed the stand
            if (info.HasModdedDamageType(DioAssets.drainDamageType))
            {
                attacker.healthComponent.Heal(report.damageDealt * DioStaticValues.drainHealFraction, default, true);
                // A body without a StandUser still gets the heal; only the gauge restore is
                // skipped.
                StandUser user = attacker.GetComponent<StandUser>();
                if (user) user.Restore(DioStaticValues.drainStandRestore);
            }
        }

        /// <summary>
        /// Clears the prefab's machines, then adds "Body" as the main one (GenericCharacterMain,
        /// entered through SpawnTeleporterState) plus "Weapon" and "Weapon2". The primary runs on
        /// "Weapon", while the secondary, special and time stop run on "Weapon2", so punches can
        /// overlap them. Skills on "Body" replace the main movement state while they are active.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            Prefabs.ClearEntityStateMachines(bodyPrefab);
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(GenericCharacterMain), typeof(SpawnTeleporterState));
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
        }

        public override void InitializeSkills()
        {
            // Existing GenericSkills are removed first so that only the families built below
            // remain on the prefab.
            Skills.ClearGenericSkills(bodyPrefab);

            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = DIO_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = DIO_PREFIX + "PASSIVE_DESCRIPTION",
                keywordToken = "KEYWORD_JJBA_STAND",
                icon = Icon<Sprite>("texDioPassive", "texPassiveIcon"),
            };

            // Primary: the stand's punches, or vampire strikes that heal
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            SteppedSkillDef punchSkill = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo(
                "DioTheWorld",
                DIO_PREFIX + "PRIMARY_PUNCH_NAME",
                DIO_PREFIX + "PRIMARY_PUNCH_DESCRIPTION",
                Icon<Sprite>("texDioPrimary", "texPrimaryIcon"),
                new SerializableEntityStateType(typeof(TheWorldPunch)),
                "Weapon",
                true));
            // Three steps give swingIndex values 0, 1 and 2, which VampireStrike uses to alternate
            // muzzles and to shout on the third swing. A press within the 0.5 s grace continues
            // the combo; a later press restarts at step 0.
            punchSkill.stepCount = 3;
            punchSkill.stepGraceDuration = 0.5f;

            SteppedSkillDef vampireSkill = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo(
                "DioVampireStrikes",
                DIO_PREFIX + "PRIMARY_VAMPIRE_NAME",
                DIO_PREFIX + "PRIMARY_VAMPIRE_DESCRIPTION",
                Icon<Sprite>("texDioPrimaryVampire", "texPrimaryIcon"),
                new SerializableEntityStateType(typeof(VampireStrike)),
                "Weapon",
                true));
            vampireSkill.stepCount = 3;
            vampireSkill.stepGraceDuration = 0.5f;

            Skills.AddPrimarySkills(bodyPrefab, punchSkill, vampireSkill);

            // Secondary: Dio throws knives, or fires his eyes
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            // Two charges, one restored every 3.5 s. Because mustKeyPress is false, holding the
            // key throws again whenever a charge is ready.
            SkillDef knifeSkill = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "DioKnifeThrow",
                skillNameToken = DIO_PREFIX + "SECONDARY_KNIVES_NAME",
                skillDescriptionToken = DIO_PREFIX + "SECONDARY_KNIVES_DESCRIPTION",
                skillIcon = Icon<Sprite>("texDioSecondary", "texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(KnifeThrow)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 3.5f,
                baseMaxStock = 2,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                fullRestockOnAssign = true,
                mustKeyPress = false,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            // Has a single charge on its own cooldown and shares the "Weapon2" machine with the
            // knives, so it cannot run at the same moment as the rush, finisher or time stop.
            SkillDef eyesSkill = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "DioStingyEyes",
                skillNameToken = DIO_PREFIX + "SECONDARY_EYES_NAME",
                skillDescriptionToken = DIO_PREFIX + "SECONDARY_EYES_DESCRIPTION",
                skillIcon = Icon<Sprite>("texDioSecondaryFan", "texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(StingyEyes)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = DioStaticValues.stingyEyesCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                mustKeyPress = false,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });

            Skills.AddSecondarySkills(bodyPrefab, knifeSkill, eyesSkill);

            // Utility: a time skip or stepping behind the target, both paid from the stand gauge
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
            // SkillDefInfo has no stand cost field, so each StandSkillDef gets standCost assigned
            // right after it is created.
            StandSkillDef timeSkipSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioTimeSkip",
                skillNameToken = DIO_PREFIX + "UTILITY_TIMESKIP_NAME",
                skillDescriptionToken = DIO_PREFIX + "UTILITY_TIMESKIP_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDioUtility", "texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(TimeSkip)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = DioStaticValues.timeSkipCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                isCombatSkill = true,
            });
            timeSkipSkill.standCost = DioStaticValues.timeSkipStandCost;

            StandSkillDef behindYouSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioBehindYou",
                skillNameToken = DIO_PREFIX + "UTILITY_BEHIND_NAME",
                skillDescriptionToken = DIO_PREFIX + "UTILITY_BEHIND_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND", "KEYWORD_STUNNING" },
                skillIcon = Icon<Sprite>("texDioUtilityStep", "texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(BehindYou)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = DioStaticValues.behindYouCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                isCombatSkill = true,
            });
            behindYouSkill.standCost = DioStaticValues.behindYouStandCost;

            Skills.AddUtilitySkills(bodyPrefab, timeSkipSkill, behindYouSkill);

            // Special: the MUDA rush or the MUDA finisher
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);
            // The rush keeps a literal 9 s cooldown, while every other stand skill here takes its
            // cooldown from DioStaticValues.
            StandSkillDef mudaRushSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioMudaRush",
                skillNameToken = DIO_PREFIX + "SPECIAL_RUSH_NAME",
                skillDescriptionToken = DIO_PREFIX + "SPECIAL_RUSH_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDioSpecial", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(MudaRush)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 9f,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });
            mudaRushSkill.standCost = DioStaticValues.rushStandCost;

            StandSkillDef mudaFinisherSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioMudaFinisher",
                skillNameToken = DIO_PREFIX + "SPECIAL_MUDA_NAME",
                skillDescriptionToken = DIO_PREFIX + "SPECIAL_MUDA_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDioSpecialMuda", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(MudaFinisher)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = DioStaticValues.mudaCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });
            mudaFinisherSkill.standCost = DioStaticValues.mudaStandCost;

            Skills.AddSpecialSkills(bodyPrefab, mudaRushSkill, mudaFinisherSkill);

            // Stand special: blood drain or vaporization freezing
            StandSkillDef drainSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioBloodDrain",
                skillNameToken = DIO_PREFIX + "STANDSPECIAL_DRAIN_NAME",
                skillDescriptionToken = DIO_PREFIX + "STANDSPECIAL_DRAIN_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDioDrain", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(DioBloodDrain)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = DioStaticValues.drainCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });
            // Drain, freezing, the time stop, the dive and the road roller all set mustKeyPress,
            // so holding the key does not fire them again once they recharge.
            drainSkill.standCost = DioStaticValues.drainStandCost;

            StandSkillDef freezingSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioVaporizationFreezing",
                skillNameToken = DIO_PREFIX + "STANDSPECIAL_FREEZE_NAME",
                skillDescriptionToken = DIO_PREFIX + "STANDSPECIAL_FREEZE_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND", "KEYWORD_FREEZING" },
                skillIcon = Icon<Sprite>("texDioWall", "texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(VaporizationFreezing)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = DioStaticValues.freezeCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });
            freezingSkill.standCost = DioStaticValues.freezeStandCost;

            // AddStandSpecial creates the stand-special slot with drain in it and returns its
            // GenericSkill. Freezing is then added to that slot's family as the alternative.
            var standSpecialSlot = ExtraSkills.AddStandSpecial(bodyPrefab, drainSkill);
            Skills.AddSkillToFamily(standSpecialSlot.skillFamily, freezingSkill);

            // Ultimate: THE WORLD stops time
            StandSkillDef timeStopSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioTimeStop",
                skillNameToken = DIO_PREFIX + "ULTIMATE_TIMESTOP_NAME",
                skillDescriptionToken = DIO_PREFIX + "ULTIMATE_TIMESTOP_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDioUltimate", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(TheWorldUltimate)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = DioStaticValues.timeStopCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });
            timeStopSkill.standCost = DioStaticValues.timeStopStandCost;

            // The ultimate family is a separate GenericSkill that ExtraSkills learns about through
            // Slots(bodyPrefab).skill below.
            GenericSkill ultimateFamily = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "TheWorld", "Ultimate");
            Skills.AddSkillToFamily(ultimateFamily.skillFamily, timeStopSkill);

            // Ultimate alternative: the dive
            StandSkillDef wryyyDiveSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioWryyyDive",
                skillNameToken = DIO_PREFIX + "ULTIMATE_DIVE_NAME",
                skillDescriptionToken = DIO_PREFIX + "ULTIMATE_DIVE_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND", "KEYWORD_STUNNING" },
                skillIcon = Icon<Sprite>("texDioQuickStop", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(WryyyDive)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = DioStaticValues.diveCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });
            wryyyDiveSkill.standCost = DioStaticValues.diveStandCost;

            // The dive joins the same family as the time stop, which makes it the selectable
            // alternative for that slot.
            Skills.AddSkillToFamily(ultimateFamily.skillFamily, wryyyDiveSkill);

            ExtraSkills.Slots(bodyPrefab).skill = ultimateFamily;

            // Heat attack: the road roller
            StandSkillDef heatAttackSkill = Skills.CreateSkillDef<StandSkillDef>(new SkillDefInfo
            {
                skillName = "DioRoadRoller",
                skillNameToken = DIO_PREFIX + "HEAT_NAME",
                skillDescriptionToken = DIO_PREFIX + "HEAT_DESCRIPTION",
                keywordTokens = new[] { "KEYWORD_JJBA_STAND" },
                skillIcon = Icon<Sprite>("texDioHeat", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(DioHeatAttack)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = DioStaticValues.heatCooldown,
                baseMaxStock = 1,
                fullRestockOnAssign = true,
                mustKeyPress = true,
                isCombatSkill = true,
                cancelSprintingOnActivation = true,
            });
            heatAttackSkill.standCost = DioStaticValues.heatStandCost;

            // The heat attack gets its own single-skill family, recorded on ExtraSkills under
            // heatAttack the same way the ultimate is.
            GenericSkill heatFamily = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "HeatAttack", "HeatAttack");
            Skills.AddSkillToFamily(heatFamily.skillFamily, heatAttackSkill);
            ExtraSkills.Slots(bodyPrefab).heatAttack = heatFamily;
        }

        public override void InitializeSkins()
        {
            // Adds the controller to the model's game object with a single default skin. The skin
            // is built from the model's existing base renderer infos, so it shows the model as
            // authored.
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();

            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN",
                Icon<Sprite>("texDioSkin", "texMainSkin"),
                prefabCharacterModel.baseRendererInfos,
                prefabCharacterModel.gameObject);

            skinController.skins = new[] { defaultSkin };
        }

        public override void InitializeCharacterMaster()
        {
            // The AI master is built by DioAI under masterName.
            DioAI.Init(bodyPrefab, masterName);
        }
    }
}
