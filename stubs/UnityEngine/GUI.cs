// Stand-in for Unity's immediate-mode GUI (host engine, not rebuilt): nothing is drawn; a button is true in the OnGUI pass after the host clicked its label.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly HashSet<string> s_Clicks = new HashSet<string>();
        static readonly HashSet<string> s_Pass = new HashSet<string>();

        /// <summary>
        /// The position is ignored: a click is matched by its label alone and is used up by the
        /// first button with that label in the pass, unlike Unity, which tests the mouse against
        /// the rect.
        /// </summary>
        public static bool Button(Rect position, string text)
        {
            return Clicked(text);
        }

        internal static bool Clicked(string text)
        {
            return s_Pass.Remove(text);
        }

        internal static void BeginPass()
        {
            s_Pass.UnionWith(s_Clicks);
            s_Clicks.Clear();
        }

        internal static void EndPass()
        {
            s_Pass.Clear();
        }

        internal static void Reset()
        {
            s_Clicks.Clear();
            s_Pass.Clear();
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return GUI.Clicked(text);
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }

    public class GUIElement : Behaviour
    {
    }

    public sealed class GUIText : GUIElement
    {
        public string text { get; set; }
    }
}
