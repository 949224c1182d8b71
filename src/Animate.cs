using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The skeleton of a generated monster, built under its object on first use. The feet stand on
/// the object's origin; sizes are those of a 128 pixel shape at 0.1 unit per pixel. Arms and
/// legs run along their texture's x, from the shoulder or hip to the hand or foot; the left
/// ones hang from a mirrored slot. BODY and HEAD have no bones.
/// </summary>
public class Animate : MonoBehaviour
{
    private const float MEMBER_LENGTH = 12.8f;

    // FULL_BODY bones, in the order StateSkinning gives their joints, and their parents.
    private static readonly string[] fullBodyBones = { "HIPS", "CHEST", "HEAD", "HAND_L", "HAND_R", "FOOT_L", "FOOT_R" };
    private static readonly int[] fullBodyParents = { -1, 0, 1, 1, 1, 0, 0 };

    private Dictionary<string, Transform> slots;
    private Dictionary<string, Transform[]> bones;

    public Transform[] GetBones(MEMBERS_TYPE type, bool left)
    {
        Build();
        Transform[] result;
        bones.TryGetValue(GetKey(type, left), out result);
        return result;
    }

    public void PlaceMember(GameObject member, MEMBERS_TYPE type, bool left)
    {
        Build();
        member.transform.SetParent(slots[GetKey(type, left)], false);
        member.transform.localRotation = Quaternion.identity;
        member.transform.localScale = Vector3.one;
        if (DYM_Member.IsDouble(type))
        {
            // The mesh is centred on its texture: its start is half a length back.
            member.transform.localPosition = new Vector3(MEMBER_LENGTH * 0.5f, 0, 0);
        }
        else
        {
            member.transform.localPosition = Vector3.zero;
        }
    }

    private static string GetKey(MEMBERS_TYPE type, bool left)
    {
        return DYM_Member.IsDouble(type) ? type.ToString() + (left ? "_L" : "_R") : type.ToString();
    }

    private void Build()
    {
        if (slots != null)
            return;
        slots = new Dictionary<string, Transform>();
        bones = new Dictionary<string, Transform[]>();

        AddSlot(GetKey(MEMBERS_TYPE.BODY, false), new Vector3(0, 17.6f, 0), 0, Vector3.one);
        AddSlot(GetKey(MEMBERS_TYPE.HEAD, false), new Vector3(0, 29.5f, -0.1f), 0, Vector3.one);
        AddLimb(MEMBERS_TYPE.ARMS, false, new Vector3(5.5f, 21.3f, -0.2f), 0, new Vector3(1, 1, 1), new float[] { 0.45f, 0.86f });
        AddLimb(MEMBERS_TYPE.ARMS, true, new Vector3(-5.5f, 21.3f, -0.2f), 0, new Vector3(-1, 1, 1), new float[] { 0.45f, 0.86f });
        AddLimb(MEMBERS_TYPE.LEGS, false, new Vector3(3.5f, 12.8f, 0.1f), -90, new Vector3(1, 1, 1), new float[] { 0.32f, 0.84f });
        AddLimb(MEMBERS_TYPE.LEGS, true, new Vector3(-3.5f, 12.8f, 0.1f), -90, new Vector3(1, -1, 1), new float[] { 0.32f, 0.84f });

        // FULL_BODY: the mesh keeps its own centre; Mesh.SkinMesh moves the bones to its joints.
        Transform fullBody = AddSlot(GetKey(MEMBERS_TYPE.FULL_BODY, true), Vector3.zero, 0, Vector3.one);
        Transform[] fullBones = new Transform[fullBodyBones.Length];
        for (int i = 0; i < fullBones.Length; i++)
        {
            fullBones[i] = new GameObject(fullBodyBones[i]).transform;
            fullBones[i].SetParent(fullBodyParents[i] < 0 ? fullBody : fullBones[fullBodyParents[i]], false);
        }
        bones[GetKey(MEMBERS_TYPE.FULL_BODY, true)] = fullBones;
    }

    private Transform AddSlot(string key, Vector3 position, float angle, Vector3 scale)
    {
        Transform slot = new GameObject(key).transform;
        slot.SetParent(transform, false);
        slot.localPosition = position;
        slot.localRotation = Quaternion.Euler(0, 0, angle);
        slot.localScale = scale;
        slots[key] = slot;
        return slot;
    }

    // Three bones in a chain along the slot's x, starting at the given fractions of the length.
    private void AddLimb(MEMBERS_TYPE type, bool left, Vector3 position, float angle, Vector3 scale, float[] starts)
    {
        string key = GetKey(type, left);
        Transform parent = AddSlot(key, position, angle, scale);
        Transform[] limb = new Transform[3];
        float previous = 0;
        for (int i = 0; i < limb.Length; i++)
        {
            float start = i == 0 ? 0 : starts[i - 1];
            limb[i] = new GameObject(key + "_" + i).transform;
            limb[i].SetParent(parent, false);
            limb[i].localPosition = new Vector3((start - previous) * MEMBER_LENGTH, 0, 0);
            parent = limb[i];
            previous = start;
        }
        bones[key] = limb;
    }
}
