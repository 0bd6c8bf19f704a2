using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;

namespace ConfigurationManager.Tests
{
    /// <summary>A fresh game folder for each test, and the reading and clicking of what the host shows.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string _game = Path.Combine(Path.GetTempPath(), "huginsdesk-test-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            FrameDriver.Reset();
            if (Directory.Exists(_game)) Directory.Delete(_game, true);
        }

        protected static List<string> Texts(HostGame game) => game.Run("screen").Select(line => line.Substring(line.IndexOf(' ') + 1)).ToList();

        protected static Rect Where(HostGame game, string text) => FrameDriver.Texts.First(t => t.Text == text).Rect;

        /// <summary>Clicks the last drawn text of that name, with the modifiers held; returns what the host printed.</summary>
        protected static List<string> Click(HostGame game, string text, string modifiers = "")
        {
            Rect at = FrameDriver.Texts.Last(t => t.Text == text).Rect;
            return game.Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1} 0 {2}", at.x + 4, at.y + 8, modifiers));
        }
    }
}
