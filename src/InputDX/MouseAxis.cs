namespace IxneBex.InputDX
{
    /// <summary>
    /// Mouse axes: X and Y motion, Z the wheel.
    /// </summary>
    public enum MouseAxis
    {
        X,
        Y,
        Z
    }
}
