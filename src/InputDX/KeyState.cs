namespace IxneBex.InputDX
{
    /// <summary>
    /// State of an InputKeyContainer over the updates: Pressed on the first update held, Down
    /// after it, Up on the first update released, None after it.
    /// </summary>
    public enum KeyState
    {
        None,
        Pressed,
        Down,
        Up
    }
}
