/*
 * Builds the parts of a character. It clones a vanilla body, swaps in the bundle model and fills
 * in stats, camera and a main hurt box. It then sets up the model's renderers, a display prefab,
 * hit box groups and a master with the AI kept. It rebuilds the state machines and registers the
 * survivor. ClearEntityStateMachines is meant to run before the Add calls, which append each new
 * machine to the network, death and hurt lists.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using JJBAMod.Modules.Characters;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace JJBAMod.Modules
{
    public class CustomRendererInfo
    {
        // The ChildLocator child whose renderer becomes one of the model's renderers.
        public string childName;
    }

    public static class Prefabs
    {
        // Clones the vanilla body, swaps its model for an instance of the bundle's model and
        // sets it up from the body info. The model sits under the body's ModelBase.
        internal static GameObject CreateBodyPrefab(GameObject modelAsset, string modelName, BodyInfo info, out GameObject model)
        {
            // The vanilla body gives all the components the game expects, and the clone is
            // networked.
            GameObject vanilla = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            GameObject body = PrefabAPI.InstantiateClone(vanilla, info.bodyName, true);

            ModelLocator modelLocator = body.GetComponent<ModelLocator>();
            Transform modelBase = modelLocator.modelBaseTransform ? modelLocator.modelBaseTransform : body.transform.Find("ModelBase");
            // The vanilla model is destroyed so that the new one is the only model under the base.
            if (modelLocator.modelTransform) UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            // Models stand on their origin, so the base sits at the feet of the body's capsule.
            CapsuleCollider capsule = body.GetComponent<CapsuleCollider>();
            // For example, a capsule 2 high puts the base at -1, the capsule's bottom. With no
            // capsule, the base goes to -1.
            modelBase.localPosition = new Vector3(0f, capsule ? -capsule.height / 2f : -1f, 0f);

            model = UnityEngine.Object.Instantiate(modelAsset, modelBase);
            model.name = modelName;
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBase;
            Asset.ConvertAllRenderersToHopooShader(model);

            CharacterBody characterBody = body.GetComponent<CharacterBody>();
            characterBody.baseNameToken = info.bodyNameToken;
            characterBody.subtitleNameToken = info.subtitleNameToken;
            characterBody.portraitIcon = info.characterPortrait;
            characterBody.bodyColor = info.bodyColor;
            characterBody.defaultCrosshairPrefab = info.crosshair;
            characterBody.preferredPodPrefab = info.podPrefab;
            characterBody.baseMaxHealth = info.maxHealth;
            // Health per level is 30% of the base, so 110 health gains 33 per level.
            characterBody.levelMaxHealth = info.maxHealth * 0.3f;
            characterBody.baseRegen = info.healthRegen;
            characterBody.baseArmor = info.armor;
            characterBody.baseMoveSpeed = info.moveSpeed;
            characterBody.baseJumpCount = info.jumpCount;
            // Damage per level is 20% of the cloned body's base damage, so a base of 12 gains 2.4
            // per level.
            characterBody.levelDamage = characterBody.baseDamage * 0.2f;

            CameraTargetParams cameraTarget = body.GetComponent<CameraTargetParams>();
            if (!cameraTarget) cameraTarget = body.AddComponent<CameraTargetParams>();
            CharacterCameraParams cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraParams.pivotVerticalOffset = info.cameraParamsVerticalOffset;
            // The camera sits straight behind the pivot at the given depth, so a depth of -10 puts
            // it 10 units back.
            cameraParams.idealLocalCameraPos = new Vector3(0f, 0f, info.cameraParamsDepth);
            cameraTarget.cameraParams = cameraParams;

            SetupHurtBoxes(body, model);
            return body;
        }

        // One main hurt box around the body's centre, the box every attack aims at.
        private static void SetupHurtBoxes(GameObject body, GameObject model)
        {
            // The hurt box is parented to the model but placed at the body's origin, the capsule's
            // centre, rather than at the model's feet.
            GameObject hurtBoxObject = new GameObject("MainHurtbox");
            hurtBoxObject.transform.SetParent(model.transform, false);
            hurtBoxObject.transform.position = body.transform.position;
            // The layer is the one used for precise entity hits, so attacks can find the box.
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;

            CapsuleCollider capsule = hurtBoxObject.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            // This capsule is 1 wide and 2 tall.
            capsule.height = 2f;

            HurtBoxGroup group = model.GetComponent<HurtBoxGroup>();
            if (!group) group = model.AddComponent<HurtBoxGroup>();
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = body.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = true;
            hurtBox.indexInGroup = 0;
            // The group's list is replaced, so any hurt boxes it already had are dropped. This box
            // is its only entry and its main box.
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
        }

        // The model's CharacterModel, with a renderer info for each named child renderer.
        internal static CharacterModel SetupCharacterModel(GameObject body, GameObject model, CustomRendererInfo[] rendererInfos)
        {
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            if (!characterModel) characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = body.GetComponent<CharacterBody>();

            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            List<CharacterModel.RendererInfo> infos = new List<CharacterModel.RendererInfo>();
            // A null array counts as empty. Names that lead to no renderer are warned about and
            // skipped, so the model keeps working with fewer renderers.
            foreach (CustomRendererInfo info in rendererInfos ?? new CustomRendererInfo[0])
            {
                Transform child = childLocator ? childLocator.FindChild(info.childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Warning($"{model.name} has no renderer {info.childName}");
                    continue;
                }
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = renderer.sharedMaterial,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                });
            }
            // These replace any renderer infos the model already had.
            characterModel.baseRendererInfos = infos.ToArray();
            return characterModel;
        }

        internal static GameObject CreateDisplayPrefab(AssetBundle bundle, string displayName)
        {
            GameObject asset = bundle ? bundle.LoadAsset<GameObject>(displayName) : null;
            // Gives null if the bundle or the asset is missing, like CreateProjectileGhostPrefab.
            if (!asset) return null;
            GameObject display = PrefabAPI.InstantiateClone(asset, displayName, false);
            Asset.ConvertAllRenderersToHopooShader(display);
            return display;
        }

        // The survivor def, registered with the body it offers.
        internal static SurvivorDef RegisterNewSurvivor(GameObject body, GameObject display, Color color, string tokenPrefix, UnlockableDef unlockable, float sortPosition)
        {
            SurvivorDef def = ScriptableObject.CreateInstance<SurvivorDef>();
            def.bodyPrefab = body;
            def.displayPrefab = display;
            def.primaryColor = color;
            def.cachedName = body.name;
            def.unlockableDef = unlockable;
            def.desiredSortPosition = sortPosition;
            // The tokens are the prefix plus fixed suffixes, so "PREFIX_" gives "PREFIX_NAME",
            // "PREFIX_DESCRIPTION" and so on. Their text is registered elsewhere.
            def.displayNameToken = tokenPrefix + "NAME";
            def.descriptionToken = tokenPrefix + "DESCRIPTION";
            def.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            def.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";

            Content.AddCharacterBodyPrefab(body);
            Content.AddSurvivorDef(def);
            // Survivors without an unlockable register only the body and the def.
            if (unlockable) Content.AddUnlockableDef(unlockable);
            return def;
        }

        // A HitBoxGroup on the model whose one hit box is the named ChildLocator child.
        public static HitBoxGroup SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, string hitboxChildName)
        {
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();
            Transform child = childLocator ? childLocator.FindChild(hitboxChildName) : null;
            if (!child)
            {
                Log.Error($"{modelPrefab.name} has no hitbox child {hitboxChildName}");
                return null;
            }
            HitBox hitBox = child.GetComponent<HitBox>();
            // A hit box already on the child is reused.
            if (!hitBox) hitBox = child.gameObject.AddComponent<HitBox>();

            // Each call adds a new group, even when the model already has one with the same name.
            HitBoxGroup group = modelPrefab.AddComponent<HitBoxGroup>();
            group.groupName = hitBoxGroupName;
            group.hitBoxes = new[] { hitBox };
            return group;
        }

        // Removes every state machine, and the references the network, death and hurt
        // components kept to them.
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
                UnityEngine.Object.DestroyImmediate(machine);

            NetworkStateMachine network = bodyPrefab.GetComponent<NetworkStateMachine>();
            // The arrays are emptied rather than nulled, so the Append calls below can start from
            // them.
            if (network) network.stateMachines = new EntityStateMachine[0];

            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death)
            {
                death.deathStateMachine = null;
                death.idleStateMachine = new EntityStateMachine[0];
            }

            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt)
            {
                hurt.targetStateMachine = null;
                hurt.idleStateMachine = new EntityStateMachine[0];
            }
        }

        // The machine that moves the body: the one death and hurt states are put on.
        public static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = NewMachine(bodyPrefab, machineName, mainStateType, initialStateType);

            CharacterDeathBehavior death = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (death) death.deathStateMachine = machine;
            SetStateOnHurt hurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.targetStateMachine = machine;
            return machine;
        }

        // An extra machine, idle unless told otherwise, reset when the body dies or is stunned.
        public static EntityStateMachine AddEntityStateMachine(GameObject prefab, string machineName, Type mainStateType = null, Type initialStateType = null)
        {
            // A null main state falls back to Idle. The initial state falls back to the main
            // state, then Idle, so passing only a main state makes the machine start in that
            // state.
            EntityStateMachine machine = NewMachine(prefab, machineName, mainStateType ?? typeof(Idle), initialStateType ?? mainStateType ?? typeof(Idle));

            CharacterDeathBehavior death = prefab.GetComponent<CharacterDeathBehavior>();
            // Added to the idle lists rather than made the target, so death and stun send this
            // machine to idle while the main machine takes the death or hurt state.
            if (death) death.idleStateMachine = Append(death.idleStateMachine, machine);
            SetStateOnHurt hurt = prefab.GetComponent<SetStateOnHurt>();
            if (hurt) hurt.idleStateMachine = Append(hurt.idleStateMachine, machine);
            return machine;
        }

        private static EntityStateMachine NewMachine(GameObject prefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = prefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);

            NetworkStateMachine network = prefab.GetComponent<NetworkStateMachine>();
            // Every machine is added to the network list so that its states are synced.
            if (network) network.stateMachines = Append(network.stateMachines, machine);
            return machine;
        }

        private static T[] Append<T>(T[] array, T item)
        {
            // Copies the array with the item at the end; a null array counts as empty.
            List<T> list = new List<T>(array ?? new T[0]) { item };
            return list.ToArray();
        }

        // A registered monster master for the body, with the AI kept and its skill drivers
        // removed so the caller's drivers are the only ones.
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            // The vanilla master gives the AI components, and the clone is networked.
            GameObject vanilla = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster");
            GameObject master = PrefabAPI.InstantiateClone(vanilla, masterName, true);
            master.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            // Each skill driver is destroyed right away, so drivers the caller adds next are the
            // only ones the AI sees.
            foreach (AISkillDriver driver in master.GetComponents<AISkillDriver>())
                UnityEngine.Object.DestroyImmediate(driver);
            Content.AddMasterPrefab(master);
            return master;
        }
    }
}
