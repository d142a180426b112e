/*
 * Shows a skinned remote-control face and turns clicks on its hot regions into named commands.
 * LoadSettings reads the one skin XML in a folder into region rectangles, their command names,
 * text areas and three state images. OnPaint composes the base image, the hover or pressed image
 * for the active region, and every text area into an off-screen bitmap, then copies it to the
 * screen. The mouse handlers keep activeRegion and activeRegionIndex in step and invalidate only
 * the rectangles that change. OnClick raises CommandEvent with the active region's command, and
 * SetText changes one text area's value and repaints just that area.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using VLCRemote.Constants;

namespace VLCRemote
{
    class ImageScreen : Control
    {
        #region properties
        private Image baseImage;
        /// <summary>
        /// Setting a path loads that file as a Bitmap and replaces the shown base image. Setting
        /// null leaves the loaded image in place, though the getter then returns null. Load errors
        /// are logged and never thrown to the caller.
        /// </summary>
        public string BaseImage
        {
            get { return baseImageFile; }
            set
            {
                try
                {
                    baseImageFile = value;
                    if (baseImageFile != null)
                    {
                        // The earlier bitmap is disposed once the new one has loaded; a load
                        // failure keeps the old image while the getter already reports the new path.
                        Image image = new Bitmap(baseImageFile);
                        if (baseImage != null)
                        {
                            baseImage.Dispose();
                        }
                        baseImage = image;
                    }
                }
                catch (Exception e)
                {
                    Logger.GetInstance().Error(e);
                }
            }
        }

        string baseImageFile;

        private Image mouseoverImage;
        /// <summary>
        /// Loads and disposes the same way as BaseImage; this image is drawn only inside the active
        /// region while no mouse button is held.
        /// </summary>
        public string MouseOverImage
        {
            get { return mouseoverImageFile; }
            set
            {
                try
                {
                    mouseoverImageFile = value;
                    if (mouseoverImageFile != null)
                    {
                        Image image = new Bitmap(mouseoverImageFile);
                        if (mouseoverImage != null)
                        {
                            mouseoverImage.Dispose();
                        }
                        mouseoverImage = image;
                    }
                }
                catch (Exception e)
                {
                    Logger.GetInstance().Error(e);
                }
            }
        }

        string mouseoverImageFile;

        private Image mousedownImage;
        /// <summary>
        /// Loads and disposes the same way again; this image is drawn only inside the active region
        /// while a button is held.
        /// </summary>
        public string MouseDownImage
        {
            get { return mousedownImageFile; }
            set
            {
                try
                {
                    mousedownImageFile = value;
                    if (mousedownImageFile != null)
                    {
                        Image image = new Bitmap(mousedownImageFile);
                        if (mousedownImage != null)
                        {
                            mousedownImage.Dispose();
                        }
                        mousedownImage = image;
                    }
                }
                catch (Exception e)
                {
                    Logger.GetInstance().Error(e);
                }
            }
        }

        string mousedownImageFile;

        /// <summary>
        /// regions and commands are filled together in LoadSettings, so index i of one matches
        /// index i of the other; activeRegionIndex indexes both.
        /// </summary>
        private List<Rectangle> regions;
        private List<string> commands;
        private List<TextArea> textAreas;

        /// <summary>
        /// Write-only: assigning a folder reloads the whole skin from that folder.
        /// </summary>
        public string XmlSettingsFolder { set { LoadSettings(value); } }

        /// <summary>
        /// Set on mouse down and cleared on mouse up; OnPaint uses it to choose the pressed image
        /// over the hover image.
        /// </summary>
        private bool isPressed;
        #endregion

        /// <summary>
        /// An empty rectangle together with index -1 means no region is under the mouse;
        /// ActivateRegion always sets or clears both at once.
        /// </summary>
        private Rectangle activeRegion = Rectangle.Empty;
        private int activeRegionIndex = -1;

        public ImageScreen()
        {
            regions = new List<Rectangle>();
            commands = new List<string>();
            textAreas = new List<TextArea>();
        }

        /// <summary>
        /// Nothing is cleared until the skin file has parsed, so a folder with zero or several .xml
        /// files, or a file that isn't valid XML, keeps the previous skin. A missing node or bad
        /// number after the clear is logged, leaves the lists partly refilled and skips the image
        /// reload.
        /// </summary>
        private void LoadSettings(string folder)
        {
            if (folder == null || folder == "")
            {
                return;
            }

            try
            {
                XmlDocument xml = new XmlDocument();
                
                //load xml document
                DirectoryInfo d = new DirectoryInfo(folder);
                FileInfo[] skinFiles = d.GetFiles(Constants.ConfigFiles.Skin);

                if (skinFiles.Length != 1)
                {
                    // we currently only support a singe skin file in the folder
                    return;
                }

                xml.Load(skinFiles[0].FullName);

                regions.Clear();
                commands.Clear();
                textAreas.Clear();

                XmlNodeList nodeList = xml.SelectNodes(XMLTags.DecendantRegion);
                foreach (XmlNode node in nodeList)
                {
                    // SelectSingleNode returns null for a missing child, and Convert.ToInt32
                    // throws FormatException on non-numeric text; either ends the load through the
                    // catch below.
                    int x = Convert.ToInt32(node.SelectSingleNode(XMLTags.X).InnerText);
                    int y = Convert.ToInt32(node.SelectSingleNode(XMLTags.Y).InnerText);
                    int width = Convert.ToInt32(node.SelectSingleNode(XMLTags.Width).InnerText);
                    int height = Convert.ToInt32(node.SelectSingleNode(XMLTags.Height).InnerText);
                    regions.Add(new Rectangle(x, y, width, height));
                    commands.Add(node.SelectSingleNode(XMLTags.Name).InnerText);
                }

                nodeList = xml.SelectNodes(XMLTags.DecendantText);
                foreach (XmlNode node in nodeList)
                {
                    string name;
                    int x, y, width, height;
                    float size;
                    string font;
                    string value;
                    int color;

                    name = node.SelectSingleNode(XMLTags.Name).InnerText;
                    x = Convert.ToInt32(node.SelectSingleNode(XMLTags.X).InnerText);
                    y = Convert.ToInt32(node.SelectSingleNode(XMLTags.Y).InnerText);
                    width = Convert.ToInt32(node.SelectSingleNode(XMLTags.Width).InnerText);
                    height = Convert.ToInt32(node.SelectSingleNode(XMLTags.Height).InnerText);
                    size = Convert.ToSingle(node.SelectSingleNode(XMLTags.TextSize).InnerText);
                    font = node.SelectSingleNode(XMLTags.Font).InnerText;
                    value = node.SelectSingleNode(XMLTags.InitialValue).InnerText;
                    // The colour text is read as hexadecimal, and Color.FromArgb(int) treats the
                    // top byte as alpha: FF0000FF gives opaque blue, while 0000FF has alpha 0 and
                    // draws nothing.
                    color = Convert.ToInt32(node.SelectSingleNode(XMLTags.Color).InnerText, 16);

                    textAreas.Add(new TextArea(name, x, y, width, height, font, size, value, Color.FromArgb(color)));
                }

                XmlNode configNode = xml.SelectSingleNode(XMLTags.DecendantConfig);
                // Image names are relative to the skin folder; Path.Combine returns a rooted name
                // unchanged.
                BaseImage = Path.Combine(folder, configNode.SelectSingleNode(XMLTags.BaseImage).InnerText);
                MouseOverImage = Path.Combine(folder, configNode.SelectSingleNode(XMLTags.MouseOverImage).InnerText);
                MouseDownImage = Path.Combine(folder, configNode.SelectSingleNode(XMLTags.MouseDownImage).InnerText);
                // Repaint all of it, so no part of the previous skin stays on screen.
                Invalidate();
            }
            catch (Exception e)
            {
                Logger.GetInstance().Error(e);
            }
        }

        /// <summary>
        /// Only the first area whose name matches exactly (ordinal ==) is changed. Returns false
        /// when no area has that name, for example before any skin has loaded.
        /// </summary>
        public bool SetText(string textAreaName, string value)
        {
            foreach (TextArea t in textAreas)
            {
                if (t.Name == textAreaName)
                {
                    t.Value = value;
                    Invalidate(t.Rectangle);
                    return true;
                }
            }

            return false;
        }

        #region drawing
        /// <summary>
        /// Off-screen buffer and its Graphics, kept between paints and rebuilt only when the client
        /// size changes.
        /// </summary>
        Image imgOffscreen = null;
        Graphics gxOff = null;

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // this prevents flickering
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The buffer is made again at the control's new size whenever that size has changed.
            if ((imgOffscreen == null) || (imgOffscreen.Size != ClientSize))
            {
                if (imgOffscreen != null)
                {
                    // gxOff draws onto the old bitmap, so it is disposed and set to null first;
                    // the check below then makes a new one for the new bitmap.
                    gxOff.Dispose();
                    gxOff = null;
                    imgOffscreen.Dispose();
                }
                imgOffscreen = new Bitmap(ClientSize.Width, ClientSize.Height);
            }

            if (gxOff == null)
            {
                gxOff = Graphics.FromImage(imgOffscreen);
            }

            // The whole buffer is cleared, but the base image is copied only within the clip
            // rectangle. The final copy to e.Graphics is clipped as well, so only the invalidated
            // area reaches the screen.
            gxOff.Clear(BackColor);

            if (baseImage != null)
            {
				gxOff.DrawImage(baseImage, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
			}

            // Source and destination use the same rectangle, so the hover and pressed images must
            // line up pixel for pixel with the base image.
            if (!activeRegion.IsEmpty)
            {
                if (isPressed)
                {
                    if (mousedownImage != null)
                    {
						gxOff.DrawImage(mousedownImage, activeRegion, activeRegion, GraphicsUnit.Pixel);
					}
                }
                else
                {
                    if (mouseoverImage != null)
                    {
						gxOff.DrawImage(mouseoverImage, activeRegion, activeRegion, GraphicsUnit.Pixel);
					}
                }
            }

            if (textAreas != null)
            {
                // Text is drawn last, over the images, and wraps within each area's rectangle; a
                // brush is made and disposed for each area.
                foreach (TextArea t in textAreas)
                {
                    using (SolidBrush brush = new SolidBrush(t.Color))
                    {
                        gxOff.DrawString(t.Value, t.Font, brush, t.Rectangle);
                    }
                }
            }

            e.Graphics.DrawImage(imgOffscreen, 0, 0);

            base.OnPaint(e);
        }
        #endregion

        #region events
        /// <summary>
        /// Moves that stay inside the current region return early, so they cause no repaint and
        /// skip base.OnMouseMove and the MouseMove event.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (activeRegion.Contains(e.X, e.Y))
            {
                return;
            }

            ActivateRegion(e);

            base.OnMouseMove(e);
        }
        
        /// <summary>
        /// Clears the current region and repaints its old rectangle, then takes the first region in
        /// skin order that contains the point. Where regions overlap, the earlier one wins; a point
        /// outside every region leaves none active.
        /// </summary>
        private void ActivateRegion(MouseEventArgs e)
        {
            // invalidate current region
            if (!activeRegion.IsEmpty)
            {
                // The rectangle is copied before activeRegion is reset, so the old area can still
                // be invalidated.
                Rectangle r = new Rectangle(activeRegion.X, activeRegion.Y, activeRegion.Width, activeRegion.Height);
                activeRegion = Rectangle.Empty;
                activeRegionIndex = -1;
                Invalidate(r);
            }

            for (int i = 0; i < regions.Count; i++)
            {
                // activate new region
                if (regions[i].Contains(e.X, e.Y))
                {
                    activeRegion = regions[i];
                    activeRegionIndex = i;
                    Invalidate(regions[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// The region is picked again first, so a press marks the region under the cursor even if
        /// no move came before it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            ActivateRegion(e);

            isPressed = true;
            if (!activeRegion.IsEmpty)
            {
                Invalidate(activeRegion);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// The active region stays set, so after release it shows the hover image again.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            isPressed = false;
            if (!activeRegion.IsEmpty)
            {
                Invalidate(activeRegion);
            }

            base.OnMouseUp(e);
        }
        /// <summary>
        /// WinForms raises Click after the mouse-up, so the command sent is the one for the region
        /// active then. Nothing is raised when no region is active or no handler is attached.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (activeRegionIndex >= 0)
            {
                CommandEventArgs ea = new CommandEventArgs(commands[activeRegionIndex]);
                if(CommandEvent != null)
                {
                    CommandEvent(this, ea);
                }
            }

            base.OnClick(e);
        }
        public delegate void CommandEventHandler(object sender, CommandEventArgs e);
        public event CommandEventHandler CommandEvent;
        #endregion
    }

    /// <summary>
    /// Carries the command name taken from the clicked region's Name node in the skin.
    /// </summary>
    class CommandEventArgs : EventArgs
    {
        public string name;
        public CommandEventArgs(string name)
        {
            this.name = name;
        }
    }
}
