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
        private static Mesh quad;

        private int FrameCount => Mathf.Max(1, columns * rows);

        private void Start()
        {
            if (randomStart) clock = Random.Range(0, FrameCount) / Mathf.Max(framesPerSecond, 0.01f);
            meshRenderer = GetComponent<MeshRenderer>();
            if (!meshRenderer) meshRenderer = gameObject.AddComponent<MeshRenderer>();
            if (!GetComponent<MeshFilter>()) gameObject.AddComponent<MeshFilter>().sharedMesh = Quad();
            material = FX.SpriteMaterial ? new Material(FX.SpriteMaterial) : new Material(Shader.Find("Sprites/Default"));
            material.mainTexture = texture;
            material.mainTextureScale = new Vector2(1f / columns, 1f / rows);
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
            // UVs start at the bottom left, so row 0 is the top strip of the texture.
            material.mainTextureOffset = new Vector2(frame % columns / (float)columns, 1f - (frame / columns + 1) / (float)rows);
        }

        // One unit quad, centred and facing -z, shared by every flipbook.
        private static Mesh Quad()
        {
            if (!quad)
                quad = new Mesh
                {
                    vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
                    uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
                    triangles = new[] { 0, 2, 1, 2, 3, 1 }
                };
            return quad;
        }

        private void OnDestroy()
        {
            if (material) Destroy(material);
        }
    }
}
