// Stand-in for UnityEngine's meshes, renderers, particles and audio: Mesh, BoneWeight, Renderer, MeshFilter,
// MeshRenderer, SkinnedMeshRenderer, ParticleSystem, AudioClip, AudioSource. Plain holders: nothing is drawn
// and no sound is played.

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain property here, unlike Unity, where reading material makes a copy of the shared
        /// material for this renderer.
        /// </summary>
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            internal ParticleSystem system;
            public Color startColor { get { return system.startColor; } set { system.startColor = value; } }
        }

        Color startColor = Color.white;

        public MainModule main { get { return new MainModule { system = this }; } }
        public float time { get; set; }

        /// <summary>
        /// Does nothing, unlike Unity, which starts the system emitting.
        /// </summary>
        public void Play() { }
        public void Play(bool withChildren) { }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    // Plays nothing: it keeps the clip and whether it is playing.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
