// Stand-in for the Unity engine: meshes, textures, shaders, the GUI overlay, cameras, animation and audio types.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These arrays are stored and returned as they are, so changing an element changes the
        /// mesh. Unity's mesh getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            tangents = new Vector4[0];
            triangles = new int[0];
            normals = new Vector3[0];
        }

        // Each vertex gets the normalized sum of the normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]];
                Vector3 normal = Vector3.Cross(vertices[triangles[i + 1]] - a, vertices[triangles[i + 2]] - a);
                for (int j = i; j < i + 3; j++)
                {
                    sums[triangles[j]] += normal;
                }
            }
            normals = Array.ConvertAll(sums, sum => sum.normalized);
        }
    }

    public class Texture : Object
    {
    }

    // Nothing is drawn here, so pixels are not kept.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        // Stand-in only: a shader is made with its name, and Find finds it.
        public Shader(string name)
        {
            this.name = name;
            shaders[name] = this;
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        public int maximumLOD { get; set; } = int.MaxValue;

        public static Shader Find(string name) => shaders.TryGetValue(name, out Shader shader) ? shader : null;

        internal static void Clear()
        {
            shaders.Clear();
            globalMaximumLOD = int.MaxValue;
        }
    }

    public sealed class GUITexture : Behaviour
    {
        public Color color { get; set; }
        public Texture texture { get; set; }
        public Rect pixelInset { get; set; }
    }

    public sealed class GUILayer : Behaviour
    {
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class AnimationClip : Object
    {
        // A blank placeholder clip is 0 long.
        public float length { get; set; }
    }

    public sealed class AnimationState
    {
        private readonly AnimationClip _clip;

        internal AnimationState(AnimationClip clip)
        {
            _clip = clip;
        }

        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length => _clip.length;
    }

    // Holds the clips' states; their time moves only when set, as ScreenOverlay drives it.
    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] => _states.TryGetValue(name, out AnimationState state) ? state : null;

        public void AddClip(AnimationClip clip, string newName) => _states[newName] = new AnimationState(clip);

        // Plays the named clip, stopping (rewinding) the others.
        public bool Play(string animation)
        {
            foreach (KeyValuePair<string, AnimationState> state in _states)
            {
                if (state.Key != animation)
                {
                    state.Value.time = 0;
                }
            }
            return _states.ContainsKey(animation);
        }

        public void Stop()
        {
            foreach (AnimationState state in _states.Values)
            {
                state.time = 0;
            }
        }
    }

    [Serializable]
    public class AnimationCurve
    {
    }

    public class AudioClip : Object
    {
    }
}
