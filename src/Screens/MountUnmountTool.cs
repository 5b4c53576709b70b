namespace Telbezo.Palplus.LocalTerminal.Application.Screens
{
    /// <summary>
    /// Represents the the magnit types for unmounting
    /// </summary>
    public enum MountUnmountTool
    {
        /// <summary>
        /// magnit changing
        /// </summary>
        Change,
        /// <summary>
        /// module mounting
        /// </summary>
        Mount,
        /// <summary>
        /// module unmounting
        /// </summary>
        Unmount,

        /// <summary>
        /// Unlike the other members, this value has no summary of its own.
        /// </summary>
        ChangeSyringe
    }
}
