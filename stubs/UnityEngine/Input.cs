// Stand-in for Unity's engine (Input, KeyCode); not the real thing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Device input as the host gives it: EngineHost.PressKey, ClickMouseButton and PressButton press and
    /// release within the next frame, so that frame sees the input down, held and up.
    /// </summary>
    public static class Input
    {
        private static HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
        private static HashSet<int> s_PendingMouse = new HashSet<int>();
        private static HashSet<string> s_PendingButtons = new HashSet<string>();
        private static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        private static HashSet<int> s_Mouse = new HashSet<int>();
        private static HashSet<string> s_Buttons = new HashSet<string>();

        public static bool GetKeyUp(KeyCode key) => s_Keys.Contains(key);

        public static bool GetMouseButtonUp(int button) => s_Mouse.Contains(button);

        public static bool GetButtonDown(string buttonName) => s_Buttons.Contains(buttonName);

        internal static void PressKey(KeyCode key) => s_PendingKeys.Add(key);

        internal static void ClickMouseButton(int button) => s_PendingMouse.Add(button);

        internal static void PressButton(string buttonName) => s_PendingButtons.Add(buttonName);

        internal static void BeginFrame()
        {
            s_Keys = s_PendingKeys;
            s_Mouse = s_PendingMouse;
            s_Buttons = s_PendingButtons;
            s_PendingKeys = new HashSet<KeyCode>();
            s_PendingMouse = new HashSet<int>();
            s_PendingButtons = new HashSet<string>();
        }

        internal static void EndFrame()
        {
            s_Keys.Clear();
            s_Mouse.Clear();
            s_Buttons.Clear();
        }

        internal static void Reset()
        {
            s_PendingKeys.Clear();
            s_PendingMouse.Clear();
            s_PendingButtons.Clear();
            EndFrame();
        }
    }

    /// <summary>Key codes (Unity's values).</summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
    }
}
