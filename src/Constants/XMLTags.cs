/*
 * Gathers XML element and attribute names, relative XPath expressions and a date format as
 * constants in one static class.
 */
namespace VLCRemote.Constants
{
    /// <summary>
    /// Constant strings for XML tags used in the project.
    /// </summary>
    public static class XMLTags
    {
        /// <summary>
        /// Selects every descendant leaf element whose current attribute equals the literal
        /// 'current'.
        /// </summary>
        public const string DecendantLeafCurrent = "descendant::leaf[@current='current']";

        public const string Name = "name";

        /// <summary>
        /// A composite format string, so string.Format with "Play" yields
        /// descendant::command[name='Play']; a quote in the value would break the XPath.
        /// </summary>
        public const string DecendantCommandName = "descendant::command[name='{0}']";

        public const string Action = "action";

        /// <summary>
        /// A bare axis prefix, completed by appending an element name, e.g. "descendant::" + "name"
        /// gives "descendant::name".
        /// </summary>
        public const string Decendant = "descendant::";

        public const string DecendantRegion = "descendant::region";

        public const string DecendantText = "descendant::text";

        public const string X = "X";

        public const string Y = "Y";

        public const string Width = "Width";

        public const string Height = "Height";

        public const string Font = "Font";

        public const string Color = "Color";

        public const string TextSize = "Size";

        public const string InitialValue = "InitialValue";

        public const string DecendantConfig = "descendant::config";

        public const string BaseImage = "BaseImage";

        public const string MouseOverImage = "MouseOverImage";

        public const string MouseDownImage = "MouseDownImage";

        public const string SkinFolder = "SkinFolder";

        public const string SystemIdealTimeout = "SystemIdealTimeout";

        public const int IdealTimeoutMinVal = 30;

        public const string LogLevel = "LogLevel";

        public const string DecendantElement = "descendant::element";

        public const string Type = "type";

        public const string Size = "size";

        public const string Date = "date";

        /// <summary>
        /// A .NET custom format of weekday, month, day, 24-hour time and year; the trailing newline
        /// must also appear in input parsed exactly with it.
        /// </summary>
        public const string DateTimeFormat = "ddd MMM dd HH:mm:ss yyyy\n";

        public const string Path = "path";

        public const string Extension = "extension";

        public const string DecendantFileBrowse = "descendant::fileBrowse";

        public const string DecendantFilter = "descendant::filter";

        public const string Extentions = "extentions";
    }
}
