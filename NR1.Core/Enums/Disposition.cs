namespace NR1.Core.Enums
{
    /// <summary>
    /// The outcome of an activity: not yet run, pressed in time, or timed out.
    /// </summary>
    public enum Disposition
    {
        None,
        Completed,
        Missed
    }
}
