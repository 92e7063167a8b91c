namespace NR1.Core.Models
{
    /// <summary>
    /// Where a target sits: its cell in the game grid and the machine cell that it lights.
    /// </summary>
    public class TargetData
    {
        public int RelativeRow { get; set; }

        public int RelativeColumn { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }
    }
}
