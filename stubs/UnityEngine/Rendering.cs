// A stand-in for the Unity engine: shaders, materials, textures and resources. There is no
// renderer, so Graphics.Blit draws nothing; it only notes each blit for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum RenderTextureFormat { ARGB32 }
    public enum FilterMode { Bilinear, Point }
    public enum TextureWrapMode { Repeat, Clamp }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, float> globals = new Dictionary<string, float>();
        internal readonly Dictionary<string, float> defaults = new Dictionary<string, float>();
        public bool isSupported => true;

        /// <summary>Reads the Float and Range defaults declared in a ShaderLab Properties block.</summary>
        internal Shader(string source)
        {
            foreach (Match m in Regex.Matches(source, @"(\w+)\s*\(\s*""[^""]*""\s*,\s*(?:Float|Range\([^)]*\))\s*\)\s*=\s*([-+.\d]+)"))
            {
                defaults[m.Groups[1].Value] = float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            }
        }

        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out float v) ? v : 0f;
    }

    public sealed class Material : Object
    {
        readonly Shader shader;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Color color { get => values.TryGetValue("_Color", out object c) ? (Color)c : Color.white; set => values["_Color"] = value; }
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) ? (float)v : shader.defaults.GetValueOrDefault(name);
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        readonly Color[] pixels;
        public TextureWrapMode wrapMode;
        static Texture2D white;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (!white)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    Array.Fill(white.pixels, Color.white);
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>The stand-in's own: how many temporaries are taken and not yet released.</summary>
        public static int Taken { get; private set; }

        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format)
        {
            Taken++;
            return new RenderTexture { width = width, height = height };
        }

        public static void ReleaseTemporary(RenderTexture texture)
        {
            Taken--;
            Destroy(texture);
        }
    }

    public static class Graphics
    {
        /// <summary>The stand-in's own: the blits of the frame being run, in order.</summary>
        public static readonly List<(Texture source, RenderTexture dest, Material material, int pass)> Blits = new List<(Texture, RenderTexture, Material, int)>();
        public static void Blit(Texture source, RenderTexture dest) => Blits.Add((source, dest, null, -1));
        public static void Blit(Texture source, RenderTexture dest, Material material, int pass = -1) => Blits.Add((source, dest, material, pass));
    }

    public sealed class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    /// <summary>Loads from the Resources folder beside the running program.</summary>
    public static class Resources
    {
        public static T Load<T>(string name) where T : Object
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", name);
            if (typeof(T) == typeof(Shader))
            {
                return File.Exists(path + ".shader") ? (T)(Object)new Shader(File.ReadAllText(path + ".shader")) { name = name } : null;
            }
            return File.Exists(path + ".bytes") ? (T)(Object)new TextAsset { name = name, bytes = File.ReadAllBytes(path + ".bytes") } : null;
        }
    }
}
