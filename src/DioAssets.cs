/*
 * Loads Dio's models, textures, camera tracks and cutscene data from the asset bundle, reserves
 * two modded damage types, registers network hit sounds and builds the throwing knife projectile.
 * Everything is stored in public static fields that other code reads once Init has run. Init keeps
 * a handle to the bundle for CreateKnife. It creates the sound events before the knife because the
 * knife's hit sound refers to one of them.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using JJBAMod.Modules;
using JJBAMod.Survivors.Dio.Components;
using JJBAMod.Survivors.Dio.SkillStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Survivors.Dio
{
    public static class DioAssets
    {
        public static GameObject theWorldModel;
        public static GameObject knifeProjectilePrefab;
        public static GameObject roadRollerPrefab;
        public static TextAsset ultimateScene;
        public static Texture cutInTexture;
        public static Texture2D auraTexture;

        public static DamageAPI.ModdedDamageType vampireDamageType;
        public static DamageAPI.ModdedDamageType drainDamageType;

        public static NetworkSoundEventDef[] standPunchHitSoundEvents;
        public static NetworkSoundEventDef dioPunchHitSoundEvent;
        public static NetworkSoundEventDef knifeHitSoundEvent;
        public static NetworkSoundEventDef timeSkipHitSoundEvent;

        /// <summary>
        /// Kept from Init so CreateKnife can look up the knife ghost, so it must be set before
        /// CreateKnife runs.
        /// </summary>
        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;

            // Creates one network sound event per name in DioSounds.standPunchHits, three with the
            // current list, kept in the same index order as the names.
            standPunchHitSoundEvents = new NetworkSoundEventDef[DioSounds.standPunchHits.Length];
            for (int i = 0; i < standPunchHitSoundEvents.Length; i++)
            {
                standPunchHitSoundEvents[i] = Modules.Content.CreateAndAddNetworkSoundEventDef(DioSounds.standPunchHits[i]);
            }

            dioPunchHitSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef(DioSounds.dioPunchHit);
            knifeHitSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef(DioSounds.knifeHit);
            timeSkipHitSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef(DioSounds.timeSkipHit);

            theWorldModel = _assetBundle.LoadAsset<GameObject>("mdlTheWorld3");
            cutInTexture = _assetBundle.LoadAsset<Texture2D>("texDioCutIn");
            auraTexture = _assetBundle.LoadAsset<Texture2D>("texDioAura");

            // The time stop camera track is stored directly in the TheWorldTimeStop state's static
            // field rather than in this class.
            TheWorldTimeStop.track = Modules.Stands.StandCinematic.LoadTrack(_assetBundle.LoadAsset<TextAsset>("DioTimeStopCamera"));

            // Each call reserves a new damage type, so the two fields hold distinct values that
            // hits can carry to tell vampire and drain damage apart.
            vampireDamageType = DamageAPI.ReserveDamageType();
            drainDamageType = DamageAPI.ReserveDamageType();

            DioFX.Init();

            DioRoadRollerCutscene.track = Modules.Stands.StandCinematic.LoadTrack(_assetBundle.LoadAsset<TextAsset>("DioUltimateCamera"));
            ultimateScene = _assetBundle.LoadAsset<TextAsset>("DioUltimateScene");
            // The ultimate scene asset is kept in ultimateScene and also parsed into the
            // cutscene's static scene field.
            DioRoadRollerCutscene.scene = RoadRollerScene.Load(ultimateScene);

            // theWorldModel is converted without a null check, unlike the road roller below, so
            // the bundle must contain mdlTheWorld3.
            Modules.Asset.ConvertAllRenderersToHopooShader(theWorldModel);

            roadRollerPrefab = _assetBundle.LoadAsset<GameObject>("DioRoadRoller");
            if (roadRollerPrefab)
            {
                Modules.Asset.ConvertAllRenderersToHopooShader(roadRollerPrefab);
            }

            CreateKnife();
            // The knife is added to the content projectile list only if CreateKnife produced a
            // prefab.
            if (knifeProjectilePrefab)
            {
                Modules.Content.AddProjectilePrefab(knifeProjectilePrefab);
            }
        }

        private static void CreateKnife()
        {
            // Starts from a clone of the Commando grenade, then removes its explosion and, if
            // present, its start torque.
            knifeProjectilePrefab = Modules.Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "DioKnifeProjectile");

            UnityEngine.Object.DestroyImmediate(knifeProjectilePrefab.GetComponent<ProjectileImpactExplosion>());
            ApplyTorqueOnStart torque = knifeProjectilePrefab.GetComponent<ApplyTorqueOnStart>();
            if (torque)
            {
                UnityEngine.Object.DestroyImmediate(torque);
            }

            // A single-target impact replaces the grenade's explosion. The knife is removed on
            // world contact and plays knifeHitSoundEvent on enemies, which is why Init creates
            // that event first.
            ProjectileSingleTargetImpact singleTarget = knifeProjectilePrefab.AddComponent<ProjectileSingleTargetImpact>();
            singleTarget.destroyOnWorld = true;
            singleTarget.destroyWhenNotAlive = true;
            singleTarget.impactEffect = SharedEffects.punchHitImpactEffect;
            singleTarget.enemyHitSound = knifeHitSoundEvent;

            Rigidbody rigidbody = knifeProjectilePrefab.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                rigidbody.useGravity = false;
                rigidbody.freezeRotation = true;
                // With gravity off and rotation frozen, the knife keeps its heading. Continuous
                // dynamic collision keeps a small, fast body from passing through colliders
                // between physics steps.
                rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }

            SphereCollider collider = knifeProjectilePrefab.GetComponent<SphereCollider>();
            if (collider)
            {
                collider.radius = 0.2f;
            }

            ProjectileSimple simpleProjectile = knifeProjectilePrefab.GetComponent<ProjectileSimple>();
            if (!simpleProjectile)
            {
                simpleProjectile = knifeProjectilePrefab.AddComponent<ProjectileSimple>();
            }
            simpleProjectile.desiredForwardSpeed = DioStaticValues.knifeSpeed;
            simpleProjectile.updateAfterFiring = true;
            // At DioStaticValues.knifeSpeed of 110 and a 1.2 second lifetime, a knife covers about
            // 132 units before it expires.
            simpleProjectile.lifetime = 1.2f;

            knifeProjectilePrefab.AddComponent<TimeStopKnife>();
            knifeProjectilePrefab.AddComponent<KnifeCollisionGuard>();

            ProjectileController controller = knifeProjectilePrefab.GetComponent<ProjectileController>();
            // An empty start sound removes the grenade's launch sound from the clone.
            controller.startSound = "";
            controller.procCoefficient = 1f;

            // The ghost is built only when the bundle holds DioKnifeGhost. Otherwise the
            // controller keeps whatever ghost the clone already has.
            if (_assetBundle.LoadAsset<GameObject>("DioKnifeGhost") != null)
            {
                GameObject ghost = Modules.Asset.CreateProjectileGhostPrefab(_assetBundle, "DioKnifeGhost");
                if (ghost.transform.childCount > 0)
                {
                    // Only the first child is rotated, by DioStaticValues.knifeGhostRotation as
                    // Euler angles. The whole ghost is then scaled by 1.6 on every axis.
                    ghost.transform.GetChild(0).localRotation = Quaternion.Euler(DioStaticValues.knifeGhostRotation);
                }
                ghost.transform.localScale = Vector3.one * 1.6f;

                controller.ghostPrefab = ghost;
            }
        }
    }
}
