/*
 * Holds the settings and target sequence for a game of timed target activations on a machine's
 * panel, and runs it. The sequence builders fill GameSequence and then rebuild the GamePanel
 * matrix from it. StartGame resets the machine and recorded data, rebuilds the matrix and runs
 * GameRunning on a background task, which activates each target in sequence order with pauses
 * between them until done or until StopGame cancels the shared CancellationTokenSource. SaveState
 * and LoadState move settings, activities and per-target data to and from an indented JSON file,
 * and GameInProgress stays true from start until the run ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using NR1.Core.Events;
using NR1.Core.Models;
using NR1.Core.Utilities;
using NR1.Core.ViewModels;

namespace NR1.Models
{
    public class Game : PropertyChangedNotification
    {
        private readonly Machine _machine;
        /// <summary>
        /// Replaced by each StartGame; StopGame cancels only the most recent one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public int Debounce
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int ActivationDuration
        {
            get => GetValue<int>();
            set
            {
                // Rounds to the nearest whole hundred, halves away from zero: 850 gives 8.5, then
                // 9, so 900; 849 gives 800; -150 gives -200.
                value = Convert.ToInt32(Math.Round(value / 100.0, 0, MidpointRounding.AwayFromZero)) * 100;
                SetValue(value);
            }
        }

        public int TimeBetweenActivity
        {
            get => GetValue<int>();
            set
            {
                // Same rounding to hundreds, e.g. 1049 is stored as 1000.
                value = Convert.ToInt32(Math.Round(value / 100.0, 0, MidpointRounding.AwayFromZero)) * 100;
                SetValue(value);
            }
        }

        public int TimeRandomness
        {
            get => GetValue<int>();
            set
            {
                // Also rounded to hundreds; this is the upper bound of the random extra wait added
                // per activity in GameRunning.
                value = Convert.ToInt32(Math.Round(value / 100.0, 0, MidpointRounding.AwayFromZero)) * 100;
                SetValue(value);
            }
        }

        public int PreStartDelay
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public bool Antisaccide
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public GamePanel GamePanel
        {
            get => GetValue<GamePanel>();
            set => SetValue(value);
        }

        public GameSequence GameSequence
        {
            get => GetValue<GameSequence>();
            set => SetValue(value);
        }

        public bool GameInProgress
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public Game(Machine machine)
        {
            _machine = machine;
            
            PreStartDelay = 2;
            TimeBetweenActivity = 1000;
            TimeRandomness = 0;
            ActivationDuration = 800;
            Debounce = 100;

            GamePanel = new GamePanel(_machine)
            {
                XOffset = 0,
                YOffset = 0
            };
            // Hands OnTargetActivityCompleted to the panel as the action used when a target's
            // activity completes.
            GamePanel.SetActivityCompletedAction(OnTargetActivityCompleted);

            GameSequence = new GameSequence(this);
            // The sequence grid takes the machine's dimensions, which SaveState and LoadState then
            // use to walk the panel matrix.
            GameSequence.Width = machine.Width;
            GameSequence.Height = machine.Height;
            GameSequence.MinimumDistance = 0.5;
            GameSequence.NonRepeatInterval = 1;
            GameSequence.NumberOfActivities = 1;
        }
        
        public void BalancedSequence()
        {
            // A failure while building is shown in a message box and not rethrown, so the matrix
            // is rebuilt only after a build that did not throw.
            try
            {
                GameSequence.BuildBalancedSequence();
                GamePanel.BuildMatrix(GameSequence);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: " + e.Message);
            }
        }

        public void StopGame()
        {
            // Does nothing before the first start; cancelling interrupts both the pre-start delay
            // and the wait between activities.
            _cancellationTokenSource?.Cancel();
        }

        public void ResetGame()
        {
            _machine.Reset();
            // Clears recorded results but keeps the activities, so the same sequence can be
            // replayed.
            foreach (var activity in GameSequence.Activities)
            {
                activity.ClearData();
            }

            GamePanel.Summary.Clear();
        }

        public void TestSequence()
        {
            try
            {
                GameSequence.BuildTestSequence();
                GamePanel.BuildMatrix(GameSequence);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: " + e.Message);
            }
        }
        public void GenerateSequence()
        {
            try
            {
                GameSequence.BuildSequence();
                GamePanel.BuildMatrix(GameSequence);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: " + e.Message);
            }
        }

        public void StartGame()
        {
            try
            {
                // Order matters: results are cleared and the matrix rebuilt before the token and
                // GameInProgress are set and the run begins.
                ResetGame();

                DataLogger.NewGameStarted();

                GamePanel.BuildMatrix(GameSequence);

                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;
                GameInProgress = true;

                // Returns at once; errors during the run are handled inside GameRunning, not by
                // this catch.
                Task.Run(async () =>
                {
                    await GameRunning(token);
                }, token);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error: " + e.Message);
            }
        }

        private async Task GameRunning(CancellationToken ct)
        {
            try
            {
                // The pre-start delay is in seconds, e.g. 2 waits 2000 ms; Stop ends the wait.
                await Task.Delay(PreStartDelay * 1000, ct);

                // Keeps the last activated target so the loop after the sequence can wait for it
                // to finish.
                Target target = null;
                var waitUntil = DateTime.Now;
                // Seeded from the current millisecond, 0 to 999.
                var random = new Random(DateTime.Now.Millisecond);

                foreach (var activity in GameSequence.Activities)
                {
                    target = GamePanel.GetTargetByLocation(activity.Row, activity.Column);

                    target.StartActivity(
                        activity,
                        ActivationDuration,
                        Debounce,
                        _machine.PanelBrightness,
                        Antisaccide);

                    int randomExtra = 0;
                    if (TimeRandomness > 0)
                    {
                        // The upper bound is exclusive, so TimeRandomness 300 adds between 0 and
                        // 300 ms inclusive.
                        randomExtra = random.Next(0, TimeRandomness + 1);
                    }

                    // Measured from when StartActivity returns, e.g. TimeBetweenActivity 1000 plus
                    // an extra 200 waits 1200 ms before the next activity.
                    waitUntil = DateTime.Now.Add(TimeSpan.FromMilliseconds(TimeBetweenActivity + randomExtra));
                    // Polling every 50 ms lets Stop take effect within about 50 ms instead of
                    // after the whole wait.
                    while (waitUntil > DateTime.Now)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }

                        await Task.Delay(50);
                    }

                    // Catches a cancellation that came during the last poll, before the next
                    // target is started.
                    if (ct.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                }


                // Polls every 100 ms until the final target is no longer active; this wait does
                // not check the token.
                while (target != null && target.IsActive)
                {
                    await Task.Delay(100);
                }

                Console.WriteLine("Game Finished");
            }
            catch (OperationCanceledException)
            {
                _machine.Reset();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e);
                MessageBox.Show("Error: " + e.Message);
            }

            // Reached whether the run ends normally, is cancelled or fails, since neither catch
            // rethrows.
            GameInProgress = false;
        }

        public void SaveState(string fileName)
        {
            // CreateText overwrites any file already at that path.
            using (StreamWriter file = File.CreateText(fileName))
            {
                var storage = new StateStorage
                {
                    Height = GameSequence.Height,
                    Width = GameSequence.Width,
                    Trials = GameSequence.NumberOfActivities,
                    Activities = GameSequence.Activities.ToList(),
                    XOffset = GamePanel.XOffset,
                    YOffset = GamePanel.YOffset,
                    ActivationDuration = ActivationDuration,
                    PreStartDelay = PreStartDelay,
                    TimeBetweenActivity = TimeBetweenActivity,
                    TimeRandomness = TimeRandomness,
                    Debounce = Debounce,
                    Brightness = _machine.PanelBrightness,
                    Antisaccide = Antisaccide,
                };

                // Each target's data is stamped with its row and column so LoadState can match it
                // back to the same position.
                for (var row = 0; row < GameSequence.Height; row++)
                {
                    var rowElement = GamePanel.Matrix[row];
                    for (var col = 0; col < GameSequence.Width; col++)
                    {
                        var targetData = rowElement[col].TargetData;
                        targetData.RelativeRow = row;
                        targetData.RelativeColumn = col;
                        storage.TargetsData.Add(targetData);
                    }
                }
                // Ignore skips properties that would loop back to an object already being written,
                // instead of failing.
                var serializer = new JsonSerializer
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    Formatting = Formatting.Indented
                };

                serializer.Serialize(file, storage);
            }
        }

        public void LoadState(string fileName)
        {
            // A missing file does nothing, leaving the current state as it was.
            if (File.Exists(fileName))
            {
                var storage = JsonConvert.DeserializeObject<StateStorage>(File.ReadAllText(fileName));

                GameSequence.Height = storage.Height;
                GameSequence.Width = storage.Width;
                GameSequence.NumberOfActivities = storage.Trials;

                // Clears and refills the existing collection, keeping the same instance that other
                // code holds, instead of assigning a new one.
                GameSequence.Activities.Clear();
                foreach (var act in storage.Activities)
                {
                    GameSequence.Activities.Add(act);
                }

                GamePanel.XOffset = storage.XOffset;
                GamePanel.YOffset = storage.YOffset;
                // Absent values take defaults, and the setters round them, e.g. a stored 1250
                // becomes 1300.
                TimeBetweenActivity = storage.TimeBetweenActivity ?? 500;
                TimeRandomness = storage.TimeRandomness ?? 0;
                ActivationDuration = storage.ActivationDuration ?? 500;

                // The cap is applied after rounding, so any stored value above 30000 becomes
                // exactly 30000.
                if (ActivationDuration > 30000)
                {
                    ActivationDuration = 30000;
                }

                PreStartDelay = storage.PreStartDelay ?? 2;
                Debounce = storage.Debounce ?? 100;
                _machine.PanelBrightness = storage.Brightness ?? 1000;
                Antisaccide = storage.Antisaccide ?? false;

                // The matrix is rebuilt for the loaded dimensions before the saved target data is
                // put back on the new targets.
                GamePanel.BuildMatrix(GameSequence);

                for (var row = 0; row < GameSequence.Height; row++)
                {
                    var rowElement = GamePanel.Matrix[row];
                    for (var col = 0; col < GameSequence.Width; col++)
                    {
                        var target = rowElement[col];
                        // If several entries share a position the first wins; targets with no
                        // entry keep the data the build gave them.
                        var targetData = storage.TargetsData.FirstOrDefault(d => d.RelativeRow == row && d.RelativeColumn == col);
                        if (targetData != null)
                        {
                            target.ReplaceTargetData(targetData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static because the panel supplies the summary to update along with the completion's
        /// disposition and response time.
        /// </summary>
        private static void OnTargetActivityCompleted(GamePanelSummary summary, ActivityCompletedEventArgs e)
        {
            summary.Update(e.Disposition, e.ResponseTime);
        }
    }
}
