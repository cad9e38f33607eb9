// Stand-in for Unity's post-processing stack v2 (UnityEngine.Rendering.PostProcessing): plain data, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;
        public bool overrideState;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public sealed class BoolParameter : ParameterOverride<bool> { }
    public sealed class FloatParameter : ParameterOverride<float> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter();
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter saturation = new FloatParameter(), contrast = new FloatParameter(), hueShift = new FloatParameter(),
            postExposure = new FloatParameter();
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T s = CreateInstance<T>();
            settings.Add(s);
            return s;
        }
    }

    /// <summary>
    /// Only holds its settings; unlike the real volume, it blends nothing into any camera.
    /// </summary>
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float priority, weight = 1f;
        public PostProcessProfile sharedProfile;
    }
}
