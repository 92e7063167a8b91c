/*
 * Drives targets of a GamePanel on a Machine whose one Device is brought online with a
 * StandInPanel; the tests set that panel's ReactionDelay as the press time and read its LitCells
 * to see which cells are lit. The constructor wires the device's ActivityCompleted callback to a
 * counter and hands Game's completion handler to the panel before building a 2 by 2 matrix. Each
 * test then starts an activity on one target, waits for it to end, and checks the activity's
 * Disposition, the lit cells, the counter and the panel's Summary.
 */
using System;
using System.Reflection;
using System.Threading;
using NR1.Core.Enums;
using NR1.Core.Events;
using NR1.Core.Models;
using NR1.Models;
using NR1.Stubs;
using Xunit;

namespace NR1.Tests
{
    /// <summary>
    /// A run on the panel's stand-in, joined as Loaded and the Game join the real panel.
    /// </summary>
    public class PanelRunTests
    {
        private readonly StandInPanel _panel = new StandInPanel("PANEL1");
        private readonly Machine _machine = new Machine();
        private readonly GamePanel _gamePanel;
        /// <summary>
        /// Counts ActivityCompleted callbacks from the device; Interlocked is used because the
        /// count may be raised on whatever thread ends the activity while the test thread reads it.
        /// </summary>
        private int _soundsPlayed;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh panel,
        /// machine and a zero count.
        /// </summary>
        public PanelRunTests()
        {
            var device = new Device();
            device.DeviceOnline(_panel);
            device.ActivityCompleted = () => Interlocked.Increment(ref _soundsPlayed);
            device.Open();
            _machine.Devices.Add(device);

            _gamePanel = new GamePanel(_machine);
            // The handler that the Game hands the panel is private; it is taken as it is.
            var handler = typeof(Game).GetMethod("OnTargetActivityCompleted", BindingFlags.NonPublic | BindingFlags.Static)
                .CreateDelegate<Action<GamePanelSummary, ActivityCompletedEventArgs>>();
            _gamePanel.SetActivityCompletedAction(handler);
            _gamePanel.BuildMatrix(new GameSequence(null) { Width = 2, Height = 2 });
        }

        /// <summary>
        /// Polls until the target is no longer active; SpinUntil returns false after 5000 ms, which
        /// fails the test instead of hanging it.
        /// </summary>
        private static void WaitUntilDone(Target target)
        {
            Assert.True(SpinWait.SpinUntil(() => !target.IsActive, 5000));
        }

        [Fact]
        public void APressAfterTheDebounceCompletesTheActivity()
        {
            Assert.Equal("PANEL1", _machine.Devices[0].DeviceSerialNo);
            _panel.ReactionDelay = 150;
            var activity = new Activity { SequenceNo = 1, Row = 1, Column = 0 };
            var target = _gamePanel.GetTargetByLocation(1, 0);

            // Going by the asserts, 3000 is the time limit, 50 the debounce, and 700 with true the
            // value stored for the lit cell; the press at 150 ms lands past the debounce and
            // inside the limit.
            target.StartActivity(activity, 3000, 50, 700, true);

            Assert.True(target.IsActive);
            Assert.Equal((700, true), _panel.LitCells[(1, 0)]);
            WaitUntilDone(target);
            Assert.Equal(Disposition.Completed, activity.Disposition);
            // The press comes no sooner than ReactionDelay, so the reaction time is at least 150
            // and below the 3000 limit.
            Assert.InRange(activity.ReactionTime, 150, 2999);
            Assert.Empty(_panel.LitCells);
            Assert.Equal(1, _soundsPlayed);
            Assert.Equal(1, _gamePanel.Summary.Completed);
            // With one completed activity, the average is that activity's own reaction time.
            Assert.Equal(activity.ReactionTime, _gamePanel.Summary.AverageResponseTime);
        }

        [Fact]
        public void APressInsideTheDebounceIsIgnoredAndTheActivityIsMissed()
        {
            _panel.ReactionDelay = 50;
            var activity = new Activity { SequenceNo = 1 };
            var target = _gamePanel.GetTargetByLocation(0, 0);
            var clock = System.Diagnostics.Stopwatch.StartNew();

            // The press at 50 ms falls inside the 1000 ms debounce, so nothing answers before the
            // 400 ms limit runs out.
            target.StartActivity(activity, 400, 1000, 1000, false);

            WaitUntilDone(target);
            // Timers run on a coarse clock and may end a few ms early.
            Assert.InRange(clock.ElapsedMilliseconds, 390, 5000);
            Assert.Equal(Disposition.Missed, activity.Disposition);
            Assert.Empty(_panel.LitCells);
            Assert.Equal(0, _soundsPlayed);
            Assert.Equal(1, _gamePanel.Summary.Missed);
        }

        [Fact]
        public void OffsetTargetsLightTheirMachineCellsAndResetTurnsThemOff()
        {
            // Cell keys are (row + YOffset, column + XOffset): location (1, 0) lights (3, 3) and
            // (0, 1) lights (2, 4).
            _gamePanel.XOffset = 3;
            _gamePanel.YOffset = 2;
            // The matrix is built again because the constructor built it before these offsets were
            // set.
            _gamePanel.BuildMatrix(new GameSequence(null) { Width = 2, Height = 2 });

            // The 5000 ms limit keeps both targets lit until Reset runs.
            _gamePanel.GetTargetByLocation(1, 0).StartActivity(new Activity(), 5000, 0, 500, false);
            _gamePanel.GetTargetByLocation(0, 1).StartActivity(new Activity(), 5000, 0, 500, false);

            Assert.Equal(new[] { (3, 3), (2, 4) }, _panel.LitCells.Keys);
            _machine.Reset();
            Assert.Empty(_panel.LitCells);
        }
    }
}
