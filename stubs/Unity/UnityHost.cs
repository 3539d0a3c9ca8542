// Stand-in for the Unity player loop (not the real engine): what a host calls to run frames, feed input, size the screen, read GUI drawing and quit.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class UnityHost
    {
        public const float FrameSeconds = 1f / 60f;

        // Input for the next frame: a key or button goes down (and stays held) or comes up; down and up edges last one frame.
        public static void KeyDown(KeyCode key) { if (Input.Held.Add(key)) Input.Down.Add(key); }
        public static void KeyUp(KeyCode key) { if (Input.Held.Remove(key)) Input.Up.Add(key); }
        public static void MouseDown(int button) => KeyDown(KeyCode.Mouse0 + button);
        public static void MouseUp(int button) => KeyUp(KeyCode.Mouse0 + button);
        public static void SetMousePosition(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);
        public static void Wheel(float delta) => Input.mouseScrollDelta = new Vector2(0f, delta);
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        // Where a RectTransform lies on the screen, in pixels from the bottom left (as Input.mousePosition).
        public static Rect ScreenRect(RectTransform rect) => rect.ScreenRect();

        // What OnGUI drew in the last frame.
        public static IReadOnlyList<GuiDrawn> Gui => GUI.Drawn;

        static List<MonoBehaviour> Running() =>
            Object.LiveOf<MonoBehaviour>().Where(m => m && m.awake && m.isActiveAndEnabled).ToList();

        // Behaviours added during the frame wait for their Start next frame before they get messages.
        static void Each(string message)
        {
            foreach (var m in Running()) if (m.started && m && m.isActiveAndEnabled) m.Send(message);
        }

        // One frame: time advances, then Start (first time), Update, coroutine steps, LateUpdate, OnGUI, end-of-frame destruction.
        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = Time.unscaledDeltaTime = FrameSeconds;
            Time.time += FrameSeconds; Time.unscaledTime += FrameSeconds; Time.realtimeSinceStartup += FrameSeconds;
            foreach (var m in Running()) if (!m.started && m && m.isActiveAndEnabled) { m.started = true; m.Send("Start"); }
            Each("Update");
            foreach (var m in Object.LiveOf<MonoBehaviour>().Where(m => m && m.coroutines.Count > 0 && m.gameObject.activeInHierarchy).ToList())
                foreach (var c in m.coroutines.ToList()) c.Step();
            Each("LateUpdate");
            GUI.Drawn.Clear();
            Each("OnGUI");
            foreach (var (obj, _) in Object.PendingDestroy.Where(p => p.due <= Time.time).ToList())
            {
                Object.PendingDestroy.RemoveAll(p => ReferenceEquals(p.obj, obj));
                Object.DestroyImmediate(obj);
            }
            Input.Down.Clear(); Input.Up.Clear(); Input.mouseScrollDelta = Vector2.zero;
        }

        // The application closes: OnApplicationQuit, then every object is destroyed (OnDisable, OnDestroy).
        public static void Quit()
        {
            foreach (var m in Object.LiveOf<MonoBehaviour>().Where(m => m && m.awake).ToList()) m.Send("OnApplicationQuit");
            foreach (var g in Object.LiveOf<GameObject>().Where(g => g && g.transform.parent == null).ToList()) Object.DestroyImmediate(g);
            foreach (var o in Object.LiveOf<Object>()) Object.DestroyImmediate(o);
            Object.PendingDestroy.Clear();
        }
    }
}
