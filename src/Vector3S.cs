/*
 * A serializable x, y, z struct with implicit conversions to and from Unity's Vector3, so either
 * type can be passed where the other is expected. It also offers squared distance and a labelled
 * ToString.
 */
using UnityEngine;


[System.Serializable]
public struct Vector3S
    {
        public float x;
        public float y;
        public float z;

        public Vector3S(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public Vector3S(Vector3 vector3)
        {
            x = vector3.x;
            y = vector3.y;
            z = vector3.z;
        }

        private Vector3 GetVector3()
        {
            return new Vector3 (x, y, z);
        }

        public static implicit operator Vector3S(Vector3 v3)
        {
            return new Vector3S(v3);
        }

        /// <summary>
        /// Builds a fresh Vector3 through the private GetVector3.
        /// </summary>
        public static implicit operator Vector3(Vector3S point)
        {
            return point.GetVector3();
        }

        /// <summary>
        /// Squared distance skips the square root, so it should be compared with squared
        /// thresholds: points 3 and 4 apart on two axes give 25.
        /// </summary>
        public float SqrDistance(Vector3S pt)
        {
            return (pt.x - x) * (pt.x - x) + (pt.y - y) * (pt.y - y) + (pt.z - z) * (pt.z - z);
        }

        public float SqrDistance(Vector3 pt)
        {
            return (pt.x - x) * (pt.x - x) + (pt.y - y) * (pt.y - y) + (pt.z - z) * (pt.z - z);
        }

        public override string ToString()
        {
            return "Vector3D_S(" + x + ", " + y + ", " + z + ")";
        }
}
