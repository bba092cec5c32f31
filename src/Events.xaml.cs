/*
 * Layout of the event exchanges and of the event files.
 *
 * Requests: SendUsbCommand(READ_EVENTS, what, low, high), where what names what is read and
 * low, high are the event number's low and high bytes, counted from 0.
 * Replies: read into 2048 bytes (more where a package is longer); 0x55 at byte 0 and the
 * answer's command at byte 4; what the device sends starts at byte 6. A reply with END_EVENTS at
 * byte 4 means the device holds no more events.
 *
 * Count: what is DEA_EVENTS_INFO or ORD_EVENTS_INFO; the reply names it again at byte 4 and holds
 * the number of stored events at bytes 6-7, big-endian. A DEA count is at most DEA_NUM_PACKAGES.
 *
 * Event block, at the start of what each event sends:
 *   0 day, 1 month, 2 year - 2000, 3 hour, 4 minute, 5 second, 6 event code (Event.cs),
 *   7 sensibility in mm/mV, 8 speed in mm/s, 9-10 the point where the event stands, big-endian,
 *   11-12 the event's value (energy, battery charge), big-endian.
 *
 * DEA events (CS95): what is DEA_EVENTS_PACK, and the reply (DEA_EVENTS_PACK at byte 4) carries
 * one package of DEA_ISIS_PACKAGES_SIZE bytes, DEA_DUALMAX_PACKAGES_SIZE for DualMax:
 *   0-12 event block, 13-42 patient's name (ASCII, zero-padded),
 *   43 on: DEA_PACK_POINTS_SIZE points of 2 bytes, big-endian signed; the rest is zero.
 * A .dea file holds that package as it came.
 *
 * Ordinary events (CS200): the header, what = ORD_EVENTS_PACK_HEADER, carries
 * ORD_EV_PACK_HEADER_SIZE bytes:
 *   0-12 event block (zero up to 59), 60-119 patient's name, 120-179 the text of a custom event
 *   (both ASCII, zero-padded).
 * Then the points, ORD_EV_PACK_POINTS_SIZE bytes of 2-byte points, big-endian signed, in three
 * parts: ORD_PACK_POINTS_SIZE bytes with what = ORD_EVENTS_PACK_PTS_HEAD, then two with
 * ORD_EVENTS_PACK_PTS_TAIL, ORD_PACK_POINTS_SIZE bytes and the remainder (1734 bytes). Every reply
 * names ORD_EVENTS_PACK at byte 4.
 * A .ev file holds the header followed by the points.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuateRel.Properties;
using QuateRel.Resources;

namespace QuateRel
{
    /// <summary>
    /// The events stored by the device: DEA events, or the ordinary events of DualMax and InMax.
    /// </summary>
    public partial class Events : UserControl
    {
        /// <summary>
        /// True for the DEA events screen, false for the ordinary events one.
        /// </summary>
        private bool deaEvents;

        private ObservableCollection<Event> eventsList = new ObservableCollection<Event>();

        /// <summary>
        /// Opened and closed around each download in DoWork_Communication.
        /// </summary>
        private Communication usbConnection = new Communication();

        public Events(Visibility visibility, bool deaEvents, SelectedDevice device)
        {
            InitializeComponent();

            this.Visibility = visibility;
            this.deaEvents = deaEvents;
            this.Device = device;
        }

        public SelectedDevice Device { get; set; }

        public ObservableCollection<Event> EventsList
        {
            get { return eventsList; }
        }

        /// <summary>
        /// Asks for a target folder, then downloads every stored event into it, one file each.
        /// The transfer runs on the calling thread and blocks until done.
        /// </summary>
        public void Download()
        {
            CommonOpenFileDialog folderPicker = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false
            };

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.IsEnabled = false;
            }));

            if (folderPicker.ShowDialog().Equals(CommonFileDialogResult.Ok))
            {
                eventsList.Clear();
                DoWork_Communication(folderPicker.FileName);
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Lets the user pick one or more event files of this screen's family and lists them.
        /// </summary>
        public void Open()
        {
            System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();
            openFile.DefaultExt = deaEvents ? FileExtensions.Dea : FileExtensions.OrdEv;
            openFile.Filter = deaEvents ? Strings.DeaFileFilter : Strings.OrdinaryEventFileFilter;
            openFile.Multiselect = true;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.IsEnabled = false;
            }));

            // The list is replaced only on OK; a cancel keeps the current entries.
            if (openFile.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
            {
                eventsList.Clear();
                FillEventsList(openFile.FileNames);
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Prints the curve view of each selected event, one after the other.
        /// </summary>
        public void Print()
        {
            PrintDialog printDialog = new PrintDialog();

            if (listView.SelectedItems.Count > 0 && printDialog.ShowDialog() == true)
            {
                foreach (Event ev in listView.SelectedItems)
                {
                    DrawCurve(ev);
                    curveView.UpdateLayout();
                    printDialog.PrintVisual(curveView, ev.Data);
                }
                DrawCurve((Event)listView.SelectedItem);
            }
        }

        /// <summary>
        /// Writes the curve view of each selected event as PDF (one page each), JPG, PNG or BMP
        /// (one file each, numbered after the first).
        /// </summary>
        public void Export()
        {
            System.Windows.Forms.SaveFileDialog saveFile = new System.Windows.Forms.SaveFileDialog();
            saveFile.Filter = string.Join("|", Strings.PdfFileFilter, Strings.JpgFileFilter, Strings.PngFileFilter, Strings.BmpFileFilter);

            if (listView.SelectedItems.Count == 0 || !saveFile.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
            {
                return;
            }

            try
            {
                List<Event> selected = listView.SelectedItems.Cast<Event>().ToList();
                PdfDocument document = new PdfDocument();

                for (int i = 0; i < selected.Count; i++)
                {
                    DrawCurve(selected[i]);
                    curveView.UpdateLayout();
                    // Drawn through a brush, so the view's place on the screen does not shift it.
                    DrawingVisual view = new DrawingVisual();
                    using (DrawingContext context = view.RenderOpen())
                    {
                        context.DrawRectangle(new VisualBrush(curveView), null, new Rect(0, 0, curveView.ActualWidth, curveView.ActualHeight));
                    }
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)curveView.ActualWidth, (int)curveView.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(view);

                    // FilterIndex counts from 1, in the order of the filter above.
                    BitmapEncoder encoder = saveFile.FilterIndex == 2 ? new JpegBitmapEncoder()
                        : saveFile.FilterIndex == 4 ? (BitmapEncoder)new BmpBitmapEncoder() : new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));

                    if (saveFile.FilterIndex == 1)
                    {
                        MemoryStream image = new MemoryStream();
                        encoder.Save(image);
                        image.Position = 0;
                        PdfPage page = document.AddPage();
                        page.Width = XUnit.FromPoint(bitmap.PixelWidth);
                        page.Height = XUnit.FromPoint(bitmap.PixelHeight);
                        using (XGraphics graphics = XGraphics.FromPdfPage(page))
                        {
                            graphics.DrawImage(XImage.FromStream(image), 0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
                        }
                    }
                    else
                    {
                        string fileName = i == 0 ? saveFile.FileName : Path.Combine(Path.GetDirectoryName(saveFile.FileName),
                            string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(saveFile.FileName), i + 1, Path.GetExtension(saveFile.FileName)));
                        using (FileStream file = new FileStream(fileName, FileMode.Create))
                        {
                            encoder.Save(file);
                        }
                    }
                }

                if (saveFile.FilterIndex == 1)
                {
                    document.Save(saveFile.FileName);
                }

                DrawCurve((Event)listView.SelectedItem);
                new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.ExportFiles);
            }
            catch (Exception)
            {
                new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.ErrorExportFiles);
            }
        }

        public void SelectAll()
        {
            listView.SelectAll();
        }

        #region Private Methods

        /// <summary>
        /// Reads each file back into an Event and lists it. An empty or unreadable file shows its
        /// message and the list goes on.
        /// </summary>
        private void FillEventsList(IEnumerable<string> files)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.CurrentLanguage);

            foreach (string file in files)
            {
                try
                {
                    byte[] data = File.ReadAllBytes(file);

                    if (data.Length == 0)
                        new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.EmptyFile);
                    else
                        eventsList.Add(deaEvents ? Event.FromDeaPackage(data) : Event.FromOrdinaryEvent(data));
                }
                catch (IOException)
                {
                    new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.ErrorOpenFile);
                }
                catch (InvalidDataException)
                {
                    new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.OpeningEventsFail);
                }
            }
        }

        /// <summary>
        /// Draws the curve across the canvas, scaled to its height, with the tag at the event.
        /// </summary>
        private void DrawCurve(Event ev)
        {
            double min = ev.CurvePoints.Min();
            double range = Math.Max(ev.CurvePoints.Max() - min, 1);
            double step = curveCanvas.Width / Math.Max(ev.CurvePoints.Length - 1, 1);
            PointCollection points = new PointCollection();

            for (int i = 0; i < ev.CurvePoints.Length; i++)
            {
                points.Add(new Point(i * step, curveCanvas.Height - (ev.CurvePoints[i] - min) / range * curveCanvas.Height));
            }

            curve.Points = points;
            eventTag.InfoText = ev.Data;
            eventTag.Visibility = Visibility.Visible;
            Canvas.SetLeft(eventTag, ev.CurvePosition * step);
        }

        /// <summary>
        /// Asks how many events are stored, then writes each event into folder and lists the files.
        /// Returns false when an exchange fails.
        /// </summary>
        private bool RequestEvents(string folder, MessageQuateRel msg, List<string> files)
        {
            byte info = deaEvents ? Communication.DEA_EVENTS_INFO : Communication.ORD_EVENTS_INFO;
            byte[] count = ReadPart(info, info, 0, 2);

            if (count == null || count.Length == 0)
                return false;

            int eventsCount = (count[0] << 8) | count[1];

            if (deaEvents && eventsCount > Communication.DEA_NUM_PACKAGES)
                return false;

            msg.pgBarMB.Maximum = eventsCount;

            for (int n = 0; n < eventsCount; n++)
            {
                msg.label.Text = string.Format(deaEvents ? Strings.DownloadingDeaEventsCounting : Strings.DownloadingEventsCounting, n + 1, eventsCount);
                msg.Refresh();

                byte[] data = deaEvents ? ReadDeaPackage(n) : ReadOrdinaryEvent(n);

                if (data == null)
                    return false;
                // END_EVENTS: the device holds no more events.
                if (data.Length == 0)
                    break;

                // Named ddMMyyyyHHmmss from the event block, then the event number.
                string file = Path.Combine(folder, string.Format("{0:00}{1:00}{2:0000}{3:00}{4:00}{5:00}_{6}{7}",
                    data[0], data[1], 2000 + data[2], data[3], data[4], data[5], n + 1, deaEvents ? FileExtensions.Dea : FileExtensions.OrdEv));
                File.WriteAllBytes(file, data);
                files.Add(file);

                msg.pgBarMB.Value += 1;
            }

            return true;
        }

        private byte[] ReadDeaPackage(int n)
        {
            return ReadPart(Communication.DEA_EVENTS_PACK, Communication.DEA_EVENTS_PACK, n,
                Device == SelectedDevice.DualMax ? Communication.DEA_DUALMAX_PACKAGES_SIZE : Communication.DEA_ISIS_PACKAGES_SIZE);
        }

        /// <summary>
        /// The header, then the points part after part.
        /// </summary>
        private byte[] ReadOrdinaryEvent(int n)
        {
            byte[] header = ReadPart(Communication.ORD_EVENTS_PACK_HEADER, Communication.ORD_EVENTS_PACK, n, Communication.ORD_EV_PACK_HEADER_SIZE);

            if (header == null || header.Length == 0)
                return header;

            List<byte> ev = new List<byte>(header);

            for (int part = 0; part < 3; part++)
            {
                // The third part carries the remainder of the points.
                byte[] points = ReadPart(part == 0 ? Communication.ORD_EVENTS_PACK_PTS_HEAD : Communication.ORD_EVENTS_PACK_PTS_TAIL, Communication.ORD_EVENTS_PACK, n,
                    part < 2 ? Communication.ORD_PACK_POINTS_SIZE : Communication.ORD_EV_PACK_POINTS_SIZE - 2 * Communication.ORD_PACK_POINTS_SIZE);

                if (points == null || points.Length == 0)
                    return null;

                ev.AddRange(points);
            }

            return ev.ToArray();
        }

        /// <summary>
        /// One request and its reply: the size bytes the device sent, an empty array for
        /// END_EVENTS, or null when the exchange fails or another answer comes.
        /// </summary>
        private byte[] ReadPart(byte what, byte answer, int n, int size)
        {
            byte[] reply;

            if (!usbConnection.SendUsbCommand(Communication.READ_EVENTS, what, (byte)n, (byte)(n >> 8))
                || !usbConnection.GetBufferUSB(out reply, Math.Max(2048, size + 6), 0) || reply[0] != Communication.HEADER)
                return null;

            if (reply[4] == Communication.END_EVENTS)
                return new byte[0];

            return reply[4] == answer ? reply.Skip(6).Take(size).ToArray() : null;
        }
        #endregion

        #region BackGroundWorker Methods

        /// <summary>
        /// Opens the device with its family's ids, runs a full download and shows the result.
        /// </summary>
        private void DoWork_Communication(string folder)
        {
            bool opened = (Device == SelectedDevice.DualMax || Device == SelectedDevice.InMax)
                ? usbConnection.OpenConnection(DualmaxChipInfo.ProductID, DualmaxChipInfo.VendorID)
                : usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID);

            if (opened)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.CurrentLanguage);
                MessageQuateRel msg = new MessageQuateRel(MessageButtons.Nothing, deaEvents ? Strings.DownloadingDeaEvents : Strings.DownloadEvents, MessageText.ProgressBar);
                msg.label.Location = new System.Drawing.Point(25, 65);
                msg.label.MaximumSize = new System.Drawing.Size(600, 40);
                msg.label.Font = new System.Drawing.Font(msg.label.Font.FontFamily, 9f, System.Drawing.FontStyle.Regular);
                msg.Refresh();

                List<string> files = new List<string>();
                bool downloaded;

                try
                {
                    downloaded = RequestEvents(folder, msg, files);
                }
                catch (Exception)
                {
                    // A file that can't be written ends the download, and the device is still
                    // released below.
                    downloaded = false;
                }

                usbConnection.CloseConnection();
                msg.Close();

                if (downloaded)
                {
                    FillEventsList(files);
                    msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.DownloadingEventsSuccess);
                }
                else
                {
                    msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.DownloadingEventsFail);
                }
                msg.Refresh();
            }
            else
            {
                MessageQuateRel msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.CommunicationFail);
                msg.Refresh();
            }
        }
        #endregion

        #region UserControl Events

        /// <summary>
        /// Draws the event last clicked, or clears the curve when none is selected.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listView.SelectedItem == null)
            {
                curve.Points = new PointCollection();
                eventTag.Visibility = Visibility.Collapsed;
                return;
            }

            DrawCurve((Event)listView.SelectedItem);
        }
        #endregion
    }
}
