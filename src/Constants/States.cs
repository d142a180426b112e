namespace VLCRemote.Constants
{
    /// <summary>
    /// Holds string values of the common states the program can be in.
    /// </summary>
    public static class States
    {
        /// <summary>
        /// State value compared against the player's reported "state" field.
        /// </summary>
        public const string Stop = "stop";
    }
}
