using System;
using NR1.Core.Enums;

namespace NR1.Core.Events
{
    public class ActivityCompletedEventArgs : EventArgs
    {
        public Disposition Disposition { get; set; }

        /// <summary>
        /// Milliseconds from lighting to the press; 0 for a missed activity.
        /// </summary>
        public int ResponseTime { get; set; }
    }
}
