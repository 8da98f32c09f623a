// Stand-in for the Unity engine (UnityEngine): Screen, Input, Touch, TouchScreenKeyboard and their enums.
// The device state has public setters (stand-in's own) that the host sets.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 440;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static Vector3 mousePosition { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;

        // Stand-in's own: per mouse button, held / pressed this frame / released this frame.
        public static readonly bool[] mouseButtonHeld = new bool[3], mouseButtonDown = new bool[3], mouseButtonUp = new bool[3];
        public static bool GetMouseButton(int button) { return mouseButtonHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseButtonDown[button]; }
        public static bool GetMouseButtonUp(int button) { return mouseButtonUp[button]; }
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
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            return lastOpened = new TouchScreenKeyboard { text = text ?? "", active = true };
        }
    }
}
