/*
 * Keeps the ordered list of members that make up a monster's appearance. It creates each member
 * bound to the owning monster, finds members by type, saves each one and rolls a random aspect.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class DYM_Body
{
    /// <summary>
    /// Not serialized, so a deserialized body has no monster until one is assigned.
    /// </summary>
    [System.NonSerialized]
    public DYM_Monster monster;
    public List<DYM_Member> members = new List<DYM_Member>();
    public DYM_Body(DYM_Monster monster)
    {
        if (monster == null)
            Debug.LogError("NULL Monster");
        this.monster = monster;
    }

    public DYM_Member CreateMember(MEMBERS_TYPE type)
    {
        DYM_Member member = new DYM_Member(monster, type);
        members.Add(member);
        return member;
    }
    public DYM_Member FindMember(MEMBERS_TYPE type)
    {
        foreach (DYM_Member m in members)
        {
            if (m.type == type)
                return m;
        }
        return null;
    }
    public void Save()
    {
        foreach (DYM_Member m in members)
        {
            m.Save();
        }
    }

    public int GetNumbeOfMembers()
    {
        return members.Count;
    }
    public bool IsSkinned()
    {
        // Only the first member is checked: a body counts as skinned when it starts with a
        // full-body member.
        return members.Count > 0 && members[0].type == MEMBERS_TYPE.FULL_BODY;
    }
    public void Reset()
    {
        members.Clear();
    }

    /// <summary>
    /// Rebuilds one member per enum value from BODY to LEGS inclusive. The texture index is drawn
    /// below 2 + zone / 25, capped at the available count, so zone 50 allows indices 0 to 3 while
    /// the default zone lets every texture be picked.
    /// </summary>
    public void CreateRandomAspect(int zone = 10000)
    {
        Reset();
        for (MEMBERS_TYPE type = MEMBERS_TYPE.BODY; type <= MEMBERS_TYPE.LEGS; type++)
        {
            var member = CreateMember(type);
            int maxTextureNbr = StateCreateMonster.GetNumberOfTextures(type);
            member.assetFilename = StateCreateMonster.GetTextureName(
                type, Random.Range(0, Mathf.Min(2 + zone / 25, maxTextureNbr)));
        }
    }
}
