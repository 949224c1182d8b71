using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A friend's best zone as the server sends it, with the Facebook picture cached next to the board
/// (fb_id.png in the cache folder).
/// </summary>
[Serializable]
public class JSON_Score
{
    public string idFB;
    public string name;
    public int maxZone;

    [NonSerialized]
    public Texture2D profilePic;

    string GetTextureFilename()
    {
        return Data.cacheDirectory + "fb_" + idFB + ".png";
    }

    /// <summary>
    /// Returns false when the picture is not cached or cannot be read.
    /// </summary>
    public bool LoadTextureCache()
    {
        if (!File.Exists(GetTextureFilename()))
            return false;
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(GetTextureFilename())))
            return false;
        profilePic = texture;
        return true;
    }

    public void SaveTextureCache()
    {
        if (profilePic == null)
            return;
        File.WriteAllBytes(GetTextureFilename(), profilePic.EncodeToPNG());
    }
}

/// <summary>
/// The server's answer: {"scores":[{"idFB","name","maxZone"}]}.
/// </summary>
[Serializable]
public class JSON_Scores
{
    public List<JSON_Score> scores = new List<JSON_Score>();

    public bool Contains(string idFB)
    {
        foreach (JSON_Score score in scores)
        {
            if (score.idFB == idFB)
                return true;
        }
        return false;
    }
}
