/*
 * Stand-in for Unity's value types and math (UnityEngine: Vector2, Rect, Color, Quaternion,
 * Mathf), only the members the launch scene uses.
 */
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);

        /// <summary>
        /// Each part is printed in full float form here, while Unity's Vector2 rounds it to a fixed
        /// count of decimals.
        /// </summary>
        public override string ToString() => "(" + x + ", " + y + ")";
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 min => new Vector2(x, y);

        public Vector2 max => new Vector2(x + width, y + height);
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

        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        // Rotates about z, then x, then y (angles in degrees), Unity's order.
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Math.PI / 360d, hy = y * Math.PI / 360d, hz = z * Math.PI / 360d;
            double cx = Math.Cos(hx), sx = Math.Sin(hx), cy = Math.Cos(hy), sy = Math.Sin(hy), cz = Math.Cos(hz), sz = Math.Sin(hz);
            return new Quaternion
            {
                x = (float)(cy * sx * cz + sy * cx * sz),
                y = (float)(sy * cx * cz - cy * sx * sz),
                z = (float)(cy * cx * sz - sy * sx * cz),
                w = (float)(cy * cx * cz + sy * sx * sz),
            };
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);

        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static float Sin(float f) => MathF.Sin(f);

        public static int FloorToInt(float f) => (int)MathF.Floor(f);

        /// <summary>
        /// A NaN difference throws here, because Math.Sign rejects NaN, while Unity's MoveTowards
        /// does not throw.
        /// </summary>
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }
}
