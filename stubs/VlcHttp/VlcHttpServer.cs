// Stand-in for VLC media player's old HTTP interface (no password, volume 0..512), written from
// what VLCRemote sends and reads. It keeps a real playlist and player state and lists the real
// files of a media folder of this machine, which it presents as drive C: of a Windows host. It
// decodes no media, so an item's length stays 0. Start: VlcHttp.exe PORT MEDIAFOLDER; it listens
// on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace VlcHttp
{
    public class VlcHttpServer
    {
        private const int MaxVolume = 512;

        private readonly HttpListener listener = new HttpListener();
        private readonly string mediaFolder;

        private readonly List<string> playlist = new List<string>();
        private int current = -1;
        private string state = "stop";
        private int volume = 256;
        private TimeSpan played = TimeSpan.Zero;
        private DateTime playingSince;

        public VlcHttpServer(int port, string mediaFolder)
        {
            this.mediaFolder = Path.GetFullPath(mediaFolder);
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: VlcHttp.exe PORT MEDIAFOLDER");
                Environment.Exit(2);
            }

            VlcHttpServer server = new VlcHttpServer(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("Serving " + server.mediaFolder + " as C: on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            this.listener.Start();
            Thread thread = new Thread(this.Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    // One thread serves every request, so the player's state needs no lock.
                    byte[] body = Encoding.UTF8.GetBytes(this.Handle(context.Request));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    context.Response.StatusCode = (e is FileNotFoundException || e is DirectoryNotFoundException) ? 404 : 500;
                }
                context.Response.Close();
            }
        }

        private string Handle(HttpListenerRequest request)
        {
            switch (request.Url.AbsolutePath)
            {
                case "/requests/status.xml":
                    this.RunCommand(request.QueryString["command"], request.QueryString);
                    return this.Status();
                case "/requests/playlist.xml":
                    return this.Playlist();
                case "/requests/browse.xml":
                    return this.Browse(request.QueryString["dir"]);
                default:
                    throw new FileNotFoundException(request.Url.AbsolutePath);
            }
        }

        #region player
        private void RunCommand(string command, System.Collections.Specialized.NameValueCollection query)
        {
            switch (command)
            {
                case null:
                    break;
                case "in_enqueue":
                    this.playlist.Add(Unescape(query["input"]));
                    break;
                // Any id in the query is ignored here: pl_play starts the current item, or the
                // first one when none is current, and resumes a paused one, whereas VLC's HTTP
                // interface plays the item whose id is given and falls back to the last active
                // item only when no id is sent.
                case "pl_play":
                    if (this.playlist.Count > 0)
                    {
                        if (this.current < 0)
                        {
                            this.current = 0;
                        }
                        this.SetState("playing");
                    }
                    break;
                case "pl_pause":
                    if (this.state != "stop")
                    {
                        this.SetState(this.state == "playing" ? "paused" : "playing");
                    }
                    break;
                case "pl_stop":
                    this.SetState("stop");
                    this.played = TimeSpan.Zero;
                    break;
                case "pl_next":
                    this.Move(1);
                    break;
                case "pl_previous":
                    this.Move(-1);
                    break;
                case "volume":
                    // "+N" and "-N" change the volume by N, a plain "N" sets it.
                    string val = query["val"].Trim();
                    int number = int.Parse(val, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
                    int target = (val.StartsWith("+") || val.StartsWith("-")) ? this.volume + number : number;
                    this.volume = Math.Max(0, Math.Min(MaxVolume, target));
                    break;
                default:
                    throw new ArgumentException("unknown command " + command);
            }
        }

        private void Move(int step)
        {
            if (this.playlist.Count == 0)
            {
                return;
            }
            this.current = ((this.current < 0 ? 0 : this.current + step) + this.playlist.Count) % this.playlist.Count;
            this.played = TimeSpan.Zero;
            this.playingSince = DateTime.UtcNow;
        }

        private void SetState(string newState)
        {
            this.played = this.Played();
            this.playingSince = DateTime.UtcNow;
            this.state = newState;
        }

        private TimeSpan Played()
        {
            return (this.state == "playing") ? this.played + (DateTime.UtcNow - this.playingSince) : this.played;
        }

        /// <summary>
        /// The client doubles backslashes and escapes quotes with a backslash; a backslash takes
        /// the character after it as it is.
        /// </summary>
        private static string Unescape(string input)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '\\' && i + 1 < input.Length)
                {
                    i++;
                }
                text.Append(input[i]);
            }
            return text.ToString();
        }

        private string Status()
        {
            return Xml(writer =>
            {
                // Only volume, length, time and state are written; VLC's status.xml carries more,
                // such as the loop, random and repeat flags, and its time follows the media
                // position, not the wall clock counted here.
                writer.WriteStartElement("root");
                writer.WriteElementString("volume", this.volume.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("length", "0");
                writer.WriteElementString("time", ((long)this.Played().TotalSeconds).ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("state", this.state);
                writer.WriteEndElement();
            });
        }

        private string Playlist()
        {
            return Xml(writer =>
            {
                writer.WriteStartElement("node");
                writer.WriteAttributeString("name", "Playlist");
                for (int i = 0; i < this.playlist.Count; i++)
                {
                    // Leaves here carry no duration attribute, which VLC's playlist.xml writes for
                    // each item.
                    writer.WriteStartElement("leaf");
                    writer.WriteAttributeString("id", i.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("name", NameOf(this.playlist[i]));
                    writer.WriteAttributeString("uri", this.playlist[i]);
                    if (i == this.current)
                    {
                        writer.WriteAttributeString("current", "current");
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
        }
        #endregion

        #region browse
        /// <summary>
        /// An empty dir, "C:" and "C:\" list the media folder itself; "C:\Music" lists its Music
        /// folder.
        /// </summary>
        private string Browse(string dir)
        {
            string relative = (dir ?? "").Trim();
            if (relative.StartsWith("C:", StringComparison.OrdinalIgnoreCase))
            {
                relative = relative.Substring(2);
            }
            relative = relative.Trim('\\');
            string folder = Path.Combine(this.mediaFolder, relative.Replace('\\', Path.DirectorySeparatorChar));
            string prefix = (relative == "") ? @"C:\" : @"C:\" + relative + @"\";
            DirectoryInfo info = new DirectoryInfo(folder);

            return Xml(writer =>
            {
                writer.WriteStartElement("root");
                foreach (FileSystemInfo item in info.GetFileSystemInfos())
                {
                    bool isDirectory = item is DirectoryInfo;
                    writer.WriteStartElement("element");
                    writer.WriteAttributeString("type", isDirectory ? "directory" : "file");
                    writer.WriteAttributeString("size", isDirectory ? "0" : ((FileInfo)item).Length.ToString(CultureInfo.InvariantCulture));
                    // The written newline becomes &#xA;, which keeps it through the client's parser.
                    writer.WriteAttributeString("date", item.LastWriteTime.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n");
                    writer.WriteAttributeString("path", prefix + item.Name);
                    writer.WriteAttributeString("name", item.Name);
                    writer.WriteAttributeString("extension", isDirectory ? "" : item.Extension.TrimStart('.'));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
        }
        #endregion

        private static string NameOf(string path)
        {
            return path.Substring(path.LastIndexOf('\\') + 1);
        }

        private static string Xml(Action<XmlWriter> write)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                write(writer);
            }
            return text.ToString();
        }
    }
}
