/*
 * Carries a point with an index and a distance and angle, and tests whether the point lies inside
 * a triangle using only x and y.
 */
using UnityEngine;

[System.Serializable]
public class Point3D
{
    public float distance;
    public Vector3 pt;
    public int index;
    public float angle;

    public Point3D(float _distance, Vector3 _pt, int _index, float _angle)
    {
        distance = _distance;
        pt = _pt;
        index = _index;
        angle = _angle;
    }

    public Point3D(Vector3 _pt, int _index)
    {
        // Distance and angle start at float.MaxValue, so any computed value compares below them.
        distance = float.MaxValue;
        angle = float.MaxValue;
        pt = _pt;
        index = _index;
    }

    public override string ToString()
    {
        return "Distance = " + distance + ", Point = " + pt + ", Angle = " + angle + " Index = " + index;
    }

    public bool PointInTriangle (Point3D v1, Point3D v2, Point3D v3)
    {
        float d1, d2, d3;
        bool allPositive, allNegative;

        d1 = sign (v1.pt, v2.pt, this.pt);
        d2 = sign (v2.pt, v3.pt, this.pt);
        d3 = sign (v3.pt, v1.pt, this.pt);

        // Inside means all three edge tests share a sign, which works for either winding order; a
        // point on an edge, or any degenerate triangle, produces a zero and returns false.
        allPositive = (d1 > 0) && (d2 > 0) && (d3 > 0);
        allNegative = (d1 < 0) && (d2 < 0) && (d3 < 0);

        return allPositive || allNegative;
    }

    float sign (Vector3 p1, Vector3 p2, Vector3 p3) {
        // Twice the signed area of triangle p1 p2 p3 in the xy plane; z is ignored.
        return (p1.x * (p2.y - p3.y)) + (p2.x * (p3.y - p1.y)) + (p3.x * (p1.y - p2.y));
    }
}
