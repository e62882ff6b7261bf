// Stand-in for Unity's drawing, sound and animation types (Camera, Renderer, Mesh, Material, textures, TextMesh,
// ParticleSystem, Animator, AudioSource, AudioMixer): nothing is drawn or heard; each keeps what it is given and
// counts or records what it is asked to do, for tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;
        public RenderTexture targetTexture;

        /// <summary>Draws nothing.</summary>
        public void Render() { }

        /// <summary>
        /// Perspective camera: the point v.z units in front of the camera, where v.x and v.y (0..1) span the view.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float halfHeight = v.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            var local = new Vector3((v.x * 2f - 1f) * halfWidth, (v.y * 2f - 1f) * halfHeight, v.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;

        private Material materialValue;
        [NonSerialized] private bool materialIsOwn;

        /// <summary>
        /// This renderer's own material: as in Unity, the first read copies a shared one, so changing it changes
        /// only this renderer. A renderer without one gets a new default material.
        /// </summary>
        public Material material
        {
            get
            {
                if (materialValue == null) materialValue = new Material();
                else if (!materialIsOwn) materialValue = new Material(materialValue);
                materialIsOwn = true;
                return materialValue;
            }
            set
            {
                materialValue = value;
                materialIsOwn = true;
            }
        }

        /// <summary>A unit box around the object, scaled by its world scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        private Vector3[] verticesValue = new Vector3[0];
        private Vector3[] normalsValue = new Vector3[0];
        private Vector2[] uvValue = new Vector2[0];
        private int[] trianglesValue = new int[0];

        public Vector3[] vertices { get { return (Vector3[])verticesValue.Clone(); } }
        /// <summary>The triangles of submesh 0.</summary>
        public int[] triangles { get { return (int[])trianglesValue.Clone(); } }

        public void SetVertices(List<Vector3> inVertices) { verticesValue = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normalsValue = inNormals.ToArray(); }

        /// <summary>Only channel 0 is kept.</summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0) uvValue = uvs.ToArray();
        }

        /// <summary>Only submesh 0 is kept. Indices beyond the vertices are refused with an error, as in Unity.</summary>
        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            foreach (int i in inTriangles)
            {
                if (i < 0 || i >= verticesValue.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }
            if (inTriangles.Count % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }
            if (submesh == 0) trianglesValue = inTriangles.ToArray();
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureScale = Vector2.one;

        public Material() { }

        /// <summary>A copy of another material, named as Unity names instances.</summary>
        public Material(Material source)
        {
            name = source.name + " (Instance)";
            color = source.color;
            mainTextureScale = source.mainTextureScale;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { ARGB32 = 5 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>Nothing was drawn, so the pixels stay blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        public void Apply() { }

        /// <summary>A valid PNG of the texture's size, every pixel transparent black.</summary>
        public byte[] EncodeToPNG()
        {
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

                var header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;  // bits per channel
                header[9] = 6;  // RGBA
                WriteChunk(png, "IHDR", header);

                using (var pixels = new MemoryStream())
                {
                    using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                    {
                        var row = new byte[1 + width * 4]; // filter byte 0, then zero pixels
                        for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
                    }
                    WriteChunk(png, "IDAT", pixels.ToArray());
                }

                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream output, string type, byte[] data)
        {
            var buffer = new byte[12 + data.Length];
            WriteBigEndian(buffer, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) buffer[4 + i] = (byte)type[i];
            Array.Copy(data, 0, buffer, 8, data.Length);
            WriteBigEndian(buffer, 8 + data.Length, Crc32(buffer, 4, 4 + data.Length));
            output.Write(buffer, 0, buffer.Length);
        }

        private static uint[] crcTable;

        // CRC-32 as PNG uses it (polynomial 0xEDB88320), over the chunk type and data.
        private static uint Crc32(byte[] data, int offset, int count)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public class RenderTexture : Texture
    {
        private static RenderTexture activeValue;
        private bool created = true;

        static RenderTexture()
        {
            Host.Resetting += () => activeValue = null;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>The render texture that reads come from; null means the screen.</summary>
        public static RenderTexture active { get { return activeValue; } set { activeValue = value; } }

        /// <summary>True until Release().</summary>
        public bool IsCreated() { return created; }

        public void Release() { created = false; }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public class Sprite : Object { }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;

        [NonSerialized] private bool playing;
        private MinMaxCurve emissionRate = new MinMaxCurve(10f);

        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; }
        public void Stop() { playing = false; }

        /// <summary>A view onto this particle system's emission settings; changes made through it stay.</summary>
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve rate
            {
                get { return system.emissionRate; }
                set { system.emissionRate = value; }
            }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }
        }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        [NonSerialized] private string currentState;

        /// <summary>The state last given to Play, or null (stand-in only).</summary>
        public string currentStateName { get { return currentState; } }

        public void Play(string stateName) { currentState = stateName; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimationClip : Object
    {
        /// <summary>Length in seconds.</summary>
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;

        [NonSerialized] private bool playing, paused;
        [NonSerialized] private float timeValue;
        [NonSerialized] private int playCountValue;

        /// <summary>Playback position in seconds; nothing advances it, Stop sets it to 0.</summary>
        public float time { get { return timeValue; } set { timeValue = value; } }

        public bool isPlaying { get { return playing; } }

        /// <summary>How many times Play() started this source (stand-in only).</summary>
        public int playCount { get { return playCountValue; } }

        /// <summary>As in Unity, a disabled or inactive source does not play.</summary>
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = true;
            paused = false;
            playCountValue++;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            timeValue = 0f;
        }

        public void Pause()
        {
            if (!playing) return;
            playing = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            playing = true;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized] private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>Stores the value; always succeeds.</summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        /// <summary>The value last set under this name; false (and 0) when none was.</summary>
        public bool GetFloat(string name, out float value)
        {
            return values.TryGetValue(name, out value);
        }
    }
}
