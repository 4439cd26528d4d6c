// Stand-in for Unity's math types: real math, the members the plugin and the other stand-ins call.
using System;

namespace UnityEngine;

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public float sqrMagnitude => x * x + y * y;
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 forward => new(0f, 0f, 1f);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : default;

    public void Normalize() => this = normalized;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);

    private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    /// <summary>
    /// Turns current toward target by at most maxRadiansDelta, and moves its length toward the
    /// target's by at most maxMagnitudeDelta.
    /// </summary>
    public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
    {
        float length = Mathf.MoveTowards(current.magnitude, target.magnitude, maxMagnitudeDelta);
        Vector3 from = current.normalized;
        Vector3 to = target.normalized;
        if (from.sqrMagnitude == 0f || to.sqrMagnitude == 0f)
        {
            return (from.sqrMagnitude == 0f ? to : from) * length;
        }

        float cos = Math.Clamp(Dot(from, to), -1f, 1f);
        float angle = MathF.Acos(cos);
        if (angle <= maxRadiansDelta)
        {
            return to * length;
        }

        // The unit vector at right angles to from in the plane of the turn; for opposite vectors
        // any right angle will do, so the turn goes around the up axis.
        Vector3 side = (to + from * -cos).normalized;
        if (side.sqrMagnitude == 0f)
        {
            side = new Vector3(from.z, 0f, -from.x).normalized;
        }
        return (from * MathF.Cos(maxRadiansDelta) + side * MathF.Sin(maxRadiansDelta)) * length;
    }
}

public struct Quaternion
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    /// <summary>Rotates the vector: v + 2w(q x v) + 2q x (q x v).</summary>
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new(q.x, q.y, q.z);
        Vector3 t = Cross(u, v) * 2f;
        return v + t * q.w + Cross(u, t);
    }

    private static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f;

    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

    public static float MoveTowards(float current, float target, float maxDelta) =>
        Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
}

public struct Rect
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }
}
