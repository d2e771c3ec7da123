namespace Microsoft.Shell
{
    /// <summary>
    /// The window messages the single-instance helper handles: a second copy hands its command
    /// line over in WM_COPYDATA.
    /// </summary>
    internal enum WM
    {
        COPYDATA = 0x004A,
    }
}
