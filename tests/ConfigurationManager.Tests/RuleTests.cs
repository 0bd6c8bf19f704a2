/*
 * Exercises the window's small pure rules with fixed numbers: when a click outside closes it, how
 * a close click is held back, which fonts are accepted, how a drag starts and stays on screen, how
 * opacity is clamped and saved, and how the scale fits the screen.
 */
using System;
using RuneConfig.Presentation;
using Xunit;

namespace ConfigurationManager.Tests
{
    /// <summary>The rules the window's showing, closing and arranging rest on.</summary>
    public class RuleTests
    {
        private static readonly Box Main = new Box(100, 100, 400, 300);

        [Fact]
        public void OutsideClickClosesOnlyForAFreeGameButtonOutsideEveryBox()
        {
            // Buttons 0 and 2 close, but button 3 does not. A point on Main's top-left corner
            // counts as inside. A true flag prevents closing, and so does a point inside either of
            // the optional boxes.
            Assert.True(RuneOutsideClick.ShouldClose(50, 50, 0, false, Main, null, null));
            Assert.True(RuneOutsideClick.ShouldClose(500, 400, 2, false, Main, null, null));
            Assert.False(RuneOutsideClick.ShouldClose(100, 100, 0, false, Main, null, null));
            Assert.False(RuneOutsideClick.ShouldClose(50, 50, 3, false, Main, null, null));
            Assert.False(RuneOutsideClick.ShouldClose(50, 50, 0, true, Main, null, null));
            Assert.False(RuneOutsideClick.ShouldClose(50, 50, 0, false, Main, new Box(0, 0, 60, 60), null));
            Assert.False(RuneOutsideClick.ShouldClose(50, 50, 0, false, Main, null, new Box(40, 40, 20, 20)));
        }

        [Fact]
        public void CloseClickGuardBlocksWhileHeldAndOneFrameAfterRelease()
        {
            var guard = new RuneCloseClickGuard();
            Assert.False(guard.Blocks(0));
            // Begin records button 1 at frame 10 and blocks while it is held. Once a poll sees it
            // released at frame 60, Button resets to -1 and blocking lasts through frame 61 only.
            // Clear lifts blocking at once.
            guard.Begin(1, 10);
            Assert.True(guard.Blocks(50));
            guard.Poll(true, 50);
            Assert.True(guard.Blocks(51));
            guard.Poll(false, 60);
            Assert.Equal(-1, guard.Button);
            Assert.True(guard.Blocks(61));
            Assert.False(guard.Blocks(62));
            guard.Begin(0, 70);
            guard.Clear();
            Assert.False(guard.Blocks(70));
        }

        [Fact]
        public void FontCandidatesFollowPreferenceAndIgnoreCase()
        {
            // Matching ignores case, and the result uses the accepted spelling in its own order
            // rather than the input's. The flag changes which names are accepted: with true, Segoe
            // UI is dropped. Null gives an empty list.
            Assert.Equal(new[] { "Arial", "DejaVu Sans" }, RuneFontPolicy.Candidates(new[] { "dejavu sans", "Comic", "ARIAL" }, false));
            Assert.Equal(new[] { "Helvetica" }, RuneFontPolicy.Candidates(new[] { "Segoe UI", "Helvetica" }, true));
            Assert.Empty(RuneFontPolicy.Candidates(null, false));
        }

        [Fact]
        public void WindowDragWaitsForTheDeadZoneAndStaysOnScreen()
        {
            // A drag starts only with button 0, the last flag false, and a point within the screen
            // (y 2000 is outside it).
            Assert.True(RuneWindowDrag.CanStart(10, 10, 0, true, false, false, false));
            Assert.False(RuneWindowDrag.CanStart(10, 10, 1, true, false, false, false));
            Assert.False(RuneWindowDrag.CanStart(10, 10, 0, true, false, false, true));
            Assert.False(RuneWindowDrag.CanStart(10, 2000, 0, true, false, false, false));

            var drag = new RuneWindowDrag();
            Assert.False(drag.Move(5, 5, 1000, 800, out _));
            drag.Begin(new Box(100, 100, 400, 300), 200, 200);
            // A move of 2 by 1 pixels stays inside the dead zone. Moving 50 by 60 shifts the box
            // from 100,100 to 150,160.
            Assert.False(drag.Move(202, 201, 1000, 800, out _));
            Assert.True(drag.Move(250, 260, 1000, 800, out Box moved));
            Assert.Equal(150, moved.X);
            Assert.Equal(160, moved.Y);
            // Once moved, the drag keeps reporting moves even back inside the dead zone.
            Assert.True(drag.Move(201, 200, 1000, 800, out _));
            // X is clamped to 1000 minus 400 = 600, and Y to 0.
            Assert.True(drag.Move(2000, -500, 1000, 800, out moved));
            Assert.Equal(600, moved.X);
            Assert.Equal(0, moved.Y);
            drag.End();
            Assert.False(drag.Moved);
            // A window wider than the screen is pinned at X 0.
            Assert.Equal(0, RuneLayout.ClampWindow(new Box(50, 50, 1200, 900), 1000, 800).X);
        }

        [Fact]
        public void OpacityRoundsClampsAndCommitsOnlyChanges()
        {
            // NaN falls back to 12, values above 80 clamp to 80, and 12.6 rounds to 13. The slider
            // maps 0 to 1 onto 0 to 80, so 0.5 gives 40, and Alpha(12) is 1 minus 12/100.
            Assert.Equal(12, RuneOpacity.Clamp(float.NaN));
            Assert.Equal(80, RuneOpacity.Clamp(95));
            Assert.Equal(13, RuneOpacity.Clamp(12.6f));
            Assert.Equal(40, RuneOpacity.FromSlider(0.5f));
            Assert.Equal(0, RuneOpacity.FromSlider(-1));
            Assert.Equal(0.88f, RuneOpacity.Alpha(12), 4);

            var state = new RuneOpacityState(12);
            // 12.2 rounds to the stored 12, so nothing is dirty and Commit returns false without
            // saving.
            state.Set(12.2f);
            Assert.False(state.Dirty);
            int saves = 0;
            Assert.False(state.Commit(_ => saves++));
            state.Set(30);
            // A save that throws leaves the state dirty, so the next Commit saves again. After
            // that, nothing further is saved.
            Assert.Throws<InvalidOperationException>(() => state.Commit(_ => throw new InvalidOperationException()));
            Assert.True(state.Dirty);
            Assert.True(state.Commit(_ => saves++));
            Assert.False(state.Commit(_ => saves++));
            Assert.Equal(1, saves);
        }

        [Fact]
        public void FitScalesToTheScreenWithinTheRequestedScale()
        {
            // The result is never above the requested scale and, on a 10 by 10 screen, never below
            // 0.1.
            Assert.Equal(0.5f, RuneGeometry.Fit(768, 1024), 4);
            Assert.Equal(1f, RuneGeometry.Fit(3840, 2160, 1f), 4);
            Assert.Equal(0.1f, RuneGeometry.Fit(10, 10, 1f), 4);
        }
    }
}
