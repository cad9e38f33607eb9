using JJBAMod.Modules;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.Components
{
    /// <summary>
    /// Plays the frames of a sprite sheet (columns x rows, read left to right, top to bottom) on
    /// a quad of world size, tinted by color. The fields are filled after AddComponent, so the
    /// renderer is made in Start; color may change every frame and is applied each frame.
    /// </summary>
    public class SpriteFlipbook : MonoBehaviour
    {
        public Texture texture;
        public int columns = 1;
        public int rows = 1;
        public float framesPerSecond = 12f;
        public bool loop = true;
        public bool randomStart;
        public float size = 1f;
        public Color color = Color.white;

        /// <summary>The sheet cell shown now, 0 to columns * rows - 1; cell i is column i % columns,
        /// row i / columns.</summary>
        public int frame;

        private float clock;
        private MeshRenderer meshRenderer;
        private Material material;

        private int FrameCount => Mathf.Max(1, columns * rows);

        private void Start()
        {
            if (randomStart) clock = Random.Range(0, FrameCount) / Mathf.Max(framesPerSecond, 0.01f);
            meshRenderer = GetComponent<MeshRenderer>();
            if (!meshRenderer) meshRenderer = gameObject.AddComponent<MeshRenderer>();
            material = FX.SpriteMaterial ? new Material(FX.SpriteMaterial) : new Material(Shader.Find("Sprites/Default"));
            material.mainTexture = texture;
            meshRenderer.sharedMaterial = material;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            Apply();
        }

        private void Update()
        {
            clock += Time.deltaTime;
            Apply();
        }

        private void Apply()
        {
            int n = Mathf.FloorToInt(clock * framesPerSecond);
            frame = loop ? n % FrameCount : Mathf.Min(n, FrameCount - 1);
            transform.localScale = Vector3.one * size;
            if (!material) return;
            material.color = color;
        }

        private void OnDestroy()
        {
            if (material) Destroy(material);
        }
    }
}
