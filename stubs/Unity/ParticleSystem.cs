// Stand-in for UnityEngine.ParticleSystem and its modules: plain data (a module copy writes through to its system), nothing is simulated.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10 }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    /// <summary>
    /// This class carries no RequireComponent, so AddComponent&lt;ParticleSystem&gt;() attaches no
    /// ParticleSystemRenderer, whereas Unity adds one automatically. There is also no playOnAwake,
    /// so isPlaying stays false until Play is called, unlike Unity's default of starting on its
    /// own.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        internal bool loop = true, emissionOn = true, shapeOn = true, velocityOn, colorOn, sizeOn, limitOn;
        internal float duration = 5f, radius = 1f, angle = 25f, arc = 360f, randomDirection, dampen;
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier, rate = 10f, vx, vy, vz, size = 1f, limit = 1f;
        internal MinMaxGradient startColor = Color.white, lifetimeColor = Color.white;
        internal ParticleSystemSimulationSpace simulationSpace, velocitySpace;
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;

        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule { s = this };
        public EmissionModule emission => new EmissionModule { s = this };
        public ShapeModule shape => new ShapeModule { s = this };
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule { s = this };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { s = this };
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule { s = this };
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule { s = this };

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public struct MainModule
        {
            internal ParticleSystem s;
            public bool loop { get => s.loop; set => s.loop = value; }
            public float duration { get => s.duration; set => s.duration = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.emissionOn; set => s.emissionOn = value; }
            public MinMaxCurve rateOverTime { get => s.rate; set => s.rate = value; }
        }

        public struct ShapeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.shapeOn; set => s.shapeOn = value; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float radius { get => s.radius; set => s.radius = value; }
            public float angle { get => s.angle; set => s.angle = value; }
            public float arc { get => s.arc; set => s.arc = value; }
            public float randomDirectionAmount { get => s.randomDirection; set => s.randomDirection = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.velocityOn; set => s.velocityOn = value; }
            public ParticleSystemSimulationSpace space { get => s.velocitySpace; set => s.velocitySpace = value; }
            public MinMaxCurve x { get => s.vx; set => s.vx = value; }
            public MinMaxCurve y { get => s.vy; set => s.vy = value; }
            public MinMaxCurve z { get => s.vz; set => s.vz = value; }
        }

        public struct ColorOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.colorOn; set => s.colorOn = value; }
            public MinMaxGradient color { get => s.lifetimeColor; set => s.lifetimeColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.sizeOn; set => s.sizeOn = value; }
            public MinMaxCurve size { get => s.size; set => s.size = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.limitOn; set => s.limitOn = value; }
            public MinMaxCurve limit { get => s.limit; set => s.limit = value; }
            public float dampen { get => s.dampen; set => s.dampen = value; }
        }

        /// <summary>
        /// No mode is kept, so a curve built from one value and one built from two differ only in
        /// whether constantMin equals constantMax, and no curve shape can be stored. Unity records
        /// which mode was used.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant, constantMin, constantMax;

            public MinMaxCurve(float constant) { this.constant = constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constant = constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
