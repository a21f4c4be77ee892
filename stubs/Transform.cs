// Stand-in for Unity (not the engine): Transform, Vector3, Quaternion, Color, Mathf and Random as
// the game's scripts call them. Parents move and turn their children; their scale is not applied.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>Setting it keeps the local values, as SetParent(parent, false) does.</summary>
        public Transform parent
        {
            get => parentTransform;
            // Unity's parent property instead keeps the world position, rotation and scale, and
            // changes the local values to fit.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Quaternion turn = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = localRotation * turn;
            else rotation = turn * rotation;
        }

        public void SetAsLastSibling()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public override string ToString() => FormattableString.Invariant($"({x:0.###}, {y:0.###}, {z:0.###})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Turns about z, then x, then y, as Unity does.</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(y, 0f, 1f, 0f) * Axis(x, 1f, 0f, 0f) * Axis(z, 0f, 0f, 1f);

        static Quaternion Axis(float degrees, float ax, float ay, float az)
        {
            float half = degrees * MathF.PI / 360f, sin = MathF.Sin(half);
            return new Quaternion(ax * sin, ay * sin, az * sin, MathF.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Vector3.Cross(axis, v);
            return v + q.w * t + Vector3.Cross(axis, t);
        }

        /// <summary>Angles in 0..360, read back in the same z, x, y order.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float m12 = 2f * (y * z - w * x);
                float ex = MathF.Asin(Math.Clamp(-m12, -1f, 1f)), ey, ez = 0f;
                if (MathF.Abs(m12) < 0.99999f)
                {
                    ey = MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                    ez = MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
                }
                else
                {
                    // Шарнирный замок: весь поворот вокруг вертикали отдаём y
                    ey = MathF.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
                }
                return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
            }
        }

        static float Degrees(float radians)
        {
            float d = radians * 180f / MathF.PI;
            d -= MathF.Floor(d / 360f) * 360f;
            return d >= 359.9999f ? 0f : d;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString() => FormattableString.Invariant($"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})");
    }

    public static class Mathf
    {
        public static float Abs(float f) => MathF.Abs(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        public static float LerpAngle(float a, float b, float t)
        {
            float delta = (b - a) - MathF.Floor((b - a) / 360f) * 360f;
            if (delta > 180f) delta -= 360f;
            return a + delta * Clamp01(t);
        }

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }

        /// <summary>2D gradient noise in 0..1: random unit gradients on an integer lattice, blended smoothly.</summary>
        public static float PerlinNoise(float x, float y)
        {
            // The lattice hash and gradients belong to this stub, so its values need not match
            // Unity's PerlinNoise at the same coordinates.
            int x0 = FloorToInt(x), y0 = FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            float u = Fade(fx), v = Fade(fy);
            float bottom = Lerp(Corner(x0, y0, fx, fy), Corner(x0 + 1, y0, fx - 1f, fy), u);
            float top = Lerp(Corner(x0, y0 + 1, fx, fy - 1f), Corner(x0 + 1, y0 + 1, fx - 1f, fy - 1f), u);
            return Clamp01(0.5f + Lerp(bottom, top, v) * 0.70710678f);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        static float Corner(int ix, int iy, float dx, float dy)
        {
            uint h = (uint)ix * 73856093u ^ (uint)iy * 19349663u;
            h = (h ^ (h >> 13)) * 1274126177u;
            float angle = (h & 1023) * (MathF.PI * 2f / 1024f);
            return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
        }
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        public static float value => (float)generator.NextDouble();
        /// <summary>
        /// Unity can return maxInclusive itself. Here NextDouble stays below 1, so the result can
        /// equal min but never max.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }
}
