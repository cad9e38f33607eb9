/*
 * Builds a survivor from its bundle: a subclass supplies the names, stats in BodyInfo, renderers,
 * unlockable and item displays, and SurvivorBase turns them into registered prefabs. Initialize
 * has to run first, because it sets the static instance and the bundle that InitializeCharacter
 * reads. Each built piece is stored in the subclass's settable properties, so later steps use the
 * body and model made by earlier ones. The four abstract Initialize* hooks are never called from
 * this class.
 */
using RoR2;
using UnityEngine;

namespace JJBAMod.Modules.Characters
{
    // The numbers and names a survivor's body is set up with.
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;
        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        /// <summary>
        /// Passed to RegisterNewSurvivor along with bodyColor when the survivor def is made.
        /// </summary>
        public float sortPosition = 100f;
        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public float moveSpeed = 7f;
        public int jumpCount = 1;

        public float cameraParamsVerticalOffset = 1.37f;
        public float cameraParamsDepth = -10f;
    }

    // Places the game's items on a survivor's model.
    public abstract class ItemDisplaysBase
    {
        public abstract void SetItemDisplays(CharacterModel characterModel);
    }

    // A survivor built from its asset bundle: a body cloned from the game's, the bundle's model
    // in it, a display prefab and a survivor def, all registered with the game.
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>, new()
    {
        /// <summary>
        /// Holds the last object whose Initialize ran. Each closed SurvivorBase&lt;T&gt; has its
        /// own static, so each survivor class keeps its instance under its own type.
        /// </summary>
        public static T instance { get; private set; }

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        public virtual void Initialize()
        {
            instance = this as T;
            // A bundle the subclass has already set is kept. Otherwise it is loaded by name, and a
            // missing bundle stays null.
            if (!assetBundle) assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        // Builds the model, body, character model, item displays, display and survivor def, in
        // that order. The Initialize* hooks are left to the survivor.
        public virtual void InitializeCharacter()
        {
            // A null bundle ends up here too, so a missing bundle and a missing model both stop
            // the build before any prefab is made.
            GameObject modelAsset = assetBundle ? assetBundle.LoadAsset<GameObject>(modelPrefabName) : null;
            if (!modelAsset)
            {
                Log.Error($"{assetBundleName} has no model {modelPrefabName}");
                return;
            }

            // Read once, so the body, colour and sort position all come from the same BodyInfo.
            BodyInfo info = bodyInfo;
            bodyPrefab = Prefabs.CreateBodyPrefab(modelAsset, modelPrefabName, info, out GameObject model);
            characterModelObject = model;
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, characterModelObject, customRendererInfos);

            ItemDisplaysBase displays = itemDisplays;
            // A survivor whose itemDisplays is null skips this step, and its model gets no item
            // displays.
            if (displays != null) displays.SetItemDisplays(prefabCharacterModel);

            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle, displayPrefabName);
            Prefabs.RegisterNewSurvivor(bodyPrefab, displayPrefab, info.bodyColor, survivorTokenPrefix, characterUnlockableDef, info.sortPosition);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }
}
