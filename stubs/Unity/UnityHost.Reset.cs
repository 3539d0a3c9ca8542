// Stand-in for the Unity player loop (not the real engine): a fresh start, so one process can run one game after another.
namespace UnityEngine
{
    public static partial class UnityHost
    {
        // Every object is gone (without messages), clocks, input, screen and GUI records are back at their start.
        public static void Reset()
        {
            foreach (var o in Object.LiveOf<Object>()) if (o) { o.destroyed = true; }
            lock (Object.Live) Object.Live.Clear();
            lock (Collider.All) Collider.All.Clear();
            Object.PendingDestroy.Clear();
            Time.frameCount = 0; Time.time = Time.unscaledTime = Time.realtimeSinceStartup = 0f;
            Input.Held.Clear(); Input.Down.Clear(); Input.Up.Clear();
            Input.mousePosition = Vector3.zero; Input.mouseScrollDelta = Vector2.zero;
            GUI.Drawn.Clear();
            SetScreen(1920, 1080);
        }
    }
}
