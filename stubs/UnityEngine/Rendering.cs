// Stand-in for Unity's rendering and animation (UnityEngine.CoreModule, AnimationModule): materials,
// textures, renderers, lights, cameras and animators hold what is set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        internal Shader() { }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        internal Material() { }
        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            color = mat.color;
            mainTexture = mat.mainTexture;
        }

        /// <summary>Sets the colour between start's and end's by t (clamped); textures stay.</summary>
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
        private bool _created;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public bool Create() => _created = true;
        public bool IsCreated() => _created;
        public void Release() => _created = false;
    }

    /// <summary>One material array: materials and sharedMaterials are the same slots here; the getters
    /// return the array itself, the setters replace it with a copy of the one given.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        private Material[] _materials = new Material[0];

        public Material[] materials { get => _materials; set => _materials = (Material[])(value ?? new Material[0]).Clone(); }
        public Material[] sharedMaterials { get => materials; set => materials = value; }

        public Material material
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }

        public Material sharedMaterial { get => material; set => material = value; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
    }

    /// <summary>Holds its parameters (bools, ints, floats, triggers) by name hash; plays nothing.</summary>
    public sealed class Animator : Behaviour
    {
        private struct Param { public int hash; public float value; }
        private List<Param> _params = new();

        public float speed { get; set; } = 1f;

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
        public void SetFloat(int id, float value) => Set(id, value);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public float GetFloat(int id) => Get(id);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        /// <summary>A trigger is a bool that stays set until reset; GetBool reads it.</summary>
        public void SetTrigger(int id) => SetBool(id, true);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => SetBool(id, false);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
    }
}
