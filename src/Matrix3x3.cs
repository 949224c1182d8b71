/*
 * Stores the nine entries in a row-major array; matrices chain with the * operator and act on a
 * colour held as a Vector3 through MultiplyVector.
 */
using UnityEngine;

/// <summary>
/// A 3x3 matrix, given row by row, for colour space transforms.
/// </summary>
public class Matrix3x3
{
    float[,] m = new float[3, 3];

    public Matrix3x3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
    {
        m[0, 0] = m00; m[0, 1] = m01; m[0, 2] = m02;
        m[1, 0] = m10; m[1, 1] = m11; m[1, 2] = m12;
        m[2, 0] = m20; m[2, 1] = m21; m[2, 2] = m22;
    }

    public static Matrix3x3 operator *(Matrix3x3 a, Matrix3x3 b)
    {
        // Starts from zeros because each product entry is summed into: r[i,j] is row i of a times
        // column j of b.
        Matrix3x3 r = new Matrix3x3(0, 0, 0, 0, 0, 0, 0, 0, 0);
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                for (int k = 0; k < 3; k++)
                    r.m[i, j] += a.m[i, k] * b.m[k, j];
        return r;
    }

    /// <summary>
    /// Treats v as a column, so applying a*b means applying b first, then a.
    /// </summary>
    public Vector3 MultiplyVector(Vector3 v)
    {
        return new Vector3(
            m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z,
            m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z,
            m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z);
    }
}
