// Stand-in for the Unity engine: textures (kept pixels, an own picture format), Sprite, a WebCamTexture device with a generated picture, Animator, AnimationCurve, Mesh and renderers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int w, h;
        public virtual int width => w;
        public virtual int height => h;
    }

    public class Texture2D : Texture
    {
        Color32[] px;

        public Texture2D(int width, int height) { Reinitialize(width, height); }

        void Reinitialize(int width, int height) { w = width; h = height; px = new Color32[width * height]; }
        /// <summary>
        /// Empty because the pixels only live in px here, where Unity uploads them to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true) { }

        public Color32[] GetPixels32() => (Color32[])px.Clone();
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, px, Math.Min(colors.Length, px.Length)); }
        public void SetPixels(Color[] colors) { SetPixels32(colors.Select(ToColor32).ToArray()); }

        static Color32 ToColor32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        static byte ToByte(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);

        // The own picture format: "UTEX", width, height, then the RGBA bytes deflated.
        public byte[] EncodeToPNG() => Encode(0xFF, false);
        /// <summary>
        /// Not a real JPEG. Quality 90 or more keeps colours whole, 50 to 89 masks each channel
        /// with 0xFC (0xFF &lt;&lt; 2 cut to a byte), and anything lower masks with 0xF0. So at 75
        /// a red of 255 becomes 252, and alpha is forced to 255.
        /// </summary>
        public byte[] EncodeToJPG(int quality = 75) => Encode((byte)(0xFF << (quality >= 90 ? 0 : quality >= 50 ? 2 : 4)), true);

        byte[] Encode(byte mask, bool opaque)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write("UTEX".ToCharArray());
            bw.Write(w);
            bw.Write(h);
            byte[] raw = new byte[px.Length * 4];
            for (int i = 0; i < px.Length; i++)
            {
                raw[4 * i] = (byte)(px[i].r & mask); raw[4 * i + 1] = (byte)(px[i].g & mask);
                raw[4 * i + 2] = (byte)(px[i].b & mask); raw[4 * i + 3] = opaque ? (byte)255 : px[i].a;
            }
            using (DeflateStream z = new DeflateStream(ms, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Reads only the UTEX layout written by Encode, where Unity decodes PNG and JPG. Anything
        /// else returns false and leaves the texture as it was, since Reinitialize runs only after
        /// every check passes.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 12 || data[0] != 'U' || data[1] != 'T' || data[2] != 'E' || data[3] != 'X') return false;
            try
            {
                int width = BitConverter.ToInt32(data, 4), height = BitConverter.ToInt32(data, 8);
                MemoryStream raw = new MemoryStream();
                using (DeflateStream z = new DeflateStream(new MemoryStream(data, 12, data.Length - 12), CompressionMode.Decompress)) z.CopyTo(raw);
                byte[] b = raw.ToArray();
                if (width < 0 || height < 0 || b.Length != width * height * 4) return false;
                Reinitialize(width, height);
                for (int i = 0; i < px.Length; i++) px[i] = new Color32(b[4 * i], b[4 * i + 1], b[4 * i + 2], b[4 * i + 3]);
                return true;
            }
            catch (InvalidDataException) { return false; }
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Ignores rect and pivot and copies only the texture's name, where Unity builds the sprite
        /// from that area and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture != null ? texture.name : "" };
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    // A stand-in camera: while playing, its picture is a colour pattern that moves with time.
    public class WebCamTexture : Texture
    {
        /// <summary>
        /// Always the same two made-up devices, where Unity lists the cameras the device really
        /// has.
        /// </summary>
        public static WebCamDevice[] devices => new[] { new WebCamDevice { name = "Back Camera" }, new WebCamDevice { name = "Front Camera" } };
        public bool isPlaying { get; private set; }

        /// <summary>
        /// deviceName and requestedFPS are ignored, and a size of 0 or less falls back to 640x480,
        /// where Unity opens the named camera.
        /// </summary>
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            w = requestedWidth > 0 ? requestedWidth : 640;
            h = requestedHeight > 0 ? requestedHeight : 480;
        }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        public Color32[] GetPixels32(Color32[] colors = null)
        {
            if (colors == null || colors.Length != w * h) colors = new Color32[w * h];
            int t = (int)(Time.time * 60);
            byte blue = (byte)(128 + 127 * Math.Sin(Time.time));
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    colors[y * w + x] = new Color32((byte)(x * 255 / w + t), (byte)(y * 255 / h), blue, 255);
            return colors;
        }

        public Color[] GetPixels() => GetPixels32().Select(c => new Color(c.r / 255f, c.g / 255f, c.b / 255f, 1f)).ToArray();
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => name == this.name || name == "Base Layer." + this.name;
    }

    // Every state but "Idle" plays once for StateLength seconds, then the animator is back in "Idle".
    public class Animator : Behaviour
    {
        internal const float StateLength = 1f;
        string state = "Idle";
        float started;

        /// <summary>
        /// The trigger name is played directly as a state, where Unity sets a parameter that the
        /// controller's transitions act on.
        /// </summary>
        public void SetTrigger(string name) { Play(name, 0, 0f); }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            state = stateName;
            started = Time.time - Math.Max(0f, normalizedTime) * StateLength;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float t = (Time.time - started) / StateLength;
            if (state != "Idle" && t >= 1f) { state = "Idle"; started += StateLength; t -= 1f; }
            return new AnimatorStateInfo { name = state, normalizedTime = t };
        }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        /// <summary>
        /// Interpolates linearly between neighbouring keys, where Unity follows the keys' tangents.
        /// With keys (0,0) and (2,10), time 1 gives 5, and times outside the keys give the end
        /// values.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
                }
            return keys[keys.Length - 1].value;
        }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public int[] triangles { get => subMeshes.SelectMany(t => t).ToArray(); set => subMeshes = new List<int[]> { (int[])value.Clone() }; }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value < subMeshes.Count) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();
        public void SetTriangles(int[] triangles, int submesh) { subMeshes[submesh] = (int[])triangles.Clone(); }
    }

    public class Renderer : Component { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }
}
