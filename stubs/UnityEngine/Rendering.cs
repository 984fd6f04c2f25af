// Stand-in for Unity's rendering and animation (UnityEngine.CoreModule, AnimationModule): materials,
// textures, renderers, lights, cameras and animators hold what is set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        /// <summary>Sets the colour between start's and end's by t (clamped).</summary>
        public void Lerp(Material start, Material end, float t) => color = Color.Lerp(start.color, end.color, t);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        internal bool released;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public void Release() => released = true;
    }

    /// <summary>One material array: materials and sharedMaterials are the same slots here; the getters
    /// return the array itself, the setters replace it with a copy of the one given.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        private Material[] _materials = new Material[0];

        public Material[] materials { get => _materials; set => _materials = (Material[])(value ?? new Material[0]).Clone(); }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Light : Behaviour { }

    public sealed class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
    }

    /// <summary>Holds its parameters (bools, ints) by name hash; plays nothing.</summary>
    public sealed class Animator : Behaviour
    {
        private struct Param { public int hash; public float value; }
        private List<Param> _params = new();

        public static int StringToHash(string name)
        {
            unchecked
            {
                var h = (int)2166136261;
                foreach (var ch in name) h = (h ^ ch) * 16777619;
                return h;
            }
        }

        private float Get(int id) => _params.Find(p => p.hash == id).value;

        private void Set(int id, float value)
        {
            var i = _params.FindIndex(p => p.hash == id);
            if (i < 0) _params.Add(new Param { hash = id, value = value });
            else _params[i] = new Param { hash = id, value = value };
        }

        public void SetBool(int id, bool value) => Set(id, value ? 1f : 0f);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => Get(id) != 0f;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetInteger(int id, int value) => Set(id, value);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public int GetInteger(int id) => (int)Get(id);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
    }
}
