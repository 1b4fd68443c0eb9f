// Stand-in for the Unity engine's core module. The host sets the frame time, the ground and bodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Equality here is exact per component; Unity's == counts nearly equal vectors as equal.
    /// </summary>
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 down => new Vector3(0f, -1f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0f, Math.Min(1f, t));

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }

        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Time
    {
        /// <summary>
        /// Settable here and 0 until the host sets it; in Unity deltaTime is read-only and set by
        /// the engine.
        /// </summary>
        public static float deltaTime { get; set; }
    }

    public enum KeyCode
    {
        Space,
        RightControl,
        LeftControl
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static Color fogColor { get; set; } = Color.gray;
    }

    public class Transform
    {
        public Vector3 position { get; set; }
    }

    public class GameObject
    {
        public int layer { get; set; }
    }

    public class MonoBehaviour
    {
        public Transform transform { get; } = new Transform();
        public GameObject gameObject { get; } = new GameObject();
    }

    public class Rigidbody
    {
        public Vector3 linearVelocity { get; set; }
    }

    public record struct RaycastHit(Vector3 point);

    public static class Physics
    {
        public static readonly List<float> groundHeights = new List<float>();
        public static readonly List<MonoBehaviour> bodies = new List<MonoBehaviour>();

        // Rays go straight down. The ground is on layer 0; a body is 1.8 tall from its transform
        // up, and a ray that starts inside it leaves it unhit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            var heights = new List<float>();
            if ((layerMask & 1) != 0) heights.AddRange(groundHeights);
            foreach (MonoBehaviour body in bodies)
            {
                Vector3 feet = body.transform.position;
                if ((layerMask >> body.gameObject.layer & 1) != 0 && feet.x == origin.x && feet.z == origin.z) heights.Add(feet.y + 1.8f);
            }
            float top = heights.FindAll(y => y < origin.y && y >= origin.y - maxDistance).DefaultIfEmpty(float.NaN).Max();
            // On a miss the point's y is NaN; Unity leaves the hit at its default, all zeros.
            hit = new RaycastHit(new Vector3(origin.x, top, origin.z));
            return !float.IsNaN(top);
        }
    }
}
