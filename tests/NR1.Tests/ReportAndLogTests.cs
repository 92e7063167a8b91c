/*
 * Checks that ToCsv writes activities as rows in the column order of Activity's properties
 * whatever the current culture is. It also checks that DataLogger appends a finished activity to a
 * csv file under the Logs folder only while its static LogData flag is set. Each test restores the
 * culture or flag it changes in a finally block so later tests are not affected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NR1.Core.Enums;
using NR1.Core.Models;
using NR1.Core.Utilities;
using NR1.Models;
using Xunit;

// The data log is static, and a panel test's activity logs too while LogData is set.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NR1.Tests
{
    /// <summary>
    /// Export Report's rows, and the data log that the log argument turns on.
    /// </summary>
    public class ReportAndLogTests
    {
        /// <summary>
        /// The Logs folder beside the test assembly, where the log test expects DataLogger's csv
        /// files.
        /// </summary>
        private static readonly string LogFolder = Path.Combine(AppContext.BaseDirectory, "Logs");

        [Fact]
        public void ReportRowsFollowTheHeaderInAnyCulture()
        {
            var sequence = new GameSequence(null) { Width = 1, Height = 1, NumberOfActivities = 1 };
            sequence.BuildTestSequence();
            sequence.Activities.Add(new Activity
            {
                SequenceNo = 2, Row = 3, Column = 4, DistanceFromLast = 1.5,
                Disposition = Disposition.Completed, ReactionTime = 250
            });
            var culture = CultureInfo.CurrentCulture;
            // German culture writes 1.5 as 1,5, which would split the field; the expected row
            // keeps the dot, so ToCsv has to format without the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // BuildTestSequence gives one activity with default values, hence the first row
                // 1,0,0,0,None,0.
                var report = sequence.Activities.ToCsv().ToList();

                Assert.Equal("SequenceNo,Row,Column,DistanceFromLast,Disposition,ReactionTime",
                    string.Join(",", typeof(Activity).GetProperties().Select(p => p.Name)));
                Assert.Equal(new[] { "1,0,0,0,None,0", "2,3,4,1.5,Completed,250" }, report);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FinishedActivitiesAreLoggedOnlyWithLogData()
        {
            try
            {
                DataLogger.LogData = true;
                RunOneMissedActivity();
                // Takes the most recently written csv, the one the run above should have appended
                // to.
                var logFile = new DirectoryInfo(LogFolder).GetFiles("*.csv").OrderBy(f => f.LastWriteTimeUtc).Last();
                // Only the end of the line is checked, matching the SequenceNo through
                // ReactionTime fields of the missed activity.
                Assert.EndsWith(",1,0,0,Missed,0", File.ReadAllLines(logFile.FullName).Last());

                DataLogger.LogData = false;
                // Snapshots each file's length, so a new file or an appended line with LogData off
                // makes the dictionaries differ.
                var before = Directory.GetFiles(LogFolder).ToDictionary(f => f, f => new FileInfo(f).Length);
                RunOneMissedActivity();
                Assert.Equal(before, Directory.GetFiles(LogFolder).ToDictionary(f => f, f => new FileInfo(f).Length));
            }
            finally
            {
                // LogData is static, so it is cleared even when an assert fails.
                DataLogger.LogData = false;
            }
        }

        /// <summary>
        /// As StartGame runs a one-cell sequence on a machine with no devices.
        /// </summary>
        private static void RunOneMissedActivity()
        {
            var sequence = new GameSequence(null) { Width = 1, Height = 1, NumberOfActivities = 1 };
            sequence.BuildTestSequence();
            var panel = new GamePanel(new Machine());
            DataLogger.NewGameStarted();
            panel.BuildMatrix(sequence);
            var target = panel.GetTargetByLocation(0, 0);

            // With no devices, nothing can press the cell, so the 50 ms limit runs out and the
            // activity ends Missed.
            target.StartActivity(sequence.Activities[0], 50, 0, 1000, false);

            Assert.True(SpinWait.SpinUntil(() => !target.IsActive, 5000));
        }
    }
}
