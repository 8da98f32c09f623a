// Stand-in for the Unity engine (UnityEngine): Screen, Input, Touch, TouchScreenKeyboard and their enums.
// The device state has public setters (stand-in's own) that the host sets.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait }
    public enum DeviceOrientation { Portrait }
    public enum TouchPhase { Began, Moved, Stationary, Ended }
    public enum TouchScreenKeyboardType { Default }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 440;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static DeviceOrientation deviceOrientation { get; } = DeviceOrientation.Portrait;

        // No mouse on the device: no button is ever held, pressed or released.
        public static Vector3 mousePosition { get; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
        // Stand-in's own: the keyboard opened last, whose text the host sets.
        public static TouchScreenKeyboard lastOpened { get; set; }
        public static bool visible { get { return lastOpened != null && lastOpened.active; } }

        public string text { get; set; }
        public bool active { get; set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false)
        {
            return lastOpened = new TouchScreenKeyboard { text = text ?? "", active = true };
        }
    }
}
