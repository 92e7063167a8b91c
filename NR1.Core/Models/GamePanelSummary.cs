using NR1.Core.Enums;

namespace NR1.Core.Models
{
    /// <summary>
    /// Running totals of a game: activities completed and missed, and the mean response time of
    /// the completed ones.
    /// </summary>
    public class GamePanelSummary
    {
        private readonly object _lock = new object();
        private long _totalResponseTime;

        public int Completed { get; private set; }

        public int Missed { get; private set; }

        public int AverageResponseTime => Completed > 0 ? (int)(_totalResponseTime / Completed) : 0;

        public void Update(Disposition disposition, int responseTime)
        {
            // Targets finish on their own threads.
            lock (_lock)
            {
                if (disposition == Disposition.Completed)
                {
                    Completed++;
                    _totalResponseTime += responseTime;
                }
                else if (disposition == Disposition.Missed)
                {
                    Missed++;
                }
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                Completed = 0;
                Missed = 0;
                _totalResponseTime = 0;
            }
        }
    }
}
