using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Graph API answer to "/me/friends": {"data":[{"name","id"}], ...}.
/// </summary>
[Serializable]
public class FB_FriendsResponse
{
    public List<FB_User> data;

    public static FB_FriendsResponse CreateFromJSON(string json)
    {
        return JsonUtility.FromJson<FB_FriendsResponse>(json);
    }
}

[Serializable]
public class FB_User
{
    public string id;
    public string name;
}
