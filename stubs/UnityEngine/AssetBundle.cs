// Stand-in for Unity's AssetBundle (UnityEngine.AssetBundleModule). A bundle here is a text file:
//   #bundle <name> ...                 the first line; a file without it is no bundle (LoadFrom* gives null)
//   <path>|<Type>[|<body>]             one asset a line, its path exactly as LoadAsset asks for it
// Type is the simple name of a stand-in type. A GameObject's body is an object,
// any other asset's body a field list:
//   fields := member=value;member=value...    fields or properties (any access) set by reflection
//   object := Name[(fields)]{part part ...}   its own fields (GameObject's or its Transform's), then
//   part   := Type[(fields)] | object         in order its components with their fields and its children
//   value  := a number, true/false, an enum name or text; x,y,z for a Vector3;
//             for an Object member the path of another asset of the bundle (a,b,... for an array);
//             for a GameObject member also an object (a prefab of its own). Text holds none of |;(){}.
// An asset is built on its first LoadAsset and then cached (the same object each time); it is named
// after its file; GameObject hierarchies are marked as assets (prefabs: no Awake, not found by Find*).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private const string Header = "#bundle";
        private static Dictionary<string, Type> _types;
        private readonly Dictionary<string, (string type, string body)> _entries = new();
        private readonly Dictionary<string, Object> _loaded = new();

        private AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            if (File.Exists(path)) return Read(File.ReadAllText(path), path);
            Debug.LogError($"Unable to open archive file: {path}");
            return null;
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 4096, true);
            return Read(reader.ReadToEnd(), "stream");
        }

        private static AssetBundle Read(string text, string source)
        {
            var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            if (lines.Count == 0 || !lines[0].StartsWith(Header))
            {
                Debug.LogError($"Unable to read header from archive file: {source}");
                return null;
            }
            var bundle = new AssetBundle { name = lines[0].Substring(Header.Length).Trim().Split(' ')[0] };
            foreach (var line in lines.Skip(1))
            {
                var cols = line.Split(new[] { '|' }, 3);
                if (cols.Length < 2) bundle.Error($"not an asset line: {line}");
                else bundle._entries[cols[0]] = (cols[1], cols.Length > 2 ? cols[2] : "");
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            var asset = name == null ? null : Get(name);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        private void Error(string message) => Debug.LogError($"AssetBundle {name}: {message}");

        private Object Get(string path)
        {
            if (_loaded.TryGetValue(path, out var done)) return done;
            if (!_entries.TryGetValue(path, out var entry)) return null;
            try
            {
                var type = ResolveType(entry.type);
                if (type == null || typeof(Component).IsAssignableFrom(type)) { Error($"{path}: no asset type {entry.type}"); return null; }
                if (type == typeof(GameObject)) return Build(new Reader(entry.body).Object(), go => _loaded[path] = go);
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileNameWithoutExtension(path);
                _loaded[path] = asset; // before its fields, which may lead back to it
                foreach (var (member, value) in new Reader(entry.body).Fields('\0')) Set(asset, member, value);
                return asset;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                Error($"{path}: {e.Message}");
                _loaded.Remove(path);
                return null;
            }
        }

        private static Type ResolveType(string name)
        {
            if (_types == null)
            {
                _types = new Dictionary<string, Type>();
                foreach (var t in typeof(AssetBundle).Assembly.GetTypes().Where(t => typeof(Object).IsAssignableFrom(t)))
                {
                    _types[t.Name] = t;
                    _types[t.FullName] = t;
                }
            }
            return _types.TryGetValue(name, out var type) ? type : null;
        }

        // The hierarchy first (so it is an asset before any component is added), then the components
        // and fields; `created` caches the root first, as its fields may lead back to it.
        private GameObject Build(Node node, Action<GameObject> created)
        {
            var root = Shell(node);
            root.MarkAsAsset();
            created(root);
            Fill(root, node);
            return root;
        }

        private static GameObject Shell(Node node)
        {
            var go = new GameObject(node.name);
            foreach (var child in node.children) Shell(child).transform.SetParent(go.transform, false);
            return go;
        }

        private void Fill(GameObject go, Node node)
        {
            foreach (var (member, value) in node.fields) Set(FindMember(typeof(GameObject), member) != null ? go : go.transform, member, value);
            foreach (var part in node.components)
            {
                var type = ResolveType(part.name);
                if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Error($"{node.name}: no component type {part.name}"); continue; }
                var component = go.AddComponent(type);
                foreach (var (member, value) in part.fields) Set(component, member, value);
            }
            for (var i = 0; i < node.children.Count; i++) Fill(go.transform.GetChild(i).gameObject, node.children[i]);
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, flags);
                if (property != null && property.SetMethod != null) return property;
                var field = t.GetField(name, flags);
                if (field != null) return field;
            }
            return null;
        }

        private void Set(object target, string member, string raw)
        {
            switch (FindMember(target.GetType(), member))
            {
                case FieldInfo f: f.SetValue(target, Convert(raw, f.FieldType)); break;
                case PropertyInfo p: p.SetValue(target, Convert(raw, p.PropertyType)); break;
                default: Error($"{target.GetType().Name} has no member {member}"); break;
            }
        }

        private object Convert(string raw, Type type)
        {
            if (type == typeof(string)) return raw;
            if (type.IsEnum) return Enum.Parse(type, raw);
            if (type == typeof(Vector3)) { var v = Floats(raw, 3); return new Vector3(v[0], v[1], v[2]); }
            if (type.IsArray)
            {
                var parts = raw.Length == 0 ? new string[0] : raw.Split(',');
                var array = Array.CreateInstance(type.GetElementType(), parts.Length);
                for (var i = 0; i < parts.Length; i++) array.SetValue(Convert(parts[i].Trim(), type.GetElementType()), i);
                return array;
            }
            if (type == typeof(GameObject) && raw.Contains("{")) return Build(new Reader(raw).Object(), _ => { });
            if (typeof(Object).IsAssignableFrom(type))
            {
                var asset = Get(raw);
                if (type.IsInstanceOfType(asset)) return asset;
                Error($"no {type.Name} asset {raw}");
                return null;
            }
            return System.Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
        }

        private static float[] Floats(string raw, int min)
        {
            var v = raw.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length < min) throw new FormatException($"{min} numbers expected: {raw}");
            return v;
        }

        private sealed class Node
        {
            public string name;
            public List<(string member, string value)> fields = new();
            public readonly List<Node> components = new(), children = new();
        }

        private sealed class Reader
        {
            private readonly string _s;
            private int _i;
            public Reader(string s) => _s = s;

            private bool At(char c)
            {
                while (_i < _s.Length && char.IsWhiteSpace(_s[_i])) _i++;
                return _i < _s.Length && _s[_i] == c;
            }

            private void Expect(char c)
            {
                if (!At(c)) throw new FormatException($"'{c}' expected at {_i}: {_s}");
                _i++;
            }

            private string Name()
            {
                At(' ');
                var start = _i;
                while (_i < _s.Length && (char.IsLetterOrDigit(_s[_i]) || _s[_i] == '_' || _s[_i] == '.')) _i++;
                if (start == _i) throw new FormatException($"name expected at {_i}: {_s}");
                return _s.Substring(start, _i - start);
            }

            /// <summary>member=value pairs up to `end` (or the end of the text).</summary>
            public List<(string member, string value)> Fields(char end)
            {
                var list = new List<(string, string)>();
                while (!At(end) && _i < _s.Length)
                {
                    var member = Name();
                    Expect('=');
                    var start = _i;
                    for (var depth = 0; _i < _s.Length; _i++)
                    {
                        var c = _s[_i];
                        if (c == '(' || c == '{') depth++;
                        else if ((c == ')' || c == '}') && depth-- == 0) break;
                        else if (c == ';' && depth == 0) break;
                    }
                    list.Add((member, _s.Substring(start, _i - start).Trim()));
                    if (At(';')) _i++;
                }
                return list;
            }

            public Node Object()
            {
                var node = Body(Head());
                if (!At('\0') && _i < _s.Length) throw new FormatException($"text after the object at {_i}: {_s}");
                return node;
            }

            private Node Head()
            {
                var node = new Node { name = Name() };
                if (!At('(')) return node;
                _i++;
                node.fields = Fields(')');
                Expect(')');
                return node;
            }

            private Node Body(Node node)
            {
                Expect('{');
                while (!At('}'))
                {
                    var part = Head();
                    if (At('{')) node.children.Add(Body(part));
                    else node.components.Add(part);
                }
                _i++;
                return node;
            }
        }
    }
}
