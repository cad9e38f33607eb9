// Stand-in for RoR2's LegacyResourcesAPI: plain copies of the few game prefabs loaded by path, built on first use.
using System.Collections.Generic;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, Object> cache = new();

        public static T Load<T>(string path) where T : Object
        {
            if (!cache.TryGetValue(path, out Object asset)) cache[path] = asset = Build(path);
            return asset as T;
        }

        private static GameObject Build(string path)
        {
            switch (path)
            {
                case "Prefabs/CharacterBodies/CommandoBody": return Commando();
                case "Prefabs/CharacterMasters/CommandoMonsterMaster": return Master();
                case "Prefabs/Projectiles/CommandoGrenadeProjectile": return Grenade();
                case "Prefabs/Projectiles/FMJ": return Fmj();
                case "Prefabs/NetworkedObjects/SurvivorPod": return Root("SurvivorPod");
                case "Prefabs/Crosshair/StandardCrosshair": return Root("StandardCrosshair");
            }
            if (!path.StartsWith("Prefabs/Effects/")) return null;
            // Any path under Prefabs/Effects/ gives a bare object named after the last path
            // segment, with an EffectComponent and VFXAttributes but no visuals. The game loads
            // its own effect prefabs instead.
            GameObject effect = Root(path.Substring(path.LastIndexOf('/') + 1));
            effect.AddComponent<EffectComponent>();
            effect.AddComponent<VFXAttributes>();
            return effect;
        }

        // An asset root: components added to it get no lifecycle calls.
        private static GameObject Root(string name) => Object.MarkAsset(new GameObject(name));

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static EntityStateMachine Machine(GameObject root, string name, System.Type main, System.Type initial)
        {
            var machine = root.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.mainStateType = new SerializableEntityStateType(main);
            machine.initialStateType = new SerializableEntityStateType(initial);
            return machine;
        }

        private static GameObject Commando()
        {
            GameObject root = Root("CommandoBody");
            var body = root.AddComponent<CharacterBody>();
            body.baseNameToken = "COMMANDO_BODY_NAME";
            var health = root.AddComponent<HealthComponent>();
            root.AddComponent<TeamComponent>();
            root.AddComponent<CharacterMotor>();
            var direction = root.AddComponent<CharacterDirection>();
            root.AddComponent<InputBankTest>();
            root.AddComponent<SkillLocator>();
            var locator = root.AddComponent<ModelLocator>();
            var onHurt = root.AddComponent<SetStateOnHurt>();
            var death = root.AddComponent<CharacterDeathBehavior>();
            var network = root.AddComponent<NetworkStateMachine>();
            var capsule = root.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 2f;
            root.AddComponent<Rigidbody>().isKinematic = true;
            EntityStateMachine bodyMachine = Machine(root, "Body", typeof(GenericCharacterMain), typeof(SpawnTeleporterState));
            EntityStateMachine weapon = Machine(root, "Weapon", typeof(Idle), typeof(Idle));
            network.stateMachines = new[] { bodyMachine, weapon };
            onHurt.targetStateMachine = bodyMachine;
            onHurt.idleStateMachine = new[] { weapon };
            onHurt.canBeStunned = onHurt.canBeFrozen = true;
            death.deathStateMachine = bodyMachine;
            death.idleStateMachine = new[] { weapon };
            death.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));

            GameObject modelBase = Child(root, "ModelBase"), model = Child(modelBase, "mdlCommando");
            model.AddComponent<CharacterModel>().body = body;
            model.AddComponent<ChildLocator>();
            var group = model.AddComponent<HurtBoxGroup>();
            GameObject hurtBoxObject = Child(model, "MainHurtbox");
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            var hurtCapsule = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCapsule.radius = 0.5f;
            hurtCapsule.height = 2f;
            var hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = true;
            hurtBox.indexInGroup = 0;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = modelBase.transform;
            direction.targetTransform = modelBase.transform;
            return root;
        }

        private static GameObject Master()
        {
            GameObject root = Root("CommandoMonsterMaster");
            root.AddComponent<CharacterMaster>().bodyPrefab = Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            root.AddComponent<BaseAI>();
            var shoot = root.AddComponent<AISkillDriver>();
            shoot.customName = "FireFMJ";
            shoot.skillSlot = SkillSlot.Primary;
            shoot.requireSkillReady = true;
            shoot.maxDistance = 40f;
            shoot.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            root.AddComponent<AISkillDriver>().customName = "Chase";
            return root;
        }

        private static GameObject Grenade()
        {
            GameObject root = Root("CommandoGrenadeProjectile");
            root.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            var controller = root.AddComponent<ProjectileController>();
            controller.startSound = "Play_commando_M2_grenade_throw";
            GameObject ghost = Root("CommandoGrenadeGhost");
            ghost.AddComponent<ProjectileGhostController>();
            controller.ghostPrefab = ghost;
            // ProjectileImpactExplosion is empty in this stub, so this grenade never explodes; it
            // flies until ProjectileSimple's lifetime ends. In the game it explodes.
            root.AddComponent<ProjectileImpactExplosion>();
            root.AddComponent<ApplyTorqueOnStart>();
            root.AddComponent<Rigidbody>();
            root.AddComponent<SphereCollider>().radius = 0.5f;
            root.AddComponent<ProjectileSimple>().desiredForwardSpeed = 40f;
            root.AddComponent<ProjectileDamage>();
            root.AddComponent<TeamFilter>();
            return root;
        }

        // A straight, gravity-free shot that hits the first enemy.
        private static GameObject Fmj()
        {
            GameObject root = Root("FMJ");
            root.AddComponent<ProjectileController>();
            var simple = root.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 60f;
            simple.updateAfterFiring = true;
            root.AddComponent<ProjectileSingleTargetImpact>().destroyOnWorld = true;
            root.AddComponent<ProjectileDamage>();
            root.AddComponent<TeamFilter>();
            root.AddComponent<Rigidbody>().useGravity = false;
            root.AddComponent<SphereCollider>().radius = 0.3f;
            return root;
        }
    }
}
