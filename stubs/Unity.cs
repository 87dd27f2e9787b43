// Stand-in for Unity's UnityEngine: the value types and maths the plug-in calls.
namespace UnityEngine;

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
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

    public static Color red => new(1f, 0f, 0f);
}

public static class Mathf
{
    public static float Abs(float f) => System.Math.Abs(f);
}
