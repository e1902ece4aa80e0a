// Stand-in for Unity's immediate-mode GUI and key codes: OnGUI's controls are recorded for the
// host's transcript, and the host's `gui LABEL` presses the button with that label.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        private static string pendingClick;
        private static List<string> drawing = new List<string>();

        public static Color color = Color.white;
        public static int depth;

        /// <summary>What OnGUI drew in the last frame.</summary>
        public static List<string> LastFrame { get; private set; } = new List<string>();

        /// <summary>The host's click: a button drawn with this label in the next frame returns
        /// true; a click that no control took is dropped at the frame's end.</summary>
        public static void Click(string label)
        {
            pendingClick = label;
        }

        internal static void BeginFrame()
        {
            drawing = new List<string>();
        }

        internal static void EndFrame()
        {
            pendingClick = null;
            LastFrame = drawing;
        }

        private static bool Clicked(string label)
        {
            if (pendingClick == null || pendingClick != label)
                return false;
            pendingClick = null;
            return true;
        }

        public static bool Button(Rect position, string text)
        {
            drawing.Add("button: " + text);
            return Clicked(text);
        }

        public static void Label(Rect position, string text)
        {
            drawing.Add("label: " + text);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                drawing.Add("grid: " + texts[i]);
                if (Clicked(texts[i]))
                    selected = i;
            }
            return selected;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
