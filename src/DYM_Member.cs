/*
 * Represents one body part of a monster and turns its texture into scene objects. The texture
 * comes either from a preset asset name or from a PNG in the cache directory named after the
 * monster id and member type. A mesh is parsed from that texture and cached as JSON, then
 * CreateGameObject builds one object, or a left and right pair for arms and legs, with a plain or
 * skinned renderer depending on whether Animate supplies bones. Generate runs the whole chain and
 * returns false instead of throwing.
 */
using UnityEngine;
using System.IO;
using DYM;

[System.Serializable]
public class DYM_Member
{
    private const bool debug = false;

    [SerializeField]
    MEMBERS_TYPE _type;
    [System.NonSerialized]
    public Texture2D texture;
    /// <summary>
    /// A non-empty value marks the member as a preset and becomes both its texture path and the
    /// name of its cached mesh file.
    /// </summary>
    public string assetFilename;

    [System.NonSerialized]
    public GameObject gameObject;
    [System.NonSerialized]
    public GameObject gameObjectLeft;
    [System.NonSerialized]
    public DYM_Monster monster;
    [System.NonSerialized]
    public DYM.Mesh mesh;

    [System.NonSerialized]
    public bool onlyAlpha;

    public DYM_Member(DYM_Monster monster, MEMBERS_TYPE type)
    {
        _type = type;
        if (monster == null)
            Debug.LogError("NULL Monster");
        this.monster = monster;
    }
    public MEMBERS_TYPE type
    {
        get
        {
            return _type;
        }
    }
    public static bool IsDouble(MEMBERS_TYPE memberType)
    {
        return memberType == MEMBERS_TYPE.ARMS || memberType == MEMBERS_TYPE.LEGS;
    }

    // FILE STORED
    public string GetJSONFilename()
    {
        // Presets share a cache file named after the asset, while other members get one per
        // monster id and member type.
        if (IsResourcesPreset())
        {
            return Data.cacheDirectory + assetFilename + ".json";
        }
        return Data.cacheDirectory + GetReference() + ".json";
    }

    /// <summary>
    /// Requires monster to be set, since the reference is built from its id.
    /// </summary>
    public string GetReference()
    {
        return monster.id + "/" + type.ToString();
    }

    public bool IsResourcesPreset()
    {
        return !string.IsNullOrEmpty(assetFilename);
    }
    public string GetTextureFilename()
    {
        if (IsResourcesPreset())
        {
            return assetFilename;
        }
        return Data.cacheDirectory + GetReference() + ".png";
    }

    /***** MAKE OBJECTS *****/
    public Texture2D LoadTexture()
    {
        texture = Utility.LoadImage(GetTextureFilename());
        if (texture == null)
            Debug.LogWarning("Cannot load texture " + GetTextureFilename());
        return texture;
    }

    /// <summary>
    /// Reads the cached mesh unless forceRecompute is set or the file is missing; otherwise it
    /// parses the texture and writes the result back to the cache. The texture field must already
    /// hold the image, which is why Generate calls LoadTexture first.
    /// </summary>
    public DYM.Mesh LoadMesh(bool forceRecompute = false)
    {
        mesh = null;
        string meshFilename = GetJSONFilename();
        if (File.Exists(meshFilename) && !forceRecompute)
            mesh = DYM.Mesh.CreateFromFile(meshFilename);

        if (mesh == null)
        {
            mesh = new DYM.Mesh();
            mesh.texture = texture;
            // Presets and alpha-only members pass true to the parser.
            mesh.ParseTexture(IsResourcesPreset() || onlyAlpha);
            mesh.Save(meshFilename);
        }
        else
        {
            mesh.texture = texture;
        }

        return mesh;
    }

    /// <summary>
    /// Makes sure the shapes folder and its per-type subfolder exist, loads the texture, builds the
    /// mesh only when none is held or a rebuild is forced, and creates the scene objects; any
    /// exception is logged and yields false.
    /// </summary>
    public bool Generate(Animate animate, bool forceRecompute = false)
    {
        try
        {
            if (!Directory.Exists(Data.cacheDirectory + "shapes"))
            {
                Directory.CreateDirectory(Data.cacheDirectory + "shapes");
            }
            if (!Directory.Exists(Data.cacheDirectory + "shapes/" + type.ToString()))
            {
                Directory.CreateDirectory(Data.cacheDirectory + "shapes/" + type.ToString());
            }
            LoadTexture();
            if (mesh == null || forceRecompute)
            {
                LoadMesh(forceRecompute);
            }

            CreateGameObject(mesh, animate);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Generate failed" + ex);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Variant driven by a StateSkinning: it returns false at once when the texture cannot be
    /// loaded, parses a mesh only when none with sub-meshes is held, neither reads nor writes the
    /// JSON cache, and skins the mesh to the full-body bones before creating the objects.
    /// </summary>
    public bool Generate(Animate animate, StateSkinning stateSkinning)
    {
        try
        {
            if (!Directory.Exists(Data.cacheDirectory + "shapes"))
            {
                Directory.CreateDirectory(Data.cacheDirectory + "shapes");
            }
            if (!Directory.Exists(Data.cacheDirectory + "shapes/" + type.ToString()))
            {
                Directory.CreateDirectory(Data.cacheDirectory + "shapes/" + type.ToString());
            }

            texture = Utility.LoadImage(GetTextureFilename());
            if (texture == null)
            {
                Debug.LogError("Cannot load texture " + GetTextureFilename());
                return false;
            }

            // The inner try logs parse and skinning failures with the asset name, apart from
            // folder errors caught by the outer one.
            try
            {
                if (mesh == null || mesh.subMeshList == null)
                {
                    mesh = new DYM.Mesh();
                    mesh.texture = texture;
                    mesh.ParseTexture(!IsResourcesPreset());
                }
                Transform[] bones = animate.GetBones(MEMBERS_TYPE.FULL_BODY, true);
                mesh.Skinning(bones, stateSkinning);
                CreateGameObject(mesh, animate);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Generate: Failed to parse " + assetFilename + " :" + ex);
                return false;
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Generate failed" + assetFilename + " " + ex);
            return false;
        }
        return true;
    }
    public void CreateGameObject(DYM.Mesh mesh, Animate animate)
    {
        // Arms and legs call ComputeMesh a second time so the left and right objects do not share
        // one Unity mesh.
        UnityEngine.Mesh unityMesh = mesh.ComputeMesh(0.1f);
        if (IsDouble(type))
        {
            GameObject newGameObject = new GameObject("Generated" + type.ToString() + "_L");
            Create(newGameObject, unityMesh, mesh, animate, true);
            UnityEngine.Mesh unityMesh2 = mesh.ComputeMesh(0.1f);
            GameObject newGameObject2 = new GameObject("Generated" + type.ToString() + "_R");
            Create(newGameObject2, unityMesh2, mesh, animate, false);
        }
        else
        {
            GameObject newGameObject = new GameObject("Generated" + type.ToString());
            Create(newGameObject, unityMesh, mesh, animate, false);
        }
    }
    public void Create(GameObject newGameObject, UnityEngine.Mesh unityMesh, DYM.Mesh mesh, Animate animate, bool left)
    {
        // The object is placed before the bones for the same side are fetched.
        animate.PlaceMember(newGameObject, type, left);

        Transform[] bones = animate.GetBones(type, left);
        // Without bones the part gets a static MeshRenderer using matBodyTrans; with bones it gets
        // a SkinnedMeshRenderer using matBody.
        if (bones == null)
        {
            MeshRenderer render = newGameObject.AddComponent<MeshRenderer>();
            // A new Material copies the shared one, so setting mainTexture affects only this part.
            render.material = new Material(Game.instance.matBodyTrans);
            render.material.mainTexture = texture;
            MeshFilter filter = newGameObject.AddComponent<MeshFilter>();
            filter.sharedMesh = unityMesh;
        }
        else
        {
            SkinnedMeshRenderer render = newGameObject.AddComponent<SkinnedMeshRenderer>();
            render.material = new Material(Game.instance.matBody);
            render.material.mainTexture = texture;
            render.sharedMesh = unityMesh;
            if (type == MEMBERS_TYPE.FULL_BODY)
            {
                mesh.SkinMesh(newGameObject, render, unityMesh, bones);
            }
            else
            {
                // Arms and legs each use a fixed set of three weights; any other type passes null.
                float[] weight = null;
                switch (type)
                {
                    case MEMBERS_TYPE.ARMS:
                        weight = new float[] { 0.45f, 0.86f, 1.00f };
                        break;
                    case MEMBERS_TYPE.LEGS:
                        weight = new float[] { 0.32f, 0.84f, 1.00f };
                        break;
                }

                mesh.SkinMesh(newGameObject, render, unityMesh, bones, weight);
            }
        }
    }

    /// <summary>
    /// Unlike LoadTexture, returns a newly loaded image without storing it in the texture field.
    /// </summary>
    public Texture2D GetTexture()
    {
        return Utility.LoadImage(GetTextureFilename());
    }
    public void RemoveCacheFile()
    {
        if (File.Exists(GetJSONFilename()))
        {
            File.Delete(GetJSONFilename());
        }
        // Preset textures are never deleted; only the per-monster PNG in the cache is.
        if (!IsResourcesPreset() && File.Exists(GetTextureFilename()))
        {
            File.Delete(GetTextureFilename());
        }
    }

    public void Save()
    {
        // Nothing is written until a mesh has been built or loaded.
        if (mesh != null)
        {
            mesh.Save(GetJSONFilename());
        }
    }

    /// <summary>
    /// Gives the same pairing as IsDouble: 2 for arms and legs, 1 otherwise.
    /// </summary>
    public static int NumberOfMembers(MEMBERS_TYPE memberType)
    {
        if (memberType == MEMBERS_TYPE.ARMS || memberType == MEMBERS_TYPE.LEGS)
        {
            return 2;
        }
        return 1;
    }
}
