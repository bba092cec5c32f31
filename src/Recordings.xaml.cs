/*
 * Lists WAV recordings, plays the selected one and downloads recordings from a USB device into WAV
 * files. Open and Download both fill recordingsListFiles and then call FillRecordingsList, which
 * reads each file's length and header byte rate to build the Record rows exposed through
 * RecordingsList. Selecting a row opens recordingsFolder plus the row's name in the shared
 * MediaPlayer, and three flags track whether it is playing, paused or stopped. audioTimer polls
 * the player position every 250 ms to move the slider, in milliseconds, unless the thumb is being
 * dragged. A download runs on the calling thread: DoWork_Communication opens the device,
 * RequestMicrophoneAudio writes one file per recording and sets recordingsCount, and that result
 * decides which message follows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Globalization;
using QuateRel.Properties;
using System.Reflection;
using System.Diagnostics;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace QuateRel
{
    public partial class Recordings : UserControl
    {
        /// <summary>
        /// Escaped colons make TimeSpan.ToString print hours, minutes and seconds, such as 00:01:05
        /// for 65 seconds.
        /// </summary>
        private const string TimeProgressFormat = @"hh\:mm\:ss";

        /// <summary>
        /// Set when a recording's device timestamp can't be parsed; DoWork_Communication shows an
        /// update message after a successful download and then clears it.
        /// </summary>
        private bool errorDate = false;

        private BackgroundWorker bw = new BackgroundWorker();
        /// <summary>
        /// Rows the list shows, one per readable non-empty file.
        /// </summary>
        private ObservableCollection<Record> recordingsList = new ObservableCollection<Record>();
        private MediaPlayer player = new MediaPlayer();
        /// <summary>
        /// Holds the paths of the last Open selection; only Open uses it.
        /// </summary>
        private string[] recordingsFiles;
        /// <summary>
        /// Starts at the user's documents folder; Download replaces it with the chosen folder and
        /// FillRecordingsList with the folder of each file it reads, and playback opens files from
        /// here.
        /// </summary>
        private string recordingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Full paths read by FillRecordingsList; Open fills it with the chosen files and Download
        /// with the files it writes.
        /// </summary>
        private List<string> recordingsListFiles = new List<string>();

        /// <summary>
        /// Playback state: Play needs isPlaying false, Pause needs it true, and Stop needs isStoped
        /// false.
        /// </summary>
        private bool isPlaying;
        private bool isPaused;
        private bool isStoped = true;

        DispatcherTimer audioTimer = new DispatcherTimer();
        /// <summary>
        /// True while the slider thumb is dragged, so AudioTimer_Tick leaves the slider where the
        /// user puts it.
        /// </summary>
        private bool dragStarted;

        private Communication usbConnection = new Communication();
        /// <summary>
        /// Stops itself on its first tick, so each start hides the status text and progress bar
        /// once, after 5 seconds.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// -1 while a device request runs or after it fails early, 0 when the device gave no headed
        /// reply, otherwise the count the device reported; DoWork_Communication picks its message
        /// from it.
        /// </summary>
        private int recordingsCount;


        /// <summary>
        /// Takes the initial visibility and wires the media and timer events; the status text and
        /// progress bar start hidden.
        /// </summary>
        public Recordings(Visibility visibility)
        {
            InitializeComponent();

            this.Visibility = visibility;

            player.MediaOpened += new EventHandler(MediaPlayer_MediaOpened);
            player.MediaEnded += new EventHandler(MediaPlayer_MediaEnded);

            audioTimer.Interval = TimeSpan.FromMilliseconds(250);
            audioTimer.Tick += new EventHandler(AudioTimer_Tick);

            timer.Interval = TimeSpan.FromMilliseconds(5000);
            timer.Tick += new EventHandler(Timer_Tick);

            tbStatus.Text = string.Empty;
            pbProgress.Visibility = Visibility.Collapsed;
        }

        public ObservableCollection<Record> RecordingsList
        {
            get { return recordingsList; }
        }

        /// <summary>
        /// Lets the user pick a target folder, then downloads the device's recordings into it and
        /// lists them; cancelling the picker changes nothing.
        /// </summary>
        public void Download()
        {
            CommonOpenFileDialog folderPicker = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false
            };

            // The disable and the later enable are both queued on the dispatcher, so they run in
            // order on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.IsEnabled = false;
            }));

            if (folderPicker.ShowDialog().Equals(CommonFileDialogResult.Ok))
            {
                // Both lists are cleared so only the files written by this download get listed,
                // and the chosen folder is where RequestMicrophoneAudio writes them.
                recordingsList.Clear();
                recordingsListFiles.Clear();
                recordingsFolder = folderPicker.FileName;
                DoWork_Communication();
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Lets the user pick one or more WAV files and lists them; the player is stopped and the
        /// name and total time are reset even if the dialog is cancelled.
        /// </summary>
        public void Open()
        {
            System.Windows.Forms.OpenFileDialog openFile = new System.Windows.Forms.OpenFileDialog();
            openFile.DefaultExt = FileExtensions.Wav;
            openFile.Filter = QuateRel.Resources.Strings.WavFileFilter;
            openFile.Multiselect = true;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.IsEnabled = false;
            }));

            player.Stop();
            tbFileName.Text = String.Empty;

            tbTotalTime.Text = "00:00:00";

            if (openFile.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
            {
                recordingsList.Clear();
                recordingsListFiles.Clear();
                recordingsFiles = openFile.FileNames;

                // Every chosen path is copied in the dialog's order, so rows appear in that order.
                for (int i = 0; i < openFile.FileNames.Length; i++)
                {
                    recordingsListFiles.Add(recordingsFiles[i]);
                }

                FillRecordingsList();
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Starts or resumes the loaded media, but only while a row is selected and nothing is
        /// already playing; after Pause the player continues from its position.
        /// </summary>
        public void Play()
        {
            if (listView.SelectedIndex > -1 && !isPlaying)
            {
                isPlaying = true;
                isStoped = false;
                isPaused = false;

                player.Play();
                audioTimer.Start();
            }
        }

        /// <summary>
        /// Keeps the position, so a later Play resumes where this stopped.
        /// </summary>
        public void Pause()
        {
            if (isPlaying)
            {
                isPlaying = false;
                isPaused = true;

                player.Pause();
                audioTimer.Stop();
            }
        }

        /// <summary>
        /// Acts only when not already stopped; it rewinds the player and puts the slider back to
        /// zero.
        /// </summary>
        public void Stop()
        {
            if (!isStoped)
            {
                isPlaying = false;
                isPaused = false;
                isStoped = true;

                player.Stop();
                audioTimer.Stop();
                sldrAudioProgress.Value = 0d;
            }
        }

        #region Private Methods

        /// <summary>
        /// Builds one Record per path in recordingsListFiles from the file's length, a byte rate
        /// read at header offset 28 and its creation time. A divide by zero, bad index or IO error
        /// shows one error message and ends the loop, so later files stay unlisted.
        /// </summary>
        private void FillRecordingsList()
        {
            FileStream fs = null;
            try
            {
                // Sets the UI culture so resource strings looked up on this thread use the
                // configured language.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.CurrentLanguage);

                foreach (string str in recordingsListFiles)
                {
                    // Splits on backslashes to take the file name as the last part and the folder
                    // as everything before it.
                    string[] strArr = str.Split('\\');
                    int fileNameIndex = str.IndexOf("\\" + strArr[strArr.Length - 1]);
                    string folder = str.Substring(0, fileNameIndex);
                    // Overwritten on each pass, so after the loop it holds the last file's folder,
                    // which playback uses for every row.
                    recordingsFolder = folder;
                    fs = new FileStream(str, FileMode.Open, FileAccess.Read);
                    // Finds the file again through its folder to read its creation time for the
                    // row.
                    System.IO.FileInfo[] files = new DirectoryInfo(folder).GetFiles(strArr[strArr.Length - 1]);
                    Byte[] buffer = new byte[fs.Length];
                    // An empty file shows a message and gets no row; the loop continues with the
                    // next path.
                    if (fs.Length <= 0)
                        new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.EmptyFile);
                    else
                    {
                        string size = string.Empty;

                        // Whole units by integer division: 1536 bytes becomes "1 KB (1536 bytes)"
                        // and 3145728 becomes "3 MB (3145728 bytes)".
                        if (fs.Length < 1024)
                            size = string.Format(@"{0} bytes", fs.Length);
                        else if (fs.Length >= 1024 && fs.Length < (1024 * 1024))
                            size = string.Format(@"{0} KB ({1} bytes)", fs.Length / 1024, fs.Length);
                        else if (fs.Length >= (1024 * 1024))
                            size = string.Format(@"{0} MB ({1} bytes)", fs.Length / (1024 * 1024), fs.Length);

                        // The whole file is read, but only the four bytes at offset 28 are used,
                        // as the byte rate.
                        fs.Read(buffer, 0, buffer.Length);
                        long byterate = BitConverter.ToInt32(buffer, 28);
                        // The whole file length is divided, header included, so a 320044-byte file
                        // at 32000 bytes per second gives 10 seconds; a zero byte rate throws
                        // DivideByZeroException.
                        long totalSec = fs.Length / byterate;

                        int secs = (int)totalSec;
                        int min = secs / 60;

                        // Minutes and zero-padded seconds: 125 seconds becomes "2:05".
                        string time = string.Format(@"{0}:{1:00}", min, totalSec - (min * 60));

                        // Name drops only the extension, and playback rebuilds the path as Name +
                        // ".wav".
                        Record record = new Record
                        {
                            Name = Path.GetFileNameWithoutExtension(strArr[strArr.Length - 1]),
                            Size = size,
                            Length = time,
                            CreationDate = string.Format(@"{0} {1}", files[0].CreationTime.ToShortDateString(), files[0].CreationTime.ToShortTimeString())
                        };
                        recordingsList.Add(record);
                    }
                    // Each stream is closed before fs is reused for the next path.
                    fs.Close();
                }
            }
            catch (DivideByZeroException)
            {
                new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.Error);
            }
            catch (IndexOutOfRangeException)
            {
                new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.Error);
            }
            catch (System.IO.IOException)
            {
                new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.Error);
            }
            finally
            {
                // Also closes the file whose header failed to read.
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Sets the stroke thickness of the ellipse named thumbEllipse inside the slider thumb's
        /// template; if the template lacks the track or the ellipse, nothing changes.
        /// </summary>
        private void SetThumbEllipseShape(Slider slider, double thickness)
        {
            Track track = slider.Template.FindName("PART_Track", slider) as Track;

            if (track != null)
            {
                System.Windows.Shapes.Ellipse thumbEllipse = track.Thumb.Template.FindName("thumbEllipse", track.Thumb) as System.Windows.Shapes.Ellipse;
                if (thumbEllipse != null)
                {
                    thumbEllipse.StrokeThickness = thickness;
                }
            }
        }
        #endregion

        #region Request MicrophoneAudio 7A69 2Bytes
        /// <summary>
        /// Asks the device for its recording list, then fetches each recording in numbered blocks
        /// and writes it as a 16-bit, 16 kHz WAV file named after its timestamp in
        /// recordingsFolder. Returns false on any send or read failure, a missing reply header or
        /// any exception; recordingsCount tells callers how far it got.
        /// </summary>
        private bool RequestMicrophoneAudio(MessageQuateRel msg)
        {
            byte[] temp;

            try
            {
                // -1 marks a failure before the count is known, which DoWork_Communication treats
                // as a failed transfer.
                recordingsCount = -1;

                temp = new byte[2048];

                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.CurrentLanguage);
                msg.label.Text = QuateRel.Resources.Strings.DownloadingRecordings;

                msg.pgBarMB.Value = 0;
                msg.Refresh();
                int tries = 0;

                // Sends the list request up to 5 times while the reply lacks the header, and up to
                // 10 times while byte 7 is zero; a headed reply with a nonzero byte 7 ends the
                // loop after one pass. temp starts zeroed, so the first pass always runs.
                for (tries = 0; (tries < 5 && temp[0] != Communication.HEADER) || (temp[7] == 0 && tries < 10); tries++)
                {
                    if (usbConnection.SendUsbCommand(Communication.REQUEST_RECORDINGS, Communication.AUDIO_HEADER) == false)
                    {
                        return false;
                    }
                    Array.Clear(temp, 0, temp.Length);

                    if (!usbConnection.GetBufferUSB(out temp, temp.Length, 0))
                    {
                        return false;
                    }
                }

                // A last reply without the 0x55 header is read as no reply from the device.
                if (temp[0] != Communication.HEADER)
                {
                    recordingsCount = 0;
                    return false;
                }

                // The count is a big-endian 16-bit value in bytes 8 and 9: 0x01 then 0x02 gives
                // 258.
                recordingsCount = temp[8] << 8;
                recordingsCount += temp[9];

                uint totalBytes = 0;

                if (recordingsCount > 0)
                {
                    Dictionary<string, uint> recordLengths = new Dictionary<string, uint>(recordingsCount);

                    int errorTry = 1;

                    // Each entry takes 28 bytes of the reply, so entry j's fields sit at j*28 plus
                    // a fixed offset; entry 1's year byte is at 53.
                    for (int j = 0; j < recordingsCount; j++)
                    {

                        DateTime dtTime = DateTime.MinValue;
                        // Built as year/month/day hour:minute:second and parsed with the thread's
                        // current culture.
                        string tempDT = string.Format(@"{0}/{1}/{2} {3}:{4}:{5}",
                        temp[j * 28 + 25],//year
                        temp[j * 28 + 23],//month
                        temp[j * 28 + 21],//day
                        temp[j * 28 + 15],//hour
                        temp[j * 28 + 17],//minute
                        temp[j * 28 + 19]);//second

                        // An unparsable timestamp becomes now plus 1, 2, 3 and so on seconds, so
                        // each bad entry still gets its own key, and errorDate is set.
                        if (!DateTime.TryParse(tempDT, out dtTime))
                        {
                            dtTime = DateTime.Now;
                            dtTime = dtTime.AddSeconds(errorTry++);
                            errorDate = true;
                        }
                        // The recording's byte count is a big-endian 32-bit value in bytes 34 to
                        // 37 of the entry.
                        uint length = (((uint)temp[j * 28 + 34]) << 24) + (((uint)temp[j * 28 + 35]) << 16) + (((uint)temp[j * 28 + 36]) << 8) + temp[j * 28 + 37];

                        // Zero-length entries get no file and add nothing to the progress total.
                        if (length > 0)
                        {
                            totalBytes += length;

                            // The key is ddMMyyyyHHmmss, 14 digits; it names the file and is
                            // parsed back by position to set the file's creation time.
                            recordLengths.Add(string.Format(@"{0}{1}", dtTime.ToString("ddMMyyyy"), dtTime.ToString("HHmmss")), length);
                        }
                    }

                    // The block counter starts at block 1 and is declared outside the
                    // per-recording loop, so each recording continues the numbering where the
                    // previous one stopped.
                    byte blockNumberLow = 1;
                    byte blockNumberHigh = 0;

                    // Shared by all recordings: bytes beyond one recording's length stay queued
                    // and become the start of the next.
                    Queue<byte> auxBufferQueue = new Queue<byte>();

                    // The bar spans the total bytes of all recordings, and each accepted block
                    // adds 1500.
                    msg.pgBarMB.Maximum = (int)totalBytes;

                    // Any loaded media is closed on the UI thread before files are written.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (player.HasAudio)
                        {
                            player.Close();
                            System.Threading.Thread.Sleep(10);
                        }
                    }));


                    foreach (string key in recordLengths.Keys)
                    {
                        // Half the byte count is the sample count; doubling it again gives an even
                        // data size, so 32001 bytes give 16000 samples and a 32000-byte data
                        // field.
                        uint length = recordLengths[key] / 2;

                        ushort blockAlign = 2;

                        // 32000 bytes per second; FillRecordingsList reads this value back from
                        // offset 28 and divides the file length by it to get seconds.
                        uint byteRate = (uint)(16000 * blockAlign);

                        // Holds the data byte count for the header's data-size field: 32000 bytes
                        // gives length 16000 and dataSize 32000.
                        uint dataSize = length * blockAlign;

                        // The header is 44 bytes, so the chunk size is the data size plus 36:
                        // 32000 data bytes give 32036.
                        uint chunkSize = 36 + dataSize;

                        // Multi-byte fields are written low byte first.
                        byte[] header = new byte[44];
                        //id
                        header[0] = 0x52;
                        header[1] = 0x49;
                        header[2] = 0x46;
                        header[3] = 0x46;
                        //Chunksize
                        header[4] = (byte)(chunkSize & 0xFF);
                        header[5] = (byte)((chunkSize >> 8) & 0xFF);
                        header[6] = (byte)((chunkSize >> 16) & 0xFF);
                        header[7] = (byte)((chunkSize >> 24) & 0xFF);
                        //format
                        header[8] = 0x57;
                        header[9] = 0x41;
                        header[10] = 0x56;
                        header[11] = 0x45;
                        //subchunk1ID
                        header[12] = 0x66;
                        header[13] = 0x6d;
                        header[14] = 0x74;
                        header[15] = 0x20;
                        //subchunk1size
                        header[16] = 0x10;
                        header[17] = 0x00;
                        header[18] = 0x00;
                        header[19] = 0x00;
                        //audioFormat
                        header[20] = 0x01;
                        header[21] = 0x00;
                        //numchannels
                        header[22] = 0x01;
                        header[23] = 0x00;
                        //sampleRate
                        header[24] = 0x80;//16khz
                        header[25] = 0x3e;//16khz

                        header[26] = 0x00;
                        header[27] = 0x00;
                        //byteRate
                        header[28] = (byte)(byteRate & 0xFF);
                        header[29] = (byte)((byteRate >> 8) & 0xFF);
                        header[30] = (byte)((byteRate >> 16) & 0xFF);
                        header[31] = (byte)((byteRate >> 24) & 0xFF);
                        //blockAlign
                        header[32] = (byte)(blockAlign & 0xFF);
                        header[33] = (byte)((blockAlign >> 8) & 0xFF);
                        //bitsPerSample
                        header[34] = 16;
                        //subchunk2ID
                        header[35] = 0x00;
                        header[36] = 0x64;
                        header[37] = 0x61;
                        header[38] = 0x74;
                        header[39] = 0x61;
                        //subchunk2Size
                        header[40] = (byte)(dataSize & 0xFF);
                        header[41] = (byte)((dataSize >> 8) & 0xFF);
                        header[42] = (byte)((dataSize >> 16) & 0xFF);
                        header[43] = (byte)((dataSize >> 24) & 0xFF);

                        // FileMode.Create replaces any file with the same name; the path is added
                        // to recordingsListFiles so FillRecordingsList lists it afterwards.
                        FileStream recordingFile = new FileStream(string.Format(@"{0}\{1}.wav", recordingsFolder, key), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                        BinaryWriter bWrite = new BinaryWriter(recordingFile);
                        recordingsListFiles.Add(recordingFile.Name);

                        bWrite.Write(header);



                        // Repeats until enough bytes for this recording are queued or a reply
                        // starts with NO_DATA; a rejected block is requested again because the
                        // counter only advances on acceptance.
                        while (temp[0] != Communication.NO_DATA)
                        {
                            // Requests the block numbered by blockNumberHigh:blockNumberLow; the first
                            // block is 1.
                            if (usbConnection.SendUsbCommand(Communication.REQUEST_RECORDINGS, Communication.AUDIO_MICROFONE, blockNumberLow, blockNumberHigh) == false)
                            { bWrite.Close(); return false; }

                            Array.Clear(temp, 0, temp.Length);

                            if (!usbConnection.ReadUsbEp02Buffer(out temp, temp.Length))
                            {
                                bWrite.Close();
                                return false;
                            }

                            // The endpoint is read twice and the second reply replaces the first
                            // in temp, so only the second one is checked.
                            if (!usbConnection.ReadUsbEp02Buffer(out temp, temp.Length))
                            {
                                bWrite.Close();
                                return false;
                            }

                            // A block is accepted only when its type byte is RECORDINGS and the
                            // requested block number appears both at bytes 4-5 and at bytes
                            // 1542-1543; its 1536 payload bytes are 6 to 1541.
                            if (temp[0] == Communication.RECORDINGS && temp[4] == blockNumberHigh && temp[5] == blockNumberLow && temp[1542] == blockNumberHigh && temp[1543] == blockNumberLow)
                            {
                                for (int i = 6; i < 1542; i++)
                                {
                                    auxBufferQueue.Enqueue(temp[i]);
                                }

                                // The low byte wraps from 255 to 0 and then carries into the high
                                // byte, so block 256 is high 1, low 0; reaching 255:255 restarts
                                // the count at block 1.
                                blockNumberLow++;

                                if (blockNumberLow == 255 && blockNumberHigh == 255)
                                {
                                    blockNumberLow = 1;
                                    blockNumberHigh = 0;
                                }
                                if (blockNumberLow == 0)
                                    blockNumberHigh++;

                                msg.pgBarMB.Value += 1500;

                                // Once the queue holds at least the recording's byte count, half
                                // that many 16-bit samples are written and the transfer moves to
                                // the next recording.
                                if (auxBufferQueue.Count >= recordLengths[key])
                                {
                                    for (int i = 0; i < (recordLengths[key] / 2); i++)
                                    {
                                        // Operands run left to right, so the first dequeued byte
                                        // is the high byte: 0x12 then 0x34 gives 0x1234, which
                                        // BinaryWriter stores low byte first.
                                        bWrite.Write((short)(((auxBufferQueue.Dequeue() << 8) & 0xFF00) | (auxBufferQueue.Dequeue())));
                                    }
                                    break;
                                }

                            }
                        }
                        bWrite.Close();
                        bWrite.Dispose();
                        // Positions in the key give day, month, year, hour, minute and second, so
                        // FillRecordingsList shows the device's timestamp as the creation date.
                        File.SetCreationTime(recordingFile.Name, new DateTime(
                        int.Parse(key.Substring(4, 4)),
                        int.Parse(key.Substring(2, 2)),
                        int.Parse(key.Substring(0, 2)),
                        int.Parse(key.Substring(8, 2)),
                        int.Parse(key.Substring(10, 2)),
                        int.Parse(key.Substring(12, 2))));
                    }
                }
                // Waits one second before reporting success, also when the device reported no
                // recordings.
                System.Threading.Thread.Sleep(1000);
                return true;
            }
            catch (Exception)
            {
                // A failure such as two records in the same second or a file that can't be
                // written ends the download as a failed transfer.
                return false;
            }
        }
        #endregion

        #region BackGroundWorker Methods

        /// <summary>
        /// Runs one download: opens the device by product and vendor ID, shows a progress message,
        /// runs RequestMicrophoneAudio and replaces the progress message with one chosen from its
        /// result and recordingsCount.
        /// </summary>
        private void DoWork_Communication()
        {
            if (usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
            {
                MessageQuateRel msg = new MessageQuateRel(MessageButtons.Nothing, string.Empty, MessageText.ProgressBar);
                msg.label.Location = new System.Drawing.Point(25, 65);
                msg.label.MaximumSize = new System.Drawing.Size(600, 40);
                msg.label.Font = new System.Drawing.Font(msg.label.Font.FontFamily, 9f, System.Drawing.FontStyle.Regular);

                msg.Refresh();

                if (RequestMicrophoneAudio(msg))
                {
                    // Success with no recordings means the device answered with a count of zero.
                    if (recordingsCount > 0)
                    {
                        FillRecordingsList();

                        msg.Close();
                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.DownloadingRecordsSuccess);
                        msg.Refresh();

                        // Shown only after a success in which some timestamp could not be parsed;
                        // the flag is cleared here.
                        if (errorDate)
                        {
                            msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.UpdateRecommended);
                            msg.Refresh();

                            errorDate = false;
                        }
                    }
                    else
                    {
                        msg.Close();
                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.NoRecordingsFound);
                        msg.Refresh();
                    }
                }
                else
                {
                    // Any failure with recordingsCount not zero, including -1 from an early
                    // failure, counts as a failed transfer; zero means the device sent no headed
                    // reply.
                    if (recordingsCount != 0)
                    {
                        msg.Close();
                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.DownloadingRecordingsFail);
                        msg.Refresh();

                        // Starts a hidden command shell that waits about one second and then
                        // launches the entry assembly again, and the current process is killed, so
                        // CloseConnection below is not reached on this path.
                        Process.Start(new ProcessStartInfo()
                        {
                            Arguments = "/C choice /C Y /N /D Y /T 1 & START \"\" \""
                                + Assembly.GetEntryAssembly().Location + "\"",
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            FileName = "cmd.exe"
                        });
                        Process.GetCurrentProcess().Kill();
                    }
                    else
                    {
                        msg.Close();
                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.DoNotSupportRecord);
                        msg.Refresh();
                    }
                }
                usbConnection.CloseConnection();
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
        /// Clears the playing state; player.Stop rewinds, so the next Play starts from the
        /// beginning while the slider still shows the end.
        /// </summary>
        private void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            isPlaying = false;
            isStoped = true;

            player.Stop();
            audioTimer.Stop();

            sldrAudioProgress.Value = sldrAudioProgress.Maximum;
        }

        /// <summary>
        /// Sets the slider range in milliseconds, the unit AudioTimer_Tick and Thumb_DragCompleted
        /// use, and shows the total time; media without a known duration leaves them unchanged.
        /// </summary>
        private void MediaPlayer_MediaOpened(object sender, EventArgs e)
        {
            if (player.NaturalDuration.HasTimeSpan)
            {
                sldrAudioProgress.Maximum = player.NaturalDuration.TimeSpan.TotalMilliseconds;
                sldrAudioProgress.Value = player.Position.TotalSeconds;
                tbTotalTime.Text = player.NaturalDuration.TimeSpan.ToString(TimeProgressFormat);
            }
        }

        /// <summary>
        /// Refocusing the list with a row selected reloads that row and plays it from the start.
        /// </summary>
        private void ListView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedIndex < 0)
            {
                return;
            }

            ListView_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Forces the stopped state first so Play's guard lets the new file start; the file is
        /// opened from recordingsFolder with the row's name plus the WAV extension.
        /// </summary>
        private void ListView_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedIndex < 0)
            {
                return;
            }

            isStoped = true;
            isPlaying = false;

            player.Stop();

            tbFileName.Text = string.Format(@"{0}{1}", recordingsList[listView.SelectedIndex].Name, FileExtensions.Wav);
            player.Open(new Uri(string.Format(@"{0}\{1}", recordingsFolder, tbFileName.Text), UriKind.Absolute));

            Play();
        }

        /// <summary>
        /// Dispatches on the sender's name; any other button does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (((Button)sender).Name.Equals(btnPlay.Name))
            {
                Play();
            }
            else if (((Button)sender).Name.Equals(btnPause.Name))
            {
                Pause();
            }
            else if (((Button)sender).Name.Equals(btnStop.Name))
            {
                Stop();
            }
        }

        /// <summary>
        /// Dims the matching button image to 0.7 opacity while hovered; MouseLeave sets it back to
        /// 1.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            if (((Button)sender).Name.Equals(btnPlay.Name))
            {
                imgPlay.Opacity = 0.7;
            }
            else if (((Button)sender).Name.Equals(btnPause.Name))
            {
                imgPause.Opacity = 0.7;
            }
            else if (((Button)sender).Name.Equals(btnStop.Name))
            {
                imgStop.Opacity = 0.7;
            }
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            if (((Button)sender).Name.Equals(btnPlay.Name))
            {
                imgPlay.Opacity = 1;
            }
            else if (((Button)sender).Name.Equals(btnPause.Name))
            {
                imgPause.Opacity = 1;
            }
            else if (((Button)sender).Name.Equals(btnStop.Name))
            {
                imgStop.Opacity = 1;
            }
        }

        /// <summary>
        /// Skipped while dragging so the slider stays under the pointer; otherwise the text shows
        /// the position as hh:mm:ss.
        /// </summary>
        private void AudioTimer_Tick(object sender, EventArgs e)
        {
            if (dragStarted == false)
            {
                sldrAudioProgress.Value = player.Position.TotalMilliseconds;
                tbTimeProgress.Text = TimeSpan.FromMilliseconds(sldrAudioProgress.Value).ToString(TimeProgressFormat);
            }
        }

        /// <summary>
        /// Also runs while the user drags, so the time text follows the thumb before the seek.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (player.HasAudio)
            {
                tbTimeProgress.Text = TimeSpan.FromMilliseconds(sldrAudioProgress.Value).ToString(TimeProgressFormat);
            }
        }

        /// <summary>
        /// Thickens the thumb outline while the button is held; release sets it back to 2.
        /// </summary>
        private void Slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetThumbEllipseShape((Slider)sender, 10);
        }

        private void Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetThumbEllipseShape((Slider)sender, 2);
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            dragStarted = true;
        }

        /// <summary>
        /// The seek happens only when the drag ends, using the slider value in milliseconds.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            dragStarted = false;
            player.Position = TimeSpan.FromMilliseconds(sldrAudioProgress.Value);
        }

        /// <summary>
        /// Resets only when Visibility is Collapsed; other visibility changes keep the current
        /// state. Closing the player unloads the media, and the selection is cleared.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Collapsed)
            {
                tbStatus.Text = string.Empty;
                pbProgress.Value = 0;
                pbProgress.Visibility = Visibility.Collapsed;
                player.Close();
                tbFileName.Text = string.Empty;
                tbTimeProgress.Text = "00:00:00";
                tbTotalTime.Text = "00:00:00";
                sldrAudioProgress.Value = 0;
                listView.SelectedIndex = -1;
                timer.Stop();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            pbProgress.Visibility = Visibility.Collapsed;
            tbStatus.Text = string.Empty;
            timer.Stop();
        }
        #endregion
    }
}
