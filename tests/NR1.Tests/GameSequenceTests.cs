/*
 * Builds small grids straight from a GameSequence constructed with a null argument and checks
 * three ways of filling Activities: random generation, a balanced set and a row-by-row walk. Each
 * test makes its sequence through NewSequence, calls one Build method and reads Activities.
 */
using System;
using System.Linq;
using NR1.Models;
using Xunit;

namespace NR1.Tests
{
    /// <summary>
    /// Generate, Balanced and Test Sequence, on a sequence set up as the Game sets it up.
    /// </summary>
    public class GameSequenceTests
    {
        /// <summary>
        /// MinimumDistance 0.5 and NonRepeatInterval 1 are the same for every test; each test picks
        /// the grid and the count, and the rejection test raises MinimumDistance afterwards.
        /// </summary>
        private static GameSequence NewSequence(int height, int width, int numberOfActivities)
        {
            return new GameSequence(null)
            {
                Width = width,
                Height = height,
                MinimumDistance = 0.5,
                NonRepeatInterval = 1,
                NumberOfActivities = numberOfActivities
            };
        }

        [Fact]
        public void GenerateBuildsEveryActivityInsideTheGrid()
        {
            var sequence = NewSequence(4, 5, 2);

            sequence.BuildSequence();

            // Expects Height × Width × NumberOfActivities activities, here 4 × 5 × 2 = 40,
            // numbered 1 to 40 in order.
            Assert.Equal(40, sequence.Activities.Count);
            Assert.All(sequence.Activities, a => Assert.InRange(a.Row, 0, 3));
            Assert.All(sequence.Activities, a => Assert.InRange(a.Column, 0, 4));
            Assert.Equal(Enumerable.Range(1, 40), sequence.Activities.Select(a => a.SequenceNo));
        }

        [Fact]
        public void GenerateFirstActivityReachesTheLastRowAndColumn()
        {
            var sequence = NewSequence(3, 3, 1);
            var rows = new bool[3];
            var columns = new bool[3];

            // The first cell is drawn afresh on each build, so 200 builds are needed to check that
            // row 2 and column 2, the last indexes of the 3 × 3 grid, both come up at least once.
            for (var i = 0; i < 200; i++)
            {
                sequence.BuildSequence();
                rows[sequence.Activities[0].Row] = true;
                columns[sequence.Activities[0].Column] = true;
            }

            Assert.True(rows[2] && columns[2]);
        }

        [Fact]
        public void GenerateRejectsTooLargeMinimumDistance()
        {
            var sequence = NewSequence(5, 10, 1);
            sequence.MinimumDistance = 2.0;

            var error = Assert.Throws<ArgumentException>(() => sequence.BuildSequence());

            // On a 5 × 10 grid a MinimumDistance of 2.0 must be refused with exactly this message.
            Assert.Equal("Invalid Minimum Distance", error.Message);
        }

        [Fact]
        public void BalancedUsesEveryCellNumberOfActivitiesTimes()
        {
            var sequence = NewSequence(4, 5, 3);

            sequence.BuildBalancedSequence();

            // 3 visits to each of the 4 × 5 = 20 cells give 60; grouping by cell must give 20
            // groups of 3, so no cell is skipped or doubled.
            Assert.Equal(60, sequence.Activities.Count);
            var counts = sequence.Activities.GroupBy(a => (a.Row, a.Column)).ToList();
            Assert.Equal(20, counts.Count);
            Assert.All(counts, c => Assert.Equal(3, c.Count()));
        }

        [Fact]
        public void TestSequenceWalksTheGridRowByRow()
        {
            var sequence = NewSequence(2, 3, 2);

            sequence.BuildTestSequence();

            // With 2 rows, 3 columns and a count of 2, the walk runs along row 0, then row 1, then
            // the whole grid once more.
            var cells = sequence.Activities.Select(a => (a.Row, a.Column));
            Assert.Equal(new[] { (0, 0), (0, 1), (0, 2), (1, 0), (1, 1), (1, 2), (0, 0), (0, 1), (0, 2), (1, 0), (1, 1), (1, 2) }, cells);
        }
    }
}
