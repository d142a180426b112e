namespace VLCRemote.Constants
{
    /// <summary>
    /// String value constants for each of the commands that can be issued from the user interface
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Command names must match the name values of the command elements, which are looked up
        /// with DecendantCommandName.
        /// </summary>
        public const string Play = "Play";

        public const string Pause = "Pause";

        /// <summary>
        /// The command name "GetStatus" differs from the constant's name Status.
        /// </summary>
        public const string Status = "GetStatus";

        public const string PlayList = "Playlist";

        public const string Browse = "Browse";

        public const string Settings = "Settings";

        public const string Exit = "Exit";

        public const string Add2Playlist = "Add2Playlist";
    }
}
