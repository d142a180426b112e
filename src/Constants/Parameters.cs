namespace VLCRemote.Constants
{
    /// <summary>
    /// Holds string constant values for the common programm parameters
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Status field names, matched case-sensitively against the player's reply.
        /// </summary>
        public const string State = "state";

        public const string Volume = "volume";

        public const string Time = "time";

        public const string Length = "length";

        /// <summary>
        /// Upper bound of the volume value read from the player.
        /// </summary>
        public const int MaxVolume = 512;
    }
}
