// Stand-in for UnityEngine.Input: touches, mouse and keys. The player and tests set them (Tap, SetTouch,
// PressKey); each frame moves a touch from Began to Stationary, and an Ended touch is dropped the frame after.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None = 0, Escape = 27, Space = 32, Return = 13, Mouse0 = 323 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public class Gyroscope { public bool enabled { get; set; } }

    public static class Input
    {
        static readonly List<Touch> current = new List<Touch>();
        static readonly Queue<List<Touch>> scripted = new Queue<List<Touch>>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysHeld = new HashSet<KeyCode>();
        static readonly Queue<KeyCode> keyQueue = new Queue<KeyCode>();
        static readonly Gyroscope gyroscope = new Gyroscope();

        public static Touch[] touches { get { return current.ToArray(); } }
        public static int touchCount { get { return current.Count; } }
        public static Touch GetTouch(int i) { return current[i]; }
        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int b) { return b == 0 && current.Any(t => t.phase == TouchPhase.Began); }
        public static bool GetMouseButton(int b) { return b == 0 && current.Any(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled); }
        public static bool GetMouseButtonUp(int b) { return b == 0 && current.Any(t => t.phase == TouchPhase.Ended); }
        public static bool GetKeyDown(KeyCode k) { return keysDown.Contains(k); }
        public static bool GetKey(KeyCode k) { return keysHeld.Contains(k); }
        public static bool anyKeyDown { get { return keysDown.Count > 0 || GetMouseButtonDown(0); } }
        public static Gyroscope gyro { get { return gyroscope; } }

        /// A tap at a screen point: the touch begins on the next frame and ends on the one after.
        public static void Tap(Vector2 screenPoint)
        {
            var t = new Touch { fingerId = 0, position = screenPoint, tapCount = 1 };
            t.phase = TouchPhase.Began; scripted.Enqueue(new List<Touch> { t });
            t.phase = TouchPhase.Ended; scripted.Enqueue(new List<Touch> { t });
        }
        /// Sets the touches of the next frame.
        public static void SetTouch(Vector2 screenPoint, TouchPhase phase)
        {
            scripted.Enqueue(new List<Touch> { new Touch { position = screenPoint, phase = phase, tapCount = 1 } });
        }
        /// A key pressed on the next frame.
        public static void PressKey(KeyCode k) { keyQueue.Enqueue(k); }

        internal static void NextFrame()
        {
            var next = scripted.Count > 0 ? scripted.Dequeue() : current
                .Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                .Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToList();
            current.Clear(); current.AddRange(next);
            if (current.Count > 0) mousePosition = current[0].position;
            keysDown.Clear(); keysHeld.Clear();
            if (keyQueue.Count > 0) { var k = keyQueue.Dequeue(); keysDown.Add(k); keysHeld.Add(k); }
        }
        internal static void Reset() { current.Clear(); scripted.Clear(); keyQueue.Clear(); keysDown.Clear(); keysHeld.Clear(); mousePosition = Vector3.zero; }
    }
}
