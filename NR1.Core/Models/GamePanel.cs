using System;
using System.Collections.Generic;
using NR1.Core.Events;
using NR1.Core.Interfaces;
using NR1.Core.ViewModels;

namespace NR1.Core.Models
{
    /// <summary>
    /// The targets of the game grid, placed on the machine's grid at XOffset and YOffset, and the
    /// summary of their results.
    /// </summary>
    public class GamePanel : PropertyChangedNotification
    {
        private readonly Machine _machine;
        private Action<GamePanelSummary, ActivityCompletedEventArgs> _activityCompletedAction;

        public int XOffset
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int YOffset
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public GamePanelSummary Summary { get; } = new GamePanelSummary();

        /// <summary>
        /// Matrix[row][column] is the target of that game cell.
        /// </summary>
        public List<List<Target>> Matrix
        {
            get => GetValue<List<List<Target>>>();
            private set => SetValue(value);
        }

        public GamePanel(Machine machine)
        {
            _machine = machine;
            Matrix = new List<List<Target>>();
        }

        /// <summary>
        /// Builds size.Height rows of size.Width targets; game cell (r, c) lights machine cell
        /// (r + YOffset, c + XOffset).
        /// </summary>
        public void BuildMatrix(IGameSize size)
        {
            var matrix = new List<List<Target>>();
            for (var row = 0; row < size.Height; row++)
            {
                var targets = new List<Target>();
                for (var col = 0; col < size.Width; col++)
                {
                    var targetData = new TargetData
                    {
                        RelativeRow = row,
                        RelativeColumn = col,
                        Row = row + YOffset,
                        Column = col + XOffset
                    };
                    targets.Add(new Target(_machine, targetData, OnActivityCompleted));
                }

                matrix.Add(targets);
            }

            Matrix = matrix;
        }

        public Target GetTargetByLocation(int row, int column)
        {
            return Matrix[row][column];
        }

        public void SetActivityCompletedAction(Action<GamePanelSummary, ActivityCompletedEventArgs> action)
        {
            _activityCompletedAction = action;
        }

        // Targets report here rather than holding the action, so one set later reaches them too.
        private void OnActivityCompleted(ActivityCompletedEventArgs e)
        {
            _activityCompletedAction?.Invoke(Summary, e);
        }
    }
}
