/*
 * Independent static helpers: 2D geometry on Vector2 points, loading and saving textures, laying
 * out a UI line between two RectTransforms, building a bracketed list string, and measuring a
 * RectTransform's screen rectangle. GetScreenRect reads the render mode and camera of
 * Game.instance.canvas.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Utility {

    /// <summary>
    /// When true, LoadImage logs each call and each resource load.
    /// </summary>
    private static bool debug = false;

    public static Vector2 GetPoint60(Vector2 point0, Vector2 point1) {
        Vector2 diff = point1 - point0;
        // The perpendicular (-dy, dx) scaled by sin(-60°) ≈ -0.866 is the height of an equilateral
        // triangle on the segment, so the result is its third vertex. For (0,0) and (2,0) it gives
        // (1, -1.732), which is 2 away from both points.
        Vector2 h = Mathf.Sin(-60 * Mathf.PI / 180)* new Vector2(- diff.y, diff.x);
        return point0 + 0.5f * diff + h;
    }

    public static bool AreLineSegmentsIntersectingDotProduct(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4) {
        bool  intersecting = false;
        // Each segment's endpoints must lie strictly on opposite sides of the other segment's
        // line, so touching endpoints or collinear segments count as not intersecting.
        if (IsPointsOnDifferentSides(p1, p2, p3, p4) == true
            && IsPointsOnDifferentSides(p3, p4, p1, p2) == true) {  intersecting = true;   }

        return intersecting;
    }

    private static bool IsPointsOnDifferentSides(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4) {
        bool sides = false;
        Vector3 direction = p2 - p1;
        // Vector2 inputs widen with z = 0, so this normal is (-dy, dx, 0) and the dot product is
        // the cross product dx * vy - dy * vx.
        Vector3 normal = new Vector3(-direction.y, direction.x, direction.z);
        float sideP3 = Vector3.Dot(normal, p3 - p1);
        float sideP4 = Vector3.Dot(normal, p4 - p1);
        // A product of zero means a point lies exactly on the line, and that counts as the same
        // side.
        if (sideP3 * sideP4 < 0) {  sides = true;   }
        return sides;
    }

    public static Texture2D LoadImage(string filename)   {
        if (string.IsNullOrEmpty(filename))   {
            Debug.LogError("invalid filename");
            return null;
        }
        if (debug)
            Debug.Log("LoadImage(" + filename + ")");
        // Names starting with "shapes" load through Unity Resources, which returns null when
        // nothing is found; all other names are read from disk.
        if (filename.StartsWith("shapes"))   {
            if (debug)
                Debug.Log("LoadImage: Load ressource " + filename);
            return Resources.Load<Texture2D>(filename);
        }
        if (!File.Exists(filename))   {
            Debug.LogError("File doesn't exist " + filename);
            return null;
        }
        byte[] data = File.ReadAllBytes(filename);
        if (data == null)   {
            Debug.LogError("Failed to load " + filename);
            return null;
        }
        // Texture2D.LoadImage resizes the texture to the decoded image, so the 4x4 size does not
        // last once decoding succeeds.
        Texture2D texture = new Texture2D(4, 4);
        texture.LoadImage(data);
        return texture;
    }

    public static bool SaveImage(string filename, Texture2D texture)
    {
        if (string.IsNullOrEmpty(filename))
        {
            Debug.LogError("invalid filename");
            return false;
        }
        try
        {
            // Encoding and writing both sit inside the try, so a failure in either is logged and
            // reported as false.
            byte[] png = texture.EncodeToPNG();
            File.WriteAllBytes(filename, png);
        }
        catch (System.Exception e)
        {
            Debug.LogError("SaveImage failed: " + e);
            return false;
        }
        return true;
    }

    public static void SetLine(RectTransform line, RectTransform source, RectTransform dest, float height = 6) {
        Vector3 delta = source.anchoredPosition - dest.anchoredPosition;
        line.sizeDelta = new Vector2(delta.magnitude, height);
        line.pivot = new Vector2(0, 0.5f);
        line.localPosition = source.localPosition;
        float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
        line.localRotation = Quaternion.Euler(0, 0, angle + 180);
    }

    public static string ToJSON(List<string> list) {
        StringBuilder sb = new StringBuilder();
        sb.Append("[");
        bool addSep = false;
        if (list != null) {
            // Items are appended verbatim with no quoting or escaping, so a list of a and b gives
            // "[a, b]", and a null or empty list gives "[]".
            foreach (string str in list) {
                if (addSep)
                    sb.Append(", ");
                else
                    addSep = true;
                sb.Append(str);
            }
        }

        sb.Append("]");

        return sb.ToString();
    }

    public static Rect GetScreenRect(RectTransform rectTransform) {
        Vector3[] corners = new Vector3[4];
        Vector3[] screenCorners = new Vector3[2];

        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order,
        // so corners 1 and 3 are top-left and bottom-right.
        rectTransform.GetWorldCorners(corners);

        // Overlay canvases convert with a null camera; the other two modes need the canvas camera.
        if (Game.instance.canvas.renderMode == RenderMode.ScreenSpaceCamera || Game.instance.canvas.renderMode == RenderMode.WorldSpace) {
            screenCorners [0] = RectTransformUtility.WorldToScreenPoint (Game.instance.canvas.worldCamera, corners [1]);
            screenCorners [1] = RectTransformUtility.WorldToScreenPoint (Game.instance.canvas.worldCamera, corners [3]);
        } else {
            screenCorners[0] = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
            screenCorners[1] = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
        }

        // Screen y grows upward, so the size height is negative. Taking its absolute value and
        // moving y down makes the rect start at the bottom-left: top-left (100,300) and
        // bottom-right (200,250) give (100, 250, 100, 50).
        var rect = new Rect(screenCorners [0], screenCorners [1] - screenCorners [0]);
        rect.height = Mathf.Abs(rect.height);
        rect.y -= rect.height;
        return rect;
    }
}
