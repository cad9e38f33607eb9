/*
 * Builds four particle effects in code, registers each as an effect def and keeps it in a static
 * field, and clones a tracer into stingyEyesTracer. Each builder starts an empty effect object,
 * adds layered particle systems through the FX module helpers, sets burst counts, colors and
 * motion, and in three cases adds a light. DioAssets.Init calls Init once during asset setup. The
 * four colors above form the palette the builders use.
 */
using JJBAMod.Modules;
using R2API;
using UnityEngine;
using static JJBAMod.Modules.FX;

namespace JJBAMod.Survivors.Dio {
    public static class DioFX {
        public static readonly Color gold = new Color(1f, 0.82f, 0.2f);
        public static readonly Color paleGold = new Color(1f, 0.95f, 0.7f);
        public static readonly Color blood = new Color(0.75f, 0.02f, 0.05f);
        public static readonly Color frost = new Color(0.7f, 0.9f, 1f);

        public static GameObject timeStopFlash;
        public static GameObject goldFlash;
        public static GameObject bloodSpray;
        public static GameObject stingyEyesTracer;
        public static GameObject frostBurst;

        public static void Init() {
            timeStopFlash = Register(TimeStopFlash());
            goldFlash = Register(GoldFlash());
            bloodSpray = Register(BloodSpray());
            frostBurst = Register(FrostBurst());

            // Tries the Golem tracer first and falls back to the Commando tracer when the first
            // clone returns null. The result is not passed through Register.
            stingyEyesTracer = Asset.CloneTracer("TracerGolem", "DioStingyEyesTracer") ?? Asset.CloneTracer("TracerCommandoDefault", "DioStingyEyesTracer");
        }

        /// <summary>
        /// Registers the effect def and returns the same object, so each field is assigned and
        /// registered in one step.
        /// </summary>
        private static GameObject Register(GameObject effect) {
            Content.CreateAndAddEffectDef(effect);
            return effect;
        }

        /// <summary>
        /// Keeps the color's RGB and replaces only its alpha. For example, A(gold, 0f) gives (1,
        /// 0.82, 0.2, 0): the same hue, fully transparent, which the builders use as an end color
        /// throughout.
        /// </summary>
        private static Color A(Color color, float alpha) {
            return new Color(color.r, color.g, color.b, alpha);
        }

        /// <summary>
        /// Has the most particles of the four effects, 65 in one burst: one camera-facing wave, one
        /// upward floor ring, three core dots and 60 velocity-aligned sparks, lit by a gold light.
        /// </summary>
        private static GameObject TimeStopFlash() {
            GameObject obj = NewEffect("DioTimeStopFlash", 2.5f);

            ParticleSystem wave = Particles(obj, "Wave", Ring, Facing.Camera);
            Burst(wave, 1);
            Life(wave, 1.1f, 1.1f, 30f, 30f);
            Colors(wave, A(paleGold, 0.9f), A(gold, 0f), 0.01f);
            Blast(wave, 0.02f, 1f);

            ParticleSystem floor = Particles(obj, "Floor", Ring, Facing.Up);
            Burst(floor, 1);
            Life(floor, 0.9f, 0.9f, 18f, 18f);
            Colors(floor, A(gold, 0.8f), A(gold, 0f), 0.01f);
            Blast(floor, 0.05f, 1f);

            ParticleSystem core = Particles(obj, "Core", SoftDot, Facing.Camera);
            Burst(core, 3);
            Life(core, 0.35f, 0.5f, 5f, 7f);
            Colors(core, A(Color.white, 1f), A(gold, 0f), 0.01f);
            Grow(core, 0.4f, 1.3f);

            ParticleSystem sparks = Particles(obj, "Sparks", Spark, Facing.Velocity);
            Burst(sparks, 60);
            // The extra pair is the speed range, 14 to 30, which scatters 60 sparks at
            // different rates.
            Life(sparks, 0.4f, 0.9f, 0.08f, 0.18f, 14f, 30f);
            Sphere(sparks, 0.4f, 1f);
            Drag(sparks, 0.08f);
            Colors(sparks, A(Color.white, 1f), A(gold, 0f), 0.05f);

            AddLight(obj, gold, 30f, 12f, 0.9f);
            return obj;
        }

        /// <summary>
        /// A smaller version of the time stop flash, with the same layer kinds except the floor
        /// ring: one ring, two core dots and 18 sparks.
        /// </summary>
        private static GameObject GoldFlash() {
            GameObject obj = NewEffect("DioGoldFlash", 1.2f);

            ParticleSystem ring = Particles(obj, "Ring", Ring, Facing.Camera);
            Burst(ring, 1);
            Life(ring, 0.35f, 0.35f, 3f, 3f);
            Colors(ring, A(paleGold, 0.85f), A(gold, 0f), 0.01f);
            Blast(ring, 0.1f, 1f);

            ParticleSystem core = Particles(obj, "Core", SoftDot, Facing.Camera);
            Burst(core, 2);
            Life(core, 0.2f, 0.3f, 1.6f, 2.2f);
            Colors(core, A(Color.white, 0.9f), A(gold, 0f), 0.01f);

            ParticleSystem sparks = Particles(obj, "Sparks", Spark, Facing.Velocity);
            Burst(sparks, 18);
            Life(sparks, 0.2f, 0.45f, 0.05f, 0.1f, 6f, 14f);
            Sphere(sparks, 0.3f, 1f);
            Drag(sparks, 0.1f);
            Colors(sparks, A(Color.white, 1f), A(gold, 0f), 0.05f);

            AddLight(obj, gold, 8f, 6f, 0.35f);
            return obj;
        }

        /// <summary>
        /// The only effect here without a light. Its drops fall under a gravity value of 1.2.
        /// </summary>
        private static GameObject BloodSpray() {
            GameObject obj = NewEffect("DioBloodSpray", 1.5f);

            ParticleSystem drops = Particles(obj, "Drops", Spark, Facing.Velocity);
            Burst(drops, 26);
            Life(drops, 0.4f, 0.8f, 0.05f, 0.11f, 3f, 7f);
            Sphere(drops, 0.4f, 1f);
            Gravity(drops, 1.2f);
            // blood * 0.5 halves every channel, alpha included, and then A sets alpha back to 0.6.
            // The drops therefore end as a darker red that stays partly visible, unlike the other
            // layers, which end at zero alpha.
            Colors(drops, A(blood, 1f), A(blood * 0.5f, 0.6f), 0.01f);

            ParticleSystem mist = Particles(obj, "Mist", SoftDot, Facing.Camera);
            Burst(mist, 6);
            Life(mist, 0.4f, 0.7f, 0.5f, 0.9f, 0.2f, 0.6f);
            Sphere(mist, 0.3f, 1f);
            Colors(mist, A(blood, 0.6f), A(blood, 0f), 0.05f);
            Grow(mist, 0.6f, 1.3f);

            return obj;
        }

        /// <summary>
        /// Pairs an upward ground ring with 40 shards that fall under gravity and a growing mist,
        /// all ending in fully transparent frost.
        /// </summary>
        private static GameObject FrostBurst() {
            GameObject obj = NewEffect("DioFrostBurst", 1.6f);

            ParticleSystem ring = Particles(obj, "Ring", Ring, Facing.Up);
            Burst(ring, 1);
            Life(ring, 0.5f, 0.5f, 2f, 2f);
            Colors(ring, A(Color.white, 0.9f), A(frost, 0f), 0.01f);
            Blast(ring, 0.1f, 1f);

            ParticleSystem shards = Particles(obj, "Shards", Spark, Facing.Velocity);
            Burst(shards, 40);
            Life(shards, 0.35f, 0.8f, 0.06f, 0.14f, 6f, 16f);
            Sphere(shards, 0.3f, 1f);
            Gravity(shards, 1f);
            Colors(shards, A(Color.white, 1f), A(frost, 0f), 0.05f);

            ParticleSystem mist = Particles(obj, "Mist", SoftDot, Facing.Camera);
            Burst(mist, 10);
            Life(mist, 0.6f, 1.1f, 0.6f, 1.2f, 0.3f, 1f);
            Sphere(mist, 0.5f, 1f);
            Colors(mist, A(frost, 0.5f), A(frost, 0f), 0.05f);
            Grow(mist, 0.6f, 1.6f);

            AddLight(obj, frost, 10f, 5f, 0.4f);
            return obj;
        }
    }
}
