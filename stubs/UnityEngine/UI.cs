// Stand-in for Unity's UI image (UnityEngine.UI) and for the small types of the engine namespaces the
// plug-in's files name in their usings (Animations, Assertions, SceneManagement, Serialization).
using System;

namespace UnityEngine.UI
{
    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}

namespace UnityEngine.Animations
{
    [Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute { }
}
