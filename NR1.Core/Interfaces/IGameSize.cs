namespace NR1.Core.Interfaces
{
    /// <summary>
    /// The size of the game grid, in targets.
    /// </summary>
    public interface IGameSize
    {
        int Width { get; }

        int Height { get; }
    }
}
