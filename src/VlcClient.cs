/*
 * Drives a player's HTTP interface by logical command names: each name is looked up in a commands
 * XML file, whose Action text gives the request path. Each reply is loaded into one of three
 * cached XmlDocuments for status, playlist and browse results. Commands are sent only while
 * IsConnected is true; Connect(server, port) sets the flag and keeps it only if a status refresh
 * succeeds. GetParam and GetCurrentPlayedItem read the cached replies, so they show what the last
 * UpdateStatus or RunCommand fetched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Net;
using VLCRemote.Constants;

namespace VLCRemote
{
    public class VLCClient
    {
        private bool isConnected;

        private XmlDocument xmlStatus;
        private XmlDocument xmlPlaylist;
        /// <summary>
        /// Filled only by LoadCommandsFile; while it is empty, every command lookup finds nothing
        /// and returns false.
        /// </summary>
        private XmlDocument xmlCommands;
        private XmlDocument xmlBrowse;

        #region properties
        public string Server { get; set; }
        public string Port { get; set; }
        public bool IsConnected { get { return isConnected; } }
        public string CommandsFile { set { LoadCommandsFile(value); } }
        #endregion

        #region constructors
        public VLCClient() : this(null, null, null) { }
        public VLCClient(string commandsFile) : this(null, null, commandsFile) { }
        /// <summary>
        /// A null commandsFile loads nothing and leaves the client unconnected.
        /// </summary>
        public VLCClient(string server, string port, string commandsFile)
        {
            xmlStatus = new XmlDocument();
            xmlCommands = new XmlDocument();
            xmlPlaylist = new XmlDocument();
            xmlBrowse = new XmlDocument();

            Server = server;
            Port = port;

            CommandsFile = commandsFile;
            isConnected = false;
        }
        #endregion

        #region configuration
        /// <summary>
        /// A null name or a missing file leaves the current commands unchanged. A file that exists
        /// but isn't valid XML makes Load throw, and through the CommandsFile setter that also
        /// reaches the constructor.
        /// </summary>
        public void LoadCommandsFile(string commandsFile)
        {
            // CodeBase is a file URI, so LocalPath turns it into a plain path; a rooted
            // commandsFile makes Path.Combine ignore it.
            string localPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            string fileName = (commandsFile != null) ? Path.Combine(localPath, commandsFile) : null;

            if (commandsFile != null && File.Exists(fileName))
            {
                xmlCommands.Load(fileName);
            }
        }
        #endregion

        #region connection
        /// <summary>
        /// Only checks that Server and Port are not null and sets the flag; no request is made
        /// here.
        /// </summary>
        public bool Connect()
        {
            if (Server == null || Port == null)
            {
                return false;
            }

            isConnected = true;

            return true;
        }

        public bool Connect(string server, string port)
        {
            if (server == null || port == null || server == "" || port == "")
            {
                return false;
            }

            Server = server;
            Port = port;

            // The flag is set first because _RunCommand refuses to run while unconnected; the
            // status request's result then decides whether the connection stays up.
            isConnected = true;
            isConnected = UpdateStatus();

            return isConnected;
        }

        public void Disconnect()
        {
            isConnected = false;
        }
        #endregion

        #region web request
        private bool ExecuteWebRequest(string cmd, XmlDocument xmlDoc)
        {
            bool success = true;
            
            try
            {
                string uriValue = "http://" + Server + ":" + Port + cmd;

                Uri httpTarget = new Uri(uriValue);
                HttpWebRequest webReq = (HttpWebRequest) WebRequest.Create(httpTarget);
				// Requests go straight to the server and never through a configured proxy.
				webReq.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse();

                if (webResp != null)
                {
                    Stream respStr = webResp.GetResponseStream();

                    try
                    {
                        xmlDoc.Load(respStr);
                    }
                    catch
                    {
                        success = false;
                    }

                    respStr.Close();
                    webResp.Close();

                    return success;
                }
            }
            catch
            {
                success = false;
            }

            return success;
        }
        #endregion

        /// <summary>
        /// Returns false when unconnected, when the name isn't in the commands file, or when the
        /// command has no Action node. The escaped param is appended to the Action text with no
        /// separator, and a null param appends nothing. For example, My Music becomes My%20Music.
        /// </summary>
        private bool _RunCommand(string cmd, string param, XmlDocument xmlDoc)
        {
            // check if connected
            if (!IsConnected)
            {
                return false;
            }

            try
            {
                // The name is placed inside an XPath pattern; an XPath error from an unusual name
                // is logged and gives false.
                string findCommand = string.Format(XMLTags.DecendantCommandName, cmd);
                XmlNode commandNode = xmlCommands.SelectSingleNode(findCommand);

                if (commandNode != null)
                {
                    XmlNode actionNode = commandNode.SelectSingleNode(XMLTags.Action);

                    if (actionNode != null)
                    {
                        if (param != null)
                        {
                            param = Uri.EscapeDataString(param);
                        }
                        return ExecuteWebRequest(actionNode.InnerText + param, xmlDoc);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.GetInstance().Error(e);
            }

            return false;
        }

        public bool RunCommand(string cmd)
        {
            return _RunCommand(cmd, null, xmlStatus);
        }

        public bool RunCommand(string cmd, string param)
        {
            return _RunCommand(cmd, param, xmlStatus);
        }

        #region get parameters
        /// <summary>
        /// Looks up the named element anywhere in the last status reply. A name that isn't present
        /// makes paramNode null; the resulting exception is logged and null is returned.
        /// </summary>
        public string GetParam(string param)
        {
            if (!IsConnected)
            {
                return null;
            }

            try
            {
                string findCommand = XMLTags.Decendant + param;
                XmlNode paramNode = xmlStatus.SelectSingleNode(findCommand);

                return paramNode.InnerText;
            }
            catch (Exception e)
            {
                Logger.GetInstance().Error(e);
            }

            return null;
        }

        /// <summary>
        /// Returns the name attribute of the first matching node in the last playlist reply, or
        /// null when none matches or the client is unconnected.
        /// </summary>
        public string GetCurrentPlayedItem()
        {
            if (!IsConnected)
            {
                return null;
            }

            try
            {
                XmlNode node = xmlPlaylist.SelectSingleNode(XMLTags.DecendantLeafCurrent);
                if (node != null)
                {
                    return node.Attributes.GetNamedItem(XMLTags.Name).Value;
                }
            }
            catch (Exception e)
            {
                Logger.GetInstance().Error(e);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// The playlist is refreshed first but its result is ignored; only the status request
        /// decides the return value, which Connect uses as the connection state.
        /// </summary>
        public bool UpdateStatus()
        {
            _RunCommand(Commands.PlayList, null, xmlPlaylist);
            return _RunCommand(Commands.Status, null, xmlStatus);
        }

        /// <summary>
        /// A bad size becomes 0, and a date not in XMLTags.DateTimeFormat becomes
        /// DateTime.MinValue. A missing name, type, path or extension attribute throws, and the
        /// whole call then returns null, as it does when the request fails.
        /// </summary>
        public List<BrowseItemInfo> BrowseFolder(string rootFolder)
        {
            try
            {
                if (_RunCommand(Commands.Browse, rootFolder, xmlBrowse))
                {
                    List<BrowseItemInfo> foundItems = new List<BrowseItemInfo>();

                    XmlNodeList items = xmlBrowse.SelectNodes(XMLTags.DecendantElement);
                    foreach (XmlNode item in items)
                    {
                        string name = item.Attributes.GetNamedItem(XMLTags.Name).InnerText;
                        // The match is exact and case-sensitive, so any other type text counts as
                        // a file.
                        bool isDir = (item.Attributes.GetNamedItem(XMLTags.Type).InnerText == "directory") ? true : false;

                        long size;
                        try
                        {
                            size = Convert.ToInt64(item.Attributes.GetNamedItem(XMLTags.Size).InnerText);
                        }
                        catch
                        {
                            size = 0;
                        }

                        DateTime date;
                        try
                        {
                            date = DateTime.ParseExact(item.Attributes.GetNamedItem(XMLTags.Date).InnerText, XMLTags.DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            date = DateTime.MinValue;
                        }

                        string fullPath = item.Attributes.GetNamedItem(XMLTags.Path).InnerText;

                        string extension = item.Attributes.GetNamedItem(XMLTags.Extension).InnerText;

                        BrowseItemInfo info = new BrowseItemInfo(isDir, size, date, fullPath, name, extension);

                        foundItems.Add(info);
                    }

                    return foundItems;
                }
            }
            catch (Exception e)
            {
                Logger.GetInstance().Error(e);
            }

            return null;
        }
    }
}
