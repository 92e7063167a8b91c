using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NR1.Core.Enums;
using NR1.Core.Events;
using NR1.Core.Utilities;

namespace NR1.Core.Models
{
    /// <summary>
    /// One push target of the game grid, lit on its machine cell for each activity it runs.
    /// </summary>
    public class Target
    {
        private readonly Machine _machine;
        private readonly Action<ActivityCompletedEventArgs> _activityCompleted;

        public TargetData TargetData { get; private set; }

        public bool IsActive { get; private set; }

        internal Target(Machine machine, TargetData targetData, Action<ActivityCompletedEventArgs> activityCompleted)
        {
            _machine = machine;
            TargetData = targetData;
            _activityCompleted = activityCompleted;
        }

        public void ReplaceTargetData(TargetData targetData)
        {
            TargetData = targetData;
        }

        /// <summary>
        /// Lights the target on every connected device and returns at once. The first press of
        /// its cell at least debounce ms after lighting completes the activity; with none within
        /// activationDuration ms it is missed.
        /// </summary>
        public void StartActivity(Activity activity, int activationDuration, int debounce, int brightness, bool antisaccade)
        {
            var row = TargetData.Row;
            var column = TargetData.Column;
            var devices = _machine.Devices.Where(d => d.IsConnected).ToList();
            var lit = Stopwatch.StartNew();
            var finished = 0;
            Action<Device, int, int> pressed = null;

            void Finish(Disposition disposition, int reactionTime, Device pressedOn)
            {
                // A press and the end of the activation may race: the first to get here wins.
                if (Interlocked.Exchange(ref finished, 1) == 1)
                {
                    return;
                }

                activity.Disposition = disposition;
                activity.ReactionTime = reactionTime;
                foreach (var device in devices)
                {
                    device.Pressed -= pressed;
                    device.TurnOff(row, column);
                }

                pressedOn?.ActivityCompleted?.Invoke();
                DataLogger.ActivityFinished(activity);
                _activityCompleted(new ActivityCompletedEventArgs
                {
                    Disposition = disposition,
                    ResponseTime = reactionTime
                });
                IsActive = false;
            }

            pressed = (device, pressedRow, pressedColumn) =>
            {
                var elapsed = (int)lit.ElapsedMilliseconds;
                if (pressedRow == row && pressedColumn == column && elapsed >= debounce)
                {
                    Finish(Disposition.Completed, elapsed, device);
                }
            };

            IsActive = true;
            foreach (var device in devices)
            {
                device.Pressed += pressed;
                device.Light(row, column, brightness, antisaccade);
            }

            Task.Delay(activationDuration).ContinueWith(t => Finish(Disposition.Missed, 0, null));
        }
    }
}
