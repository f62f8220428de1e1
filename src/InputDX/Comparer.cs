namespace IxneBex.InputDX
{
    /// <summary>
    /// How a MouseAxisKey compares the axis reading with its value.
    /// </summary>
    public enum Comparer
    {
        Greater,
        Less
    }
}
