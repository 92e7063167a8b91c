/*
 * Builds the ordered list of grid cells, one Activity per step, and summarises the results of
 * completed steps. Three builders fill Activities: a random one that enforces a minimum jump
 * distance and a no-repeat window, a row-by-row sweep, and a balanced one that gives each cell a
 * near-equal share and keeps consecutive cells apart. Each builder assembles a private list first
 * and only then clears and refills the observable Activities, so a build that throws leaves the
 * previous sequence in place. Changing Width, Height or NumberOfActivities calls back into the
 * owning Game's BalancedSequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NR1.Core.Enums;
using NR1.Core.Interfaces;
using NR1.Core.Models;
using NR1.Core.ViewModels;

namespace NR1.Models
{
    public class GameSequence : PropertyChangedNotification, IGameSize
    {
        #region Secondary Properties
        private readonly Game _game;
        /// <summary>
        /// MinimumDistance must stay below this fraction of both grid sides in BuildSequence; on a
        /// 5 by 8 grid the limit is 2, set by the smaller side.
        /// </summary>
        private const double DistanceTolerance = 0.4;

        #endregion

        #region Properties

        /// <summary>
        /// The minimum distance between activities
        /// </summary>
        public double MinimumDistance
        {
            get => GetValue<double>();
            set => SetValue(value);
        }
        /// <summary>
        /// The interval between activities with the same target
        /// </summary>
        public int NonRepeatInterval
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        /// <summary>
        /// The number of activities to generate
        /// </summary>
        public int NumberOfActivities
        {
            get => GetValue<int>();
            set
            {
                SetValue(value);
                // Every change asks the owning game to rebuild, and Width and Height do the same,
                // so each intermediate value set in turn triggers a rebuild; the null check allows
                // an instance with no game.
                _game?.BalancedSequence();
            }
        }

        /// <summary>
        /// The size of the grid of activities
        /// </summary>
        public int Width
        {
            get => GetValue<int>();
            set
            {
                SetValue(value);
                _game?.BalancedSequence();
            }
        }

        /// <summary>
        /// Number of grid rows; Width is the column count, and cells are numbered row-major as row
        /// * Width + column.
        /// </summary>
        public int Height
        {
            get => GetValue<int>();
            set
            {
                SetValue(value);
                _game?.BalancedSequence();
            }
        }
        /// <summary>
        /// The generated activities
        /// </summary>
        public ObservableCollection<Activity> Activities { get; set; }



        /// <summary>
        /// Integer mean of ReactionTime over completed activities only, or 0 when none are
        /// completed.
        /// </summary>
        public int AverageReaction
        {
            get
            {
                int completed = 0;
                double sum = 0;
                foreach (var a in Activities)
                {
                    if (a.Disposition == Disposition.Completed)
                    {
                        completed++;
                        sum += a.ReactionTime;
                    }
                }

                // The cast truncates: reaction times 250 and 301 give 551 / 2 = 275.5, returned as
                // 275.
                return completed > 0 ? (int)(sum / completed) : 0;
            }
        }

        public int CompletedActivities => Activities.Count(a => a.Disposition == Disposition.Completed);

        #endregion

        public GameSequence(Game game)
        {
            _game = game;

            Activities = new ObservableCollection<Activity>();
        }

        #region Methods

        /// <summary>
        /// build the sequence of actions to do based on the game parameters
        /// </summary>
        public void BuildSequence()
        {
            // Rejects distances that would make valid draws too scarce, before any work or change
            // to Activities is done.
            if (MinimumDistance >= Height * DistanceTolerance || MinimumDistance >= Width * DistanceTolerance)
            {
                throw new ArgumentException("Invalid Minimum Distance");
            }
            var tempList = new List<Activity>();
            // Total steps is cells times NumberOfActivities, e.g. a 3 by 4 grid with 2 gives 24
            // activities.
            var totalActivities = Height * Width * NumberOfActivities;
            var random = new Random();
            Activity lastActivity = null;
            for (int i = 0; i < totalActivities; i++)
            {
                int row, col;

                double distance = 0;
                // The first step has no predecessor, so its cell is drawn without constraints and
                // its distance stays 0.
                if (lastActivity != null)
                {
                    int lastIndex;
                    int attempts = 0;
                    // Redraws until the cell is at least MinimumDistance from the previous one and
                    // its latest earlier use is at least NonRepeatInterval steps back; with
                    // interval 3, a cell used at index 4 is rejected at 5 and 6 and allowed at 7.
                    do
                    {
                        row = random.Next(Height);
                        col = random.Next(Width);

                        //Every pair of points has a target distance
                        distance = Math.Sqrt((lastActivity.Row - row) * (lastActivity.Row - row) + (lastActivity.Column - col) * (lastActivity.Column - col));

                        //Check the distance from the last used target
                        lastIndex = tempList.FindLastIndex(a => a.Row == row && a.Column == col);
                        attempts++;

                        // Gives up after ten draws for a single step rather than looping forever
                        // on a crowded grid.
                        if (attempts >= 10)
                        {
                            throw new OperationCanceledException("Too hard to calculate");
                        }
                    } while (distance < MinimumDistance || (lastIndex >= 0 && (i - lastIndex) < NonRepeatInterval));
                }
                else
                {
                    row = random.Next(Height);
                    col = random.Next(Width);
                }
                var activity = new Activity
                {
                    SequenceNo = (i + 1),
                    Row = row,
                    Column = col,
                    DistanceFromLast = distance
                };
                tempList.Add(activity);
                lastActivity = activity;
            }

            // Activities is replaced only after the whole sequence is built.
            Activities.Clear();
            tempList.ForEach(a => Activities.Add(a));

        }
        /// <summary>
        /// Build a test sequence
        /// </summary>
        public void BuildTestSequence()
        {
            var tempList = new List<Activity>();
            var totalActivities = Height * Width * NumberOfActivities;
            Activity lastActivity = null;
            for (int i = 0; i < totalActivities; i++)
            {
                // Sweeps row by row and wraps: on a 3-wide, 2-high grid, i = 0..5 gives
                // (0,0),(0,1),(0,2),(1,0),(1,1),(1,2) and i = 6 starts again at (0,0).
                int row = (i / Width) % Height;
                int col = i % Width;

                double distance = 0;
                if (lastActivity != null)
                {
                    distance = Math.Sqrt((lastActivity.Row - row) * (lastActivity.Row - row) + (lastActivity.Column - col) * (lastActivity.Column - col));
                }

                var a = new Activity
                {
                    SequenceNo = (i + 1),
                    Row = row,
                    Column = col,
                    DistanceFromLast = distance
                };
                tempList.Add(a);
                lastActivity = a;
            }

            Activities.Clear();
            tempList.ForEach(a => Activities.Add(a));

        }

        public void BuildBalancedSequence()
        {
            //This prevents an edge case where the these can be set to zero during a drag operation
            if (Height == 0 || Width == 0 || NumberOfActivities == 0)
            {
                // Returning here leaves the current Activities untouched.
                return;
            }
            var tempList = new List<Activity>();
            var totalActivities = Height * Width * NumberOfActivities;
            // Cell indices arrive already ordered so that neighbours are spaced apart; this loop
            // only decodes them.
            var seqList = GenerateSpacedSequence(Height, Width, totalActivities);
            Activity lastActivity = null;
            int i = 0;
            foreach (int cell in seqList)
            {
                // Each cell index is below Height * Width, so the row is cell / Width and the
                // modulo leaves it unchanged.
                int row = (cell / Width) % Height;
                int col = cell % Width;

                double distance = 0;
                if (lastActivity != null)
                {
                    distance = Math.Sqrt((lastActivity.Row - row) * (lastActivity.Row - row) + (lastActivity.Column - col) * (lastActivity.Column - col));
                }

                var a = new Activity
                {
                    SequenceNo = (i + 1),
                    Row = row,
                    Column = col,
                    DistanceFromLast = distance
                };
                tempList.Add(a);
                lastActivity = a;
                i++;
            }

            Activities.Clear();
            tempList.ForEach(a => Activities.Add(a));

        }

        /// <summary>
        /// Returns count cell indices in which every cell appears count / n times and count % n
        /// randomly chosen distinct cells appear once more, ordered by SpacedSequence.
        /// </summary>
        private static List<int> GenerateSpacedSequence(int rows, int cols, int count)
        {
            //generate a sequence of numbers that are evenly distributed across the grid
            bool success = false;
            var outList = new List<int>();
            int n = rows * cols;
            // Example: a 2 by 3 grid has n = 6; count 14 gives passes = 2 and rem = 2, so 12
            // full-grid entries plus 2 extra cells.
            int rem = count % n;
            int passes = count / n;
            List<int> baseList = new List<int>();
            for (int cell = 0; cell < n; cell++)
            {
                baseList.Add(cell);
            }

            var targetList = new List<int>();
            for (int i = 0; i < passes; i++)
            {
                targetList.AddRange(baseList);
            }
            if (rem > 0)
            {
                var rand = new Random();
                // Removing random entries until rem remain picks the extra cells without repeats.
                while (baseList.Count > rem)
                {
                    baseList.RemoveAt(rand.Next(baseList.Count));
                }
                targetList.AddRange(baseList);
            }

            // SpacedSequence throws when it cannot place every target, so it is retried up to ten
            // times with a fresh shuffle; if all fail, the last failure is thrown.
            for (int i = 0; (i < 10) && (success == false); i++)
            {
                try
                {
                    // A copy is passed because SpacedSequence empties the list it receives, and
                    // the next attempt needs the full target list.
                    outList = SpacedSequence(rows, cols, new List<int>(targetList));
                    success = true;
                }
                catch when (i < 9)
                {
                    //ignored
                }
            }

            return outList;

        }

        /// <summary>
        /// Shuffles the targets, then places them one by one so that every adjacent pair in the
        /// result is at least the spacing apart; needs a non-empty list and consumes it.
        /// </summary>
        private static List<int> SpacedSequence(int rows, int cols, List<int> baseList)
        {
            // Spacing grows with the larger side: 9 columns give sqrt(9) * 0.7 = 2.1.
            var spacing = Math.Sqrt(rows > cols ? rows : cols) * 0.7;
            var rand = new Random();
            var fullList = new List<int>();
            // Random removal from the input produces a shuffled copy in fullList.
            while (baseList.Count > 0)
            {
                int index = rand.Next(baseList.Count);
                int target = baseList.ElementAt(index);
                baseList.RemoveAt(index);
                fullList.Add(target);
            }

            var sequenceList = new List<int>();
            int deferred = 0;
            sequenceList.Add(fullList[0]);
            fullList.RemoveAt(0);
            while (fullList.Count > 0)
            {
                // A candidate strictly farther than the spacing from the last placed cell is
                // appended.
                if (TargetDistance(sequenceList.Last(), fullList[0], cols) > spacing)
                {
                    sequenceList.Add(fullList[0]);
                    fullList.RemoveAt(0);
                    continue;
                }

                bool success = false;
                // Otherwise looks for a gap between two neighbours that are both at least the
                // spacing from the candidate; inserting there keeps every adjacent pair spaced.
                for (int i = 0; i < (sequenceList.Count - 1); i++)
                {
                    if (TargetDistance(sequenceList[i], fullList[0], cols) < spacing ||
                        TargetDistance(sequenceList[i + 1], fullList[0], cols) < spacing) continue;
                    sequenceList.Insert(i + 1, fullList[0]);
                    fullList.RemoveAt(0);
                    success = true;
                    break;
                }
                if (success == false)
                {
                    // A candidate with no slot is moved to the back; deferred counts such moves
                    // since the last mid-list insertion, and once every remaining candidate has
                    // been deferred in turn the attempt fails.
                    if (deferred < fullList.Count)
                    {
                        fullList.Add(fullList[0]);
                        fullList.RemoveAt(0);
                        deferred++;
                    }
                    else
                        throw new Exception("Solution failed");
                }
                else
                {
                    // A mid-list insertion changes the gaps, so deferred candidates may now fit
                    // and the count restarts.
                    deferred = 0;
                }

            }

            return sequenceList;
        }

        /// <summary>
        /// Distance between two cell indices, split row-major by the column count.
        /// </summary>
        private static double TargetDistance(int t1, int t2, int cols)
        {
            // Row-major decode: with 4 columns, 5 is (1,1) and 14 is (3,2), giving sqrt(4 + 1) ≈
            // 2.24.
            int row1 = t1 / cols;
            int col1 = t1 % cols;
            int row2 = t2 / cols;
            int col2 = t2 % cols;
            return Math.Sqrt((row1 - row2) * (row1 - row2) + (col1 - col2) * (col1 - col2));
        }

        #endregion
    }
}
