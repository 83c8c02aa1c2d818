namespace SolmeRex
{
    /// <summary>
    /// The source or target of a drag and drop (DroppedEventArgs).
    /// </summary>
    public interface IDragDropSource
    {
    }
}
