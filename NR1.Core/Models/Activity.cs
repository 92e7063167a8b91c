using NR1.Core.Enums;

namespace NR1.Core.Models
{
    /// <summary>
    /// One step of a sequence: the game cell to light and, once run, how it went. Its public
    /// properties are what a saved sequence and an exported report hold, in this order.
    /// </summary>
    public class Activity
    {
        public int SequenceNo { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public double DistanceFromLast { get; set; }

        public Disposition Disposition { get; set; }

        /// <summary>
        /// Milliseconds from lighting to the press.
        /// </summary>
        public int ReactionTime { get; set; }

        /// <summary>
        /// Forgets the result of an earlier run.
        /// </summary>
        public void ClearData()
        {
            Disposition = Disposition.None;
            ReactionTime = 0;
        }
    }
}
