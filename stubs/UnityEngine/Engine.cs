// Stand-in for the Unity engine, which cannot be had here: time, keys, the console log and the
// immediate-mode GUI labels, with only the members that the game's scripts and its host call.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime => Host.frameTime;
    }

    public enum KeyCode
    {
        Return,
        Escape,
        Space,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        E,
        F
    }

    public static class Input
    {
        /// <summary>
        /// True while the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key)
        {
            return Host.heldKeys.Contains(key);
        }

        /// <summary>
        /// True only in the frame in which the key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return Host.pressedKeys.Contains(key);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class GUI
    {
        /// <summary>
        /// Nothing is drawn: the text is kept with the labels of this frame.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Host.labels.Add(text);
        }
    }

    public class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor;
    }
}
