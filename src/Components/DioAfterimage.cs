/*
 * Leaves fading copies of a character's current pose. Spawn bakes each skinned mesh under the
 * body's model into a new static mesh on its own object. Each copy then shifts from pale gold
 * toward gold while its alpha falls to zero over its life, and it destroys itself and its baked
 * mesh when that life ends.
 */
using JJBAMod.Modules;
using RoR2;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.Components
{
    public class DioAfterimage : MonoBehaviour
    {
        public float life = 0.4f;
        public float alpha = 0.5f;
        public Mesh mesh;

        private float age;
        private MaterialPropertyBlock block;
        private MeshRenderer meshRenderer;
        /// <summary>
        /// Created on the first Spawn and shared by every copy; the copies differ only through
        /// their per-renderer property blocks.
        /// </summary>
        private static Material ghostMaterial;

        public static void Spawn(CharacterBody body, float life = 0.4f, float alpha = 0.5f)
        {
            var modelTransform = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!modelTransform) return;

            if (!ghostMaterial) ghostMaterial = new Material(FX.SpriteMaterial);

            foreach (var src in modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (!src || !src.sharedMesh) continue;

                var mesh = new Mesh();
                // Passing true bakes the current skinned pose with the renderer's scale applied,
                // so the copy matches the pose at this instant.
                src.BakeMesh(mesh, true);

                var ghost = new GameObject("DioAfterimage");
                ghost.transform.SetPositionAndRotation(src.transform.position, src.transform.rotation);
                ghost.AddComponent<MeshFilter>().sharedMesh = mesh;
                var renderer = ghost.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = ghostMaterial;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;

                var afterimage = ghost.AddComponent<DioAfterimage>();
                afterimage.mesh = mesh;
                afterimage.life = life;
                afterimage.alpha = alpha;
            }
        }

        private void Start()
        {
            block = new MaterialPropertyBlock();
            meshRenderer = GetComponent<MeshRenderer>();
            Tint();
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Destroying triggers OnDestroy, which frees the baked mesh; the return skips Tint for
            // an object that is going away.
            if (age >= life) { Destroy(gameObject); return; }
            Tint();
        }

        private void Tint()
        {
            // With life 0.4 and alpha 0.5, age 0.2 gives t 0.5: a colour halfway between the
            // golds, with alpha 0.25.
            float t = age / life;
            var color = Color.Lerp(DioFX.paleGold, DioFX.gold, t);
            color.a = alpha * (1f - t);
            block.SetColor("_Color", color);
            meshRenderer.SetPropertyBlock(block);
        }

        private void OnDestroy()
        {
            // Each copy owns the mesh it was given in Spawn.
            if (mesh) Destroy(mesh);
        }
    }
}
