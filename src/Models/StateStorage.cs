/*
 * Plain data holder for the grid size, trial count, timing, offset and display settings, together
 * with the activity list and per-target data; the nullable settings can be left unset.
 */
using System.Collections.Generic;
using NR1.Core.Models;

namespace NR1.Models
{
    public class StateStorage
    {
        public int Height { get; set; }

        public int Width { get; set; }

        public int Trials { get; set; }

        public int? ActivationDuration { get; set; }

        public int? TimeBetweenActivity { get; set; }

        public int? TimeRandomness { get; set; }

        public int? PreStartDelay { get; set; }

        public int? Debounce { get; set; }

        public int XOffset { get; set; }

        public int YOffset { get; set; }

        public int? Brightness { get; set; }

        public bool? Antisaccide { get; set; }

        public List<Activity> Activities { get; set; }

        public List<TargetData> TargetsData { get; set; }

        /// <summary>
        /// Both lists start empty, so a new instance never has null collections.
        /// </summary>
        public StateStorage()
        {
            Activities = new List<Activity>();
            TargetsData = new List<TargetData>();
        }
    }
}
