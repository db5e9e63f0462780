// Serializable copy of a Vector3.
using System;
using UnityEngine;

[Serializable]
public struct Vec3
{
    public float x, y, z;

    public Vec3(Vector3 v) { x = v.x; y = v.y; z = v.z; }

    public Vector3 toVector3 => new Vector3(x, y, z);
}
