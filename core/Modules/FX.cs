using R2API;
using RoR2;
using UnityEngine;

namespace JJBAMod.Modules
{
    // Builds particle effects in code: an effect prefab, particle children on it, and one call
    // per property of a particle system.
    public static class FX
    {
        public enum Facing
        {
            // Billboards turned to the camera.
            Camera,
            // Flat quads lying on the ground.
            Up,
            // Streaks stretched along their velocity.
            Velocity,
        }

        private static Texture2D ring, softDot, spark;
        private static Material spriteMaterial;

        public static Texture2D Ring => ring ? ring : (ring = Blank("texJJBARing"));
        public static Texture2D SoftDot => softDot ? softDot : (softDot = Blank("texJJBASoftDot"));
        public static Texture2D Spark => spark ? spark : (spark = Blank("texJJBASpark"));

        // A transparent unlit material tinted by its _Color.
        public static Material SpriteMaterial => spriteMaterial ? spriteMaterial : (spriteMaterial = new Material(Shader.Find("Sprites/Default")) { name = "matJJBASprite" });

        private static Texture2D Blank(string name) => new Texture2D(64, 64) { name = name };

        // An effect prefab that removes itself after lifetime seconds.
        public static GameObject NewEffect(string name, float lifetime)
        {
            GameObject temporary = new GameObject(name);
            GameObject effect = PrefabAPI.InstantiateClone(temporary, name, false);
            Object.DestroyImmediate(temporary);
            effect.AddComponent<EffectComponent>();
            effect.AddComponent<VFXAttributes>();
            effect.AddComponent<DestroyOnTimer>().duration = lifetime;
            return effect;
        }

        // A new child of the parent called childName, holding a particle system that plays once.
        public static ParticleSystem Particles(GameObject parent, string childName, Texture2D sprite, Facing facing)
        {
            GameObject child = new GameObject(childName);
            child.transform.SetParent(parent.transform, false);
            ParticleSystem ps = child.AddComponent<ParticleSystem>();

            var main = ps.main;
            main.loop = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = ps.emission;
            emission.rateOverTime = 0f;
            var shape = ps.shape;
            shape.enabled = false;

            ParticleSystemRenderer renderer = child.GetComponent<ParticleSystemRenderer>();
            if (!renderer) renderer = child.AddComponent<ParticleSystemRenderer>();
            renderer.material = new Material(SpriteMaterial) { mainTexture = sprite };
            switch (facing)
            {
                case Facing.Camera: renderer.renderMode = ParticleSystemRenderMode.Billboard; break;
                case Facing.Up: renderer.renderMode = ParticleSystemRenderMode.HorizontalBillboard; break;
                case Facing.Velocity: renderer.renderMode = ParticleSystemRenderMode.Stretch; break;
            }
            return ps;
        }

        // Count particles within the first 20 milliseconds.
        public static void Burst(ParticleSystem ps, int count)
        {
            var main = ps.main;
            main.duration = 0.02f;
            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = count / 0.02f;
        }

        // Start lifetime, size and speed, each random between its two bounds.
        public static void Life(ParticleSystem ps, float lifeMin, float lifeMax, float sizeMin, float sizeMax, float speedMin = 0f, float speedMax = 0f)
        {
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(lifeMin, lifeMax);
            main.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speedMin, speedMax);
        }

        // Fades in over the first fadeIn of the lifetime to start, then turns to end.
        public static void Colors(ParticleSystem ps, Color start, Color end, float fadeIn)
        {
            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(start.a, fadeIn), new GradientAlphaKey(end.a, 1f) });
            var colors = ps.colorOverLifetime;
            colors.enabled = true;
            colors.color = new ParticleSystem.MinMaxGradient(gradient);
        }

        // Size over lifetime from `from` to `to` of the start size: a ring shooting out, a puff growing.
        public static void Blast(ParticleSystem ps, float from, float to) => Size(ps, from, to);
        public static void Grow(ParticleSystem ps, float from, float to) => Size(ps, from, to);

        private static void Size(ParticleSystem ps, float from, float to)
        {
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(from, to);
        }

        // Emits from a sphere or a flat circle; randomDirection 1 scatters the particles every way.
        public static void Sphere(ParticleSystem ps, float radius, float randomDirection) => Shape(ps, ParticleSystemShapeType.Sphere, radius, randomDirection);
        public static void Circle(ParticleSystem ps, float radius, float randomDirection) => Shape(ps, ParticleSystemShapeType.Circle, radius, randomDirection);

        private static void Shape(ParticleSystem ps, ParticleSystemShapeType type, float radius, float randomDirection)
        {
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = type;
            shape.radius = radius;
            shape.randomDirectionAmount = randomDirection;
        }

        public static void Drag(ParticleSystem ps, float drag)
        {
            var limit = ps.limitVelocityOverLifetime;
            limit.enabled = true;
            limit.limit = 0f;
            limit.dampen = drag;
        }

        public static void Gravity(ParticleSystem ps, float modifier)
        {
            var main = ps.main;
            main.gravityModifier = modifier;
        }

        // A point light of that intensity and range fading out over duration seconds.
        public static Light AddLight(GameObject effect, Color color, float intensity, float range, float duration)
        {
            GameObject child = new GameObject("Light");
            child.transform.SetParent(effect.transform, false);
            Light light = child.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = color;
            light.intensity = intensity;
            light.range = range;
            FadingLight fade = child.AddComponent<FadingLight>();
            fade.intensity = intensity;
            fade.duration = duration;
            return light;
        }
    }

    internal class FadingLight : MonoBehaviour
    {
        public float intensity;
        public float duration;
        private float age;
        private Light lamp;

        private void Start()
        {
            lamp = GetComponent<Light>();
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (lamp) lamp.intensity = intensity * Mathf.Clamp01(1f - age / duration);
        }
    }
}
