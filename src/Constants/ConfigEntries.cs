namespace VLCRemote.Constants
{
    /// <summary>
    /// This is needed to store and save user space entries.
    /// </summary>
    public static class RegEntry
    {
        public static string RegKeyApp = @"HKEY_CURRENT_USER\VLCRemote";

        public static string RegNameServer = @"server";
        public static string RegNamePort = @"port";
        public static string RegNameSkin = @"skin";
        public static string RegNameBrowseFolder = @"folder";
    }

	public static class ConfigFiles
	{
		public static string MainConfig = @"config.xml";
		public static string Commands = @"commands.xml";
		/// <summary>
		/// Wildcard pattern: any XML file in the skin folder counts as the skin, so the folder must
		/// contain exactly one.
		/// </summary>
		public static string Skin = @"*.xml";
	}
}
