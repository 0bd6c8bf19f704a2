// Stand-in for the Unity engine's objects: Object, GameObject, MonoBehaviour, Texture2D, Font, Resources, ImageConversion.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Object
    {
        private bool _destroyed;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        /// <summary>Destroys at once; a destroyed object compares equal to null, as in the engine.</summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) foreach (var component in go.Components.ToArray()) Destroy(component);
            if (obj is MonoBehaviour behaviour) FrameDriver.Remove(behaviour);
            obj._destroyed = true;
        }
        public static T Instantiate<T>(T original) where T : Object
        {
            // Unlike Unity, which deep-copies a GameObject with its components and names the copy
            // with a "(Clone)" suffix, this stub makes a shallow copy, so a copied GameObject
            // shares its Components list with the original and keeps the same name.
            var copy = (T)original.MemberwiseClone();
            copy._destroyed = false;
            return copy;
        }
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj._destroyed;
        public static bool operator ==(Object x, Object y) { bool liveX = x, liveY = y; return liveX ? liveY && ReferenceEquals(x, y) : !liveY; }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    /// <summary>Its Awake, Start, Update, OnGUI and OnDestroy are called by FrameDriver.</summary>
    public class MonoBehaviour : Component
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        public GameObject(string name) { this.name = name; }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            Components.Add(component);
            if (component is MonoBehaviour behaviour) FrameDriver.Add(behaviour);
            return component;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Holds its pixels on the CPU only; nothing is uploaded or drawn.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;
        private bool _readable = true;
        private static Texture2D _white;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Reinitialize(width, height); }
        public static Texture2D whiteTexture
        {
            get
            {
                if (_white) return _white;
                _white = new Texture2D(4, 4) { name = "UnityWhite" };
                var pixels = new Color32[16];
                for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
                _white.SetPixels32(pixels);
                return _white;
            }
        }
        internal void Reinitialize(int w, int h) { width = w; height = h; _pixels = new Color32[w * h]; }
        public void SetPixels(Color[] colors) => SetPixels32(Array.ConvertAll(colors, c => (Color32)c));
        public void SetPixels32(Color32[] colors)
        {
            if (!_readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            if (colors.Length != _pixels.Length) throw new ArgumentException("Array size must be width * height.");
            Array.Copy(colors, _pixels, colors.Length);
        }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) _readable = false; }
    }

    public struct CharacterInfo { public int advance; }

    /// <summary>No glyphs are rasterised: a font is its name, and the OS offers none.</summary>
    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
        public static string[] GetOSInstalledFontNames() => new string[0];
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
        public void RequestCharactersInTexture(string characters, int size) { }
        public bool HasCharacter(char c) => !char.IsControl(c);
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            // Every non-control character advances by half the size, with a minimum of 1 (for
            // example, 7 at size 14), whereas Unity reports each glyph's own advance.
            info = new CharacterInfo { advance = HasCharacter(ch) ? Math.Max(1, size / 2) : 0 };
            return info.advance > 0;
        }
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object =>
            typeof(T) == typeof(Font) ? (T)(Object)new Font(System.IO.Path.GetFileNameWithoutExtension(path)) : null;
    }

    public static class ImageConversion
    {
        /// <summary>Takes the size from a PNG's IHDR chunk; anything that is not a PNG fails.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            int h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            if (w <= 0 || h <= 0) return false;
            // Only the size is taken here, and the pixels stay as Reinitialize zeroes them,
            // whereas Unity decodes the image's pixels into the texture.
            tex.Reinitialize(w, h);
            tex.Apply(false, markNonReadable);
            return true;
        }
    }
}
