using System;
using System.IO;
using NR1.Core.Models;

namespace NR1.Core.Utilities
{
    /// <summary>
    /// With LogData set (the program's log argument), each game writes its finished activities to
    /// a new file in Logs beside the program; without it nothing is written.
    /// </summary>
    public static class DataLogger
    {
        private static readonly object LogLock = new object();
        private static string _logFile;

        public static bool LogData { get; set; }

        public static void NewGameStarted()
        {
            if (!LogData)
            {
                return;
            }

            lock (LogLock)
            {
                var folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Logs"));
                _logFile = Path.Combine(folder.FullName, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv");
                File.WriteAllText(_logFile, "Time,SequenceNo,Row,Column,Disposition,ReactionTime" + Environment.NewLine);
            }
        }

        internal static void ActivityFinished(Activity activity)
        {
            lock (LogLock)
            {
                if (!LogData || _logFile == null)
                {
                    return;
                }

                var line = string.Join(",", DateTime.Now.ToString("O"), activity.SequenceNo, activity.Row,
                    activity.Column, activity.Disposition, activity.ReactionTime);
                File.AppendAllText(_logFile, line + Environment.NewLine);
            }
        }
    }
}
