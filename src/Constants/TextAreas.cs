namespace VLCRemote.Constants
{
    /// <summary>
    /// Holds string constant values for the various text information strings on the user interface
    /// </summary>
    public static class TextAreas
    {
        /// <summary>
        /// Control names of the on-screen text areas, prefixed "txt".
        /// </summary>
        public const string NowPlaying = "txtNowPlaying";

        public const string Volume = "txtVolume";

        public const string Time = "txtTime";
    }
}
