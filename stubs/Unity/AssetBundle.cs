// Stand-in for UnityEngine.AssetBundle and the asset types it holds. A bundle is a UTF-8 text file of sections, each
// opened by `=== <GameObject|Texture2D|Sprite|TextAsset> <name>`. A TextAsset's text is the lines up to the next
// section; textures and sprites are blank. A GameObject is one line an object, two spaces of indent a level:
// `<name> [+ComponentType ...] [pos=x,y,z] [rot=x,y,z] [scale=x,y,z]` (local; rot in euler degrees); `+ChildLocator`
// registers every descendant by its name; a line starting with # in a GameObject is a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Only the size is stored in this stub. Unlike Unity's Texture2D, no pixel data exists,
        /// and every texture or sprite from a bundle is 1 by 1.
        /// </summary>
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        private static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        private readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
        private string path;

        /// <summary>
        /// This reads the text format described above rather than Unity's binary bundles. Loading
        /// the same file a second time gives null; Unity also refuses a bundle that is already
        /// loaded, but it logs an error, and this stub logs nothing.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            string full = Path.GetFullPath(path);
            if (loaded.ContainsKey(full)) return null;
            var bundle = new AssetBundle { path = full, name = Path.GetFileName(path) };
            bundle.Parse(File.ReadAllLines(full, Encoding.UTF8));
            loaded[full] = bundle;
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object =>
            !destroyed && name != null && assets.TryGetValue(name, out List<Object> list) ? list.OfType<T>().FirstOrDefault() : null;

        public bool Contains(string name) => name != null && assets.ContainsKey(name);
        public string[] GetAllAssetNames() => assets.Keys.ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(path);
            if (unloadAllLoadedObjects)
                foreach (Object o in assets.Values.SelectMany(l => l)) Engine.DestroyNow(o);
            MarkDestroyed();
        }

        private void Add(string name, params Object[] objects)
        {
            foreach (Object o in objects) o.name = name;
            assets[name] = objects.ToList();
        }

        private void Parse(string[] lines)
        {
            for (int i = 0; i < lines.Length;)
            {
                string header = lines[i++].TrimEnd('\r');
                if (!header.StartsWith("===")) continue;
                string[] head = header.Substring(3).Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                var body = new List<string>();
                while (i < lines.Length && !lines[i].StartsWith("===")) body.Add(lines[i++].TrimEnd('\r'));
                if (head.Length < 2) continue;
                string name = head[1].Trim();
                switch (head[0])
                {
                    case "TextAsset":
                        while (body.Count > 0 && body[body.Count - 1].Trim().Length == 0) body.RemoveAt(body.Count - 1);
                        Add(name, new TextAsset(string.Join("\n", body)));
                        break;
                    case "Texture2D":
                        Add(name, new Texture2D(1, 1));
                        break;
                    case "Sprite":
                        var tex = new Texture2D(1, 1);
                        Add(name, new Sprite { texture = tex }, tex);
                        break;
                    case "GameObject":
                        Add(name, ParseObject(body));
                        break;
                    default:
                        Debug.LogWarning($"AssetBundle {this.name}: unknown asset kind '{head[0]}'");
                        break;
                }
            }
        }

        // One line an object, two spaces of indent a level: name [+Component ...] [pos=x,y,z] [rot=x,y,z] [scale=x,y,z].
        private static GameObject ParseObject(List<string> body)
        {
            GameObject root = null;
            var stack = new List<Transform>();
            var locators = new List<Component>();
            foreach (string raw in body)
            {
                string line = raw.TrimStart(' ');
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int depth = (raw.Length - line.Length) / 2;
                string[] tokens = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int n = 0;
                while (n < tokens.Length && !tokens[n].StartsWith("+") && !tokens[n].Contains("=")) n++;
                var go = new GameObject(string.Join(" ", tokens.Take(n)));
                if (root == null)
                {
                    root = MarkAsset(go);
                    depth = 0;
                }
                else
                {
                    depth = Math.Max(1, Math.Min(depth, stack.Count));
                    go.transform.SetParent(stack[depth - 1], false);
                }
                if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go.transform);
                foreach (string t in tokens.Skip(n))
                {
                    if (t.StartsWith("+"))
                    {
                        Type type = FindType(t.Substring(1));
                        if (type == null) Debug.LogWarning("AssetBundle: unknown component " + t);
                        else
                        {
                            Component c = go.GetComponent(type) ?? go.AddComponent(type);
                            if (c is ChildLocator) locators.Add(c);
                        }
                        continue;
                    }
                    string[] kv = t.Split('=');
                    float[] f = kv[1].Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    var v = new Vector3(f[0], f[1], f[2]);
                    if (kv[0] == "pos") go.transform.localPosition = v;
                    else if (kv[0] == "rot") go.transform.localRotation = Quaternion.Euler(v);
                    else if (kv[0] == "scale") go.transform.localScale = v;
                }
            }
            foreach (ChildLocator cl in locators)
                cl.transformPairs = cl.GetComponentsInChildren<Transform>(true).Where(t => t != cl.transform)
                    .Select(t => new ChildLocator.NameTransformPair { name = t.name, transform = t }).ToArray();
            return root;
        }

        private static Type FindType(string name)
        {
            if (typeCache.TryGetValue(name, out Type type)) return type;
            foreach (var asm in new[] { typeof(Object).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()))
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                type = types.FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t));
                if (type != null) break;
            }
            return typeCache[name] = type;
        }
    }
}
