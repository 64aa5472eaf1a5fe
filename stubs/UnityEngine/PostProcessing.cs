// Stand-in for Unity's post-processing packages: the volume, profile and colour grading settings the game sets.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : Component
    {
        /// <summary>
        /// A plain field in this stub, whereas the package's profile property gives the volume its
        /// own copy of sharedProfile when read.
        /// </summary>
        public PostProcessProfile profile;
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.Find(s => s is T) as T;
            return outSetting != null;
        }
    }

    public class PostProcessEffectSettings : ScriptableObject { }

    public class FloatParameter
    {
        public float value;
    }

    public class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter hueShift = new FloatParameter();
    }
}

namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj) => Object.Destroy(obj);
    }
}
