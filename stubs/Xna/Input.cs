// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input keyboard. When standard input is a terminal,
// the keys typed since the last frame count as held for that frame. Part of a stand-in that draws
// nothing. Only the members the demo calls, and Hold for tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// XNA's values are the Windows key codes, as ConsoleKey's are.
    /// </summary>
    public enum Keys
    {
        Escape = 27,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        A = 65,
        D = 68,
        E = 69,
        Q = 81,
        S = 83,
        W = 87,
    }

    public struct KeyboardState
    {
        private readonly Keys[] keys;

        internal KeyboardState(Keys[] keys)
        {
            this.keys = keys;
        }

        public bool IsKeyDown(Keys key)
        {
            return keys != null && keys.Contains(key);
        }
    }

    public static class Keyboard
    {
        private static Keys[] held = new Keys[0];
        private static readonly List<Keys> typed = new List<Keys>();

        /// <summary>
        /// Stand-in only: holds these keys, besides any typed, until the next call.
        /// </summary>
        public static void Hold(params Keys[] keys)
        {
            held = keys;
        }

        public static KeyboardState GetState()
        {
            return new KeyboardState(held.Concat(typed).ToArray());
        }

        /// <summary>
        /// Called by Game.Run once a frame.
        /// </summary>
        internal static void Poll()
        {
            typed.Clear();
            while (!Console.IsInputRedirected && Console.KeyAvailable)
            {
                typed.Add((Keys)Console.ReadKey(true).Key);
            }
        }
    }
}
