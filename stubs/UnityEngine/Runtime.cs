// Stand-in for the Unity engine's runtime services: Input, Screen, Time, Application, Debug, QualitySettings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    /// <summary>Key and mouse state of the current frame, fed by FrameDriver; mouse buttons are Mouse0 + n.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>(), Up = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The fullscreen argument is ignored in this stub; Unity also applies it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whereas Unity reports the platform the player runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>Nothing is opened: the address is recorded in FrameDriver.OpenedUrls.</summary>
        public static void OpenURL(string url) => FrameDriver.OpenedUrls.Add(url);
    }

    /// <summary>Log lines go to standard output, as the game's log would show them.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[Info   :   Unity] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning:   Unity] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error  :   Unity] " + message);
        public static void LogException(Exception exception) => LogError(exception);
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class QualitySettings
    {
        /// <summary>
        /// Always Gamma here; in Unity this follows the project's colour space setting.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Gamma;
    }
}
