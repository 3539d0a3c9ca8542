// Stand-in for Unity's JsonUtility, Animator and the SceneManagement namespace (not the real engine): JSON over public fields via System.Text.Json; an animator that plays one state at a time.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        // Public fields only, as Unity serializes them.
        static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = pretty,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers = { info => { for (int i = info.Properties.Count - 1; i >= 0; i--) if (info.Properties[i].AttributeProvider is PropertyInfo) info.Properties.RemoveAt(i); } }
            }
        };

        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options(false));
    }

    public partial class RuntimeAnimatorController : Object { }

    public partial struct AnimatorStateInfo
    {
        public float normalizedTime, length;
        public bool loop;
    }

    // One non-looping state that is never played here, so it reads as finished.
    public partial class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float stateLength = 1f;
        float _started = float.NegativeInfinity;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { length = stateLength, normalizedTime = (Time.time - _started) / stateLength };
        public bool IsInTransition(int layerIndex) => false;
    }
}

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager { }
}
