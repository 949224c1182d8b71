using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DYM
{
    /// <summary>
    /// One connected opaque region of the texture: grid corners in texture pixels (y up, as
    /// GetPixels), two triangles per cell, and after Skinning two bones and weights per vertex.
    /// </summary>
    [System.Serializable]
    public class SubMesh
    {
        public List<Vector2> vertices = new List<Vector2>();
        public List<int> triangles = new List<int>();
        public List<int> boneIndices = new List<int>();
        public List<float> boneWeights = new List<float>();
    }

    /// <summary>
    /// The mesh of a body part, built from the alpha of its texture and saved as JSON beside it.
    /// </summary>
    [System.Serializable]
    public class Mesh
    {
        private const bool debug = false;
        // The longer side of the texture is cut in this many cells.
        private const int GRID = 32;

        [System.NonSerialized]
        public Texture2D texture;
        [System.NonSerialized]
        private float computedScale = 1.0f;

        public int width;
        public int height;
        public List<SubMesh> subMeshList;
        // Joints of the FULL_BODY bones in texture pixels, set by Skinning.
        public List<Vector2> joints;

        /// <summary>
        /// A cell holding an opaque pixel is part of the mesh; cells touching by a side make one
        /// SubMesh. Without onlyAlpha, white pixels count as background too.
        /// </summary>
        public void ParseTexture(bool onlyAlpha)
        {
            width = texture.width;
            height = texture.height;
            Color32[] pixels = texture.GetPixels32();
            int cell = Mathf.Max(1, Mathf.Max(width, height) / GRID);
            int nx = (width + cell - 1) / cell;
            int ny = (height + cell - 1) / cell;
            bool[] full = new bool[nx * ny];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[x + y * width];
                    if (c.a > 127 && (onlyAlpha || c.r < 240 || c.g < 240 || c.b < 240))
                    {
                        full[x / cell + (y / cell) * nx] = true;
                    }
                }
            }

            subMeshList = new List<SubMesh>();
            joints = null;
            bool[] done = new bool[nx * ny];
            Queue<int> queue = new Queue<int>();
            for (int start = 0; start < full.Length; start++)
            {
                if (!full[start] || done[start])
                    continue;
                SubMesh subMesh = new SubMesh();
                Dictionary<int, int> corners = new Dictionary<int, int>();
                done[start] = true;
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    int c = queue.Dequeue();
                    int cx = c % nx;
                    int cy = c / nx;
                    int v00 = Corner(subMesh, corners, cx, cy, nx, cell);
                    int v01 = Corner(subMesh, corners, cx, cy + 1, nx, cell);
                    int v11 = Corner(subMesh, corners, cx + 1, cy + 1, nx, cell);
                    int v10 = Corner(subMesh, corners, cx + 1, cy, nx, cell);
                    subMesh.triangles.AddRange(new int[] { v00, v01, v11, v00, v11, v10 });

                    if (cx > 0) Visit(full, done, queue, c - 1);
                    if (cx < nx - 1) Visit(full, done, queue, c + 1);
                    if (cy > 0) Visit(full, done, queue, c - nx);
                    if (cy < ny - 1) Visit(full, done, queue, c + nx);
                }
                subMeshList.Add(subMesh);
            }
            if (debug)
                Debug.Log("ParseTexture: " + subMeshList.Count + " sub meshes, cell " + cell);
        }

        private static void Visit(bool[] full, bool[] done, Queue<int> queue, int c)
        {
            if (full[c] && !done[c])
            {
                done[c] = true;
                queue.Enqueue(c);
            }
        }

        private int Corner(SubMesh subMesh, Dictionary<int, int> corners, int cx, int cy, int nx, int cell)
        {
            int key = cx + cy * (nx + 1);
            int index;
            if (!corners.TryGetValue(key, out index))
            {
                index = subMesh.vertices.Count;
                subMesh.vertices.Add(new Vector2(Mathf.Min(cx * cell, width), Mathf.Min(cy * cell, height)));
                corners.Add(key, index);
            }
            return index;
        }

        public void Save(string path)
        {
            File.WriteAllText(path, JsonUtility.ToJson(this));
        }

        public static Mesh CreateFromFile(string path)
        {
            try
            {
                Mesh mesh = JsonUtility.FromJson<Mesh>(File.ReadAllText(path));
                if (mesh == null || mesh.subMeshList == null)
                    return null;
                return mesh;
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("CreateFromFile failed " + path + " " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Weighs each vertex on the two nearest bones of the FULL_BODY skeleton. A bone runs from
        /// its parent's joint to its own joint; the joints come from the skinning screen, in the
        /// order of the bones.
        /// </summary>
        public void Skinning(Transform[] bones, StateSkinning stateSkinning)
        {
            joints = new List<Vector2>(stateSkinning.joints);
            int[] parents = new int[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                parents[i] = System.Array.IndexOf(bones, bones[i].parent);
            }
            foreach (SubMesh subMesh in subMeshList)
            {
                subMesh.boneIndices = new List<int>();
                subMesh.boneWeights = new List<float>();
                foreach (Vector2 v in subMesh.vertices)
                {
                    int best0 = 0, best1 = 0;
                    float d0 = float.MaxValue, d1 = float.MaxValue;
                    for (int i = 0; i < bones.Length; i++)
                    {
                        Vector2 a = parents[i] < 0 ? joints[i] : joints[parents[i]];
                        float d = DistanceToSegment(v, a, joints[i]);
                        if (d < d0)
                        {
                            best1 = best0; d1 = d0;
                            best0 = i; d0 = d;
                        }
                        else if (d < d1)
                        {
                            best1 = i; d1 = d;
                        }
                    }
                    float w0 = 1.0f / (d0 * d0 + 1.0f);
                    float w1 = best1 == best0 ? 0.0f : 1.0f / (d1 * d1 + 1.0f);
                    subMesh.boneIndices.Add(best0);
                    subMesh.boneIndices.Add(best1);
                    subMesh.boneWeights.Add(w0 / (w0 + w1));
                    subMesh.boneWeights.Add(w1 / (w0 + w1));
                }
            }
        }

        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0;
            return (p - (a + ab * t)).magnitude;
        }

        /// <summary>
        /// All sub meshes in one mesh, centred on the texture centre, scale units per pixel.
        /// </summary>
        public UnityEngine.Mesh ComputeMesh(float scale)
        {
            computedScale = scale;
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            foreach (SubMesh subMesh in subMeshList)
            {
                int offset = vertices.Count;
                foreach (Vector2 v in subMesh.vertices)
                {
                    vertices.Add(ToLocal(v));
                    uv.Add(new Vector2(v.x / width, v.y / height));
                }
                foreach (int t in subMesh.triangles)
                {
                    triangles.Add(offset + t);
                }
            }
            UnityEngine.Mesh unityMesh = new UnityEngine.Mesh();
            unityMesh.vertices = vertices.ToArray();
            unityMesh.uv = uv.ToArray();
            unityMesh.triangles = triangles.ToArray();
            return unityMesh;
        }

        private Vector3 ToLocal(Vector2 pixel)
        {
            return new Vector3((pixel.x - width * 0.5f) * computedScale, (pixel.y - height * 0.5f) * computedScale, 0);
        }

        /// <summary>
        /// Binds the mesh to the bones. With weight, the bones follow each other along the
        /// texture's x: a vertex at x / width below weight[i] goes to bone i (arms and legs).
        /// Without, the bones are moved to the saved joints and the Skinning weights are used.
        /// </summary>
        public void SkinMesh(GameObject gameObject, SkinnedMeshRenderer render, UnityEngine.Mesh unityMesh, Transform[] bones, float[] weight = null)
        {
            Vector2[] uv = unityMesh.uv;
            BoneWeight[] boneWeights = new BoneWeight[uv.Length];
            if (weight != null)
            {
                for (int v = 0; v < uv.Length; v++)
                {
                    int i = 0;
                    while (i < weight.Length - 1 && i < bones.Length - 1 && uv[v].x > weight[i])
                        i++;
                    boneWeights[v].boneIndex0 = i;
                    boneWeights[v].weight0 = 1.0f;
                }
            }
            else
            {
                // The bones and the object hang from the same place (Animate.PlaceMember), so a
                // bone sits at its joint less its parent's joint.
                if (joints != null && joints.Count == bones.Length)
                {
                    for (int i = 0; i < bones.Length; i++)
                    {
                        int parent = System.Array.IndexOf(bones, bones[i].parent);
                        bones[i].localPosition = ToLocal(joints[i]) - (parent < 0 ? Vector3.zero : ToLocal(joints[parent]));
                    }
                }
                int v = 0;
                foreach (SubMesh subMesh in subMeshList)
                {
                    bool skinned = subMesh.boneWeights != null && subMesh.boneWeights.Count == subMesh.vertices.Count * 2;
                    for (int j = 0; j < subMesh.vertices.Count; j++, v++)
                    {
                        boneWeights[v].boneIndex0 = skinned ? subMesh.boneIndices[j * 2] : 0;
                        boneWeights[v].weight0 = skinned ? subMesh.boneWeights[j * 2] : 1.0f;
                        boneWeights[v].boneIndex1 = skinned ? subMesh.boneIndices[j * 2 + 1] : 0;
                        boneWeights[v].weight1 = skinned ? subMesh.boneWeights[j * 2 + 1] : 0.0f;
                    }
                }
            }

            Matrix4x4[] bindposes = new Matrix4x4[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                bindposes[i] = FromTop(bones[i]) * ToTop(gameObject.transform);
            }
            unityMesh.boneWeights = boneWeights;
            unityMesh.bindposes = bindposes;
            render.bones = bones;
            render.rootBone = bones[0];
            render.sharedMesh = unityMesh;
        }

        // The matrix from t's space to its topmost parent's space, and back.
        private static Matrix4x4 ToTop(Transform t)
        {
            Matrix4x4 m = Matrix4x4.identity;
            for (; t.parent != null; t = t.parent)
            {
                m = Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale) * m;
            }
            return m;
        }

        private static Matrix4x4 FromTop(Transform t)
        {
            Matrix4x4 m = Matrix4x4.identity;
            for (; t.parent != null; t = t.parent)
            {
                Quaternion q = t.localRotation;
                Vector3 s = t.localScale;
                m = m * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1.0f / s.x, 1.0f / s.y, 1.0f / s.z))
                    * Matrix4x4.TRS(Vector3.zero, new Quaternion(-q.x, -q.y, -q.z, q.w), Vector3.one)
                    * Matrix4x4.TRS(-t.localPosition, Quaternion.identity, Vector3.one);
            }
            return m;
        }
    }
}
