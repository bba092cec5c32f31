/*
 * Lets the user change the voice language stored on a connected device and the language of this
 * program. The radio-button handlers record the chosen device language in languageSelected and
 * start a BackgroundWorker. Its DoWork asks for confirmation, opens the USB link and calls
 * UpdateDeviceVoicesLanguage, which streams the numbered WAV files of the matching voice folder.
 * DoWork then reports the outcome and starts a 5-second timer that clears the status area. Picking
 * a program language instead saves it in the settings and restarts the executable through cmd.exe.
 * Device, set from outside, decides which folder, dialogs and panels are used.
 */
using LibUsbDotNet;
using LibUsbDotNet.Main;
using QuateRel.Resources;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using QuateRel.Properties;
using IOPath = System.IO.Path;

namespace QuateRel
{
    public partial class Languages : UserControl, IComponentConnector
    {
        /// <summary>
        /// Codes sent to the device with SET_LANGUAGE; these feed IsisLanguageDictionary.
        /// </summary>
        private const byte Portuguese = 1;
        private const byte English = 2;
        private const byte Spanish = 3;
        private const byte Polish = 4;
        private const byte Russian = 5;
        private const byte Turkish = 4;
        private const byte Tatar = 6;
        private const byte Arabic = 2;

        /// <summary>
        /// Codes for the two CardioMax voice sets, used by CardiomaxLanguageDictionary.
        /// </summary>
        private const byte CardioMax = 10;
        private const byte CardioMax_RCP = 11;

        /// <summary>
        /// Path of one voice file: its folder and a 1-based number, e.g.
        /// ...\Voices\Ion\English\3.wav.
        /// </summary>
        private const string WavFullPathFormat = "{0}\\{1}.wav";

        /// <summary>
        /// Culture names that UpdateSoftwareLanguage saves in the settings and passes to
        /// CultureInfo.
        /// </summary>
        private const string PortugueseBR = "pt-BR";
        private const string EnglishUS = "en-US";
        private const string SpanishES = "es-ES";
        private const string ItalianIT = "it-IT";

        private const int indexDataWav = 38;

        /// <summary>
        /// Ion languages: each key is the folder name under Voices\Ion and each value is the code
        /// sent to the device.
        /// </summary>
        private Dictionary<string, byte> IonLanguageDictionary = new Dictionary<string, byte>
        {
            { "Portuguese", 1 },
            { "English", 2 },
            { "Spanish", 3 },
            { "Polish", 4 },
            { "Italian", 5 },
            { "Russian", 6 },
            { "German", 7 },
            { "French", 8 }
        };


        /// <summary>
        /// Isis languages, keyed by folder name under Voices\Isis; insertion order matters because
        /// DeviceLanguage_Checked picks entries by position.
        /// </summary>
        private IDictionary<string, byte> IsisLanguageDictionary = new Dictionary<string, byte>
        {
            { "Portuguese", Portuguese },
            { "English", English },
            { "Arabic", Arabic },
            { "Spanish", Spanish },
            { "Turkish", Turkish },
            { "Russian", Russian },
            { "Tatar", Tatar }
        };

        /// <summary>
        /// Keys are folder names directly under Voices, with no device subfolder.
        /// </summary>
        private IDictionary<string, byte> CardiomaxLanguageDictionary = new Dictionary<string, byte>
        {
            { "CardioMax", CardioMax },
            { "CardioMax_RCP", CardioMax_RCP }
        };

        /// <summary>
        /// Written by the radio-button handlers on the UI thread and read by the worker during the
        /// transfer.
        /// </summary>
        private ChosenLanguage languageSelected = new ChosenLanguage();

        /// <summary>
        /// Runs DoWork off the UI thread so the confirmation dialogs and the USB transfer do not
        /// block it.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// One USB link, opened at the start of each confirmed transfer in DoWork and closed when
        /// that transfer ends.
        /// </summary>
        private Communication usbConnection = new Communication();

        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// The caller supplies the initial visibility. The worker and the 5-second timer are wired
        /// once here, and the status area starts empty with the progress bar hidden.
        /// </summary>
        public Languages(Visibility visibility)
        {
            InitializeComponent();

            this.Visibility = visibility;

            this.bw.WorkerReportsProgress = true;
            this.bw.WorkerSupportsCancellation = true;

            this.bw.DoWork += new DoWorkEventHandler(DoWork);

            timer.Interval = TimeSpan.FromMilliseconds(5000);
            timer.Tick += Timer_Tick;

            tbStatus.Text = string.Empty;
            pbProgress.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Chooses the voice folder, the prompt and the visible panels; read by DoWork,
        /// VoicesStorageFolder and the visibility handler.
        /// </summary>
        public SelectedDevice Device { get; set; }

        private bool UpdateDeviceVoicesLanguage(MessageQuateRel msgPb)
        {
            // i counts the files and then serves as the slot index in the table; j walks the
            // payload bytes of each chunk.
            int i = 0, j = 0; 
            List<string> voicesList = new List<string>();

            string voicesFolderPath = VoicesStorageFolder(this.languageSelected.Language);
            // Every file in the folder is counted, and the loop below opens 1.wav to N.wav for N
            // files, so the folder must hold exactly those names. Any other file yields a path
            // that does not exist, and the read throws, which DoWork treats as failure.
            int fileCount = Directory.GetFiles(voicesFolderPath).Count();
            // Size table: a 6-byte header plus 4 bytes per voice, so 3 files give 18 bytes.
            var buffTopic = new byte[6 + 4 * fileCount];

            if (voicesFolderPath == string.Empty)
            {
                return false;
            }

            // The bar advances once per file in the send loop below.
            msgPb.pgBarMB.Maximum = fileCount;
            msgPb.Refresh();

            // Codes above CardioMax are sent as CardioMax, so both CardioMax modes send 10 here and
            // differ only in the voice folder used.
            if (!this.usbConnection.SendUsbCommand(Communication.SET_LANGUAGE, this.languageSelected.Code > CardioMax ? CardioMax : this.languageSelected.Code))
            {
                return false;
            }

            // Gives the device 500 ms after the language command before the next command is sent.
            Thread.Sleep(500);

            if (!this.usbConnection.SendUsbCommand(0x0A))
            {
                return false;
            }

            for (i = 1; i <= fileCount; i++)
            {
                voicesList.Add(String.Format(WavFullPathFormat, voicesFolderPath, i));
            }

            // Only the header byte and the NUM_SAMPLES command are set; bytes 1-3 and 5 stay zero.
            Array.Clear(buffTopic, 0, buffTopic.Length);
            buffTopic[0x00] = Communication.HEADER;
            buffTopic[0x04] = Communication.NUM_SAMPLES;

            i = 0;
            foreach (var wavFile in voicesList)
            {
                // In a WAV file, the four bytes after the "data" chunk id hold that chunk's
                // length, little-endian. Decoding the file as ASCII yields one char per byte, so
                // the text index of "data" is also its byte offset.
                var soundCut = File.ReadAllBytes(wavFile).Skip(File.ReadAllText(wavFile, new System.Text.ASCIIEncoding()).IndexOf("data") + 4).Take(4).ToArray();
                // The length is sent with its 16-bit halves swapped: file bytes b0 b1 b2 b3 go out
                // as b2 b3 b0 b1. A length of 0x00012345, stored as 45 23 01 00, is written as 01
                // 00 45 23 at offset 6 + 4*i.
                buffTopic[(0x04 * i) + 0x06] = soundCut[0x02];
                buffTopic[(0x04 * i) + 0x07] = soundCut[0x03];
                buffTopic[(0x04 * i) + 0x08] = soundCut[0x00];
                buffTopic[(0x04 * i) + 0x09] = soundCut[0x01];
                i++;
            }

            if (!this.usbConnection.WriteUsbEp02Buffer(buffTopic))
            {
                return false;
            }

            // Waits for the device's reply to the table before any audio is sent; the same check
            // follows every audio chunk.
            if (!this.usbConnection.ProccessAnswer(0x0B, 0x05))
            {
                return false;
            }

            foreach (var wavFile in voicesList)
            {
                // Skipping 8 bytes past the offset of "data" passes the chunk id and its length,
                // so the queue holds only the sample bytes.
                Queue<byte> queueSoundCut = new Queue<byte>(File.ReadAllBytes(wavFile).Skip(File.ReadAllText(wavFile, new System.Text.ASCIIEncoding()).IndexOf("data") + 8));
                // Each chunk is 6 header bytes plus 0x800 (2048) payload bytes.
                buffTopic = new byte[0x800 + 6];
                Array.Clear(buffTopic, 0, buffTopic.Length);
                buffTopic[0x00] = Communication.HEADER;
                buffTopic[0x04] = Communication.WRITE_AUDIO_SD;
                // Paths are distinct, so only the first file in the list is marked
                // FIRST_VOICE_DATA; each later file starts with NEW_VOICE_DATA.
                if (wavFile.Equals(voicesList.First()))
                {
                    buffTopic[0x05] = Communication.FIRST_VOICE_DATA;
                }
                else
                {
                    buffTopic[0x05] = Communication.NEW_VOICE_DATA;
                }

                // A file of 5000 sample bytes goes out as chunks of 2048, 2048 and 904 bytes, the
                // last padded with zeros to full length. A file with no sample bytes sends no
                // chunk but still advances the progress bar.
                while (queueSoundCut.Any())
                {
                    for (j = 0x06; j < buffTopic.Length; j++)
                    {
                        buffTopic[j] = queueSoundCut.Dequeue();
                        if (!queueSoundCut.Any())
                        {
                            // Stops filling once the queue runs dry; the bytes after that point
                            // keep the zeros from the clear.
                            break;
                        }
                    }

                    if (!this.usbConnection.WriteUsbEp02Buffer(buffTopic))
                    {
                        return false;
                    }

                    // Clearing from index 5 keeps the header and WRITE_AUDIO_SD but zeroes the
                    // voice marker, so later chunks of the same file carry 0 there. It also zeroes
                    // the payload, which pads a short last chunk.
                    Array.Clear(buffTopic, 0x05, buffTopic.Length - 0x05);

                    if (!this.usbConnection.ProccessAnswer(0x0B, 0x05))
                    {
                        return false;
                    }
                }

                msgPb.pgBarMB.Value++;
            }

            return true;
        }

        private void UpdateSoftwareLanguage(string language)
        {
            // The setting is saved before the process is killed below, so the choice outlives this
            // instance.
            Settings.Default.CurrentLanguage = language;
            Settings.Default.Save();
            // Sets the culture on the calling thread so that resource text looked up on it, such
            // as the message below, uses the new language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
            new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.ApplyLanguage);

            ProcessStartInfo Info = new ProcessStartInfo();
            // cmd.exe waits one second (choice with a 1-second timeout and default Y), then starts
            // the entry assembly's executable again; the quotes keep a path with spaces intact.
            Info.Arguments = "/C choice /C Y /N /D Y /T 1 & START \"\" \"" + System.Reflection.Assembly.GetEntryAssembly().Location + "\"";
            Info.WindowStyle = ProcessWindowStyle.Hidden;
            Info.CreateNoWindow = true;
            Info.FileName = "cmd.exe";

            Process.Start(Info);
            // Killing ends this instance at once, without normal shutdown, and leaves the delayed
            // cmd.exe to launch the new one.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Builds the voice folder under the executable folder: Voices\Isis\&lt;language&gt; for
        /// Isis, Voices\Ion\&lt;language&gt; for Ion, and Voices\&lt;language&gt; otherwise, e.g.
        /// Voices\CardioMax_RCP. The language is a dictionary key, so folder names must match the
        /// keys exactly.
        /// </summary>
        private string VoicesStorageFolder(string language)
        {
            string voicesFolderPath = String.Format("{0}\\Voices", Operation.ExecutableFolder);

            Console.Write("voicesFolderPath {0}\n", voicesFolderPath);

            if (Device == SelectedDevice.Isis)
            {
                return String.Format("{0}\\{1}\\{2}", voicesFolderPath, "Isis", language);
            }
            else if (Device == SelectedDevice.Ion)
            {
                return String.Format("{0}\\{1}\\{2}", voicesFolderPath, "Ion", language);
            }
            else
            {
                return String.Format("{0}\\{1}", voicesFolderPath, language);
            }
        }

        /// <summary>
        /// Handles every Isis and Ion language button. Entries are picked by position with
        /// ElementAt, so the index in each branch must match the order of the dictionary
        /// initializer. For example, rbDeviceLangAr takes index 2 (Arabic), and rbDeviceOnlyLangIt
        /// takes index 4 (Italian, code 5).
        /// </summary>
        private void DeviceLanguage_Checked(object sender, RoutedEventArgs e)
        {
            if (((RadioButton)sender).Name.Equals(this.rbDeviceLangPt.Name))
            {
                this.languageSelected.Language = this.IsisLanguageDictionary.Keys.ElementAt(0);
                this.languageSelected.Code = this.IsisLanguageDictionary.Values.ElementAt(0);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceLangEn.Name))
            {
                this.languageSelected.Language = this.IsisLanguageDictionary.Keys.ElementAt(1);
                this.languageSelected.Code = this.IsisLanguageDictionary.Values.ElementAt(1);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceLangEs.Name))
            {
                this.languageSelected.Language = this.IsisLanguageDictionary.Keys.ElementAt(3);
                this.languageSelected.Code = this.IsisLanguageDictionary.Values.ElementAt(3);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceLangRu.Name))
            {
                this.languageSelected.Language = this.IsisLanguageDictionary.Keys.ElementAt(5);
                this.languageSelected.Code = this.IsisLanguageDictionary.Values.ElementAt(5);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceLangTk.Name))
            {
                this.languageSelected.Language = this.IsisLanguageDictionary.Keys.ElementAt(4);
                this.languageSelected.Code = this.IsisLanguageDictionary.Values.ElementAt(4);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceLangTa.Name))
            {
                this.languageSelected.Language = this.IsisLanguageDictionary.Keys.ElementAt(6);
                this.languageSelected.Code = this.IsisLanguageDictionary.Values.ElementAt(6);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceLangAr.Name))
            {
                this.languageSelected.Language = this.IsisLanguageDictionary.Keys.ElementAt(2);
                this.languageSelected.Code = this.IsisLanguageDictionary.Values.ElementAt(2);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceOnlyLangPt.Name))
            {
                this.languageSelected.Language = this.IonLanguageDictionary.Keys.ElementAt(0);
                this.languageSelected.Code = this.IonLanguageDictionary.Values.ElementAt(0);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceOnlyLangEn.Name))
            {
                this.languageSelected.Language = this.IonLanguageDictionary.Keys.ElementAt(1);
                this.languageSelected.Code = this.IonLanguageDictionary.Values.ElementAt(1);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceOnlyLangEs.Name))
            {
                this.languageSelected.Language = this.IonLanguageDictionary.Keys.ElementAt(2);
                this.languageSelected.Code = this.IonLanguageDictionary.Values.ElementAt(2);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceOnlyLangPl.Name))
            {
                this.languageSelected.Language = this.IonLanguageDictionary.Keys.ElementAt(3);
                this.languageSelected.Code = this.IonLanguageDictionary.Values.ElementAt(3);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbDeviceOnlyLangIt.Name))
            {
                this.languageSelected.Language = this.IonLanguageDictionary.Keys.ElementAt(4);
                this.languageSelected.Code = this.IonLanguageDictionary.Values.ElementAt(4);
            }

            // A check made while the worker runs starts no second transfer. It only replaces
            // languageSelected, which the running worker reads when it reaches
            // UpdateDeviceVoicesLanguage. A sender that matches no button leaves the selection
            // unchanged but still starts the worker.
            if (!this.bw.IsBusy)
            {
                this.bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// rcp selects CardioMax_RCP (11) and srcp selects CardioMax (10); either key is also the
        /// folder name under Voices.
        /// </summary>
        private void DeviceLanguage_CheckedCardio(object sender, RoutedEventArgs e)
        {
            if (((RadioButton)sender).Name.Equals(this.rcp.Name))
            {
                this.languageSelected.Language = this.CardiomaxLanguageDictionary.Keys.ElementAt(1);
                this.languageSelected.Code = this.CardiomaxLanguageDictionary.Values.ElementAt(1);
            }
            else if (((RadioButton)sender).Name.Equals(this.srcp.Name))
            {
                this.languageSelected.Language = this.CardiomaxLanguageDictionary.Keys.ElementAt(0);
                this.languageSelected.Code = this.CardiomaxLanguageDictionary.Values.ElementAt(0);
            }

            if (!this.bw.IsBusy)
            {
                this.bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Each matched button ends in UpdateSoftwareLanguage, which restarts the program; an
        /// unmatched sender does nothing.
        /// </summary>
        private void SystemLanguage_Checked(object sender, RoutedEventArgs e)
        {
            if (((RadioButton)sender).Name.Equals(this.rbSystemLangPt.Name))
            {
                UpdateSoftwareLanguage(Languages.PortugueseBR);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbSystemLangEn.Name))
            {
                UpdateSoftwareLanguage(Languages.EnglishUS);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbSystemLangEs.Name))
            {
                UpdateSoftwareLanguage(Languages.SpanishES);
            }
            else if (((RadioButton)sender).Name.Equals(this.rbSystemLangIt.Name))
            {
                UpdateSoftwareLanguage(Languages.ItalianIT);
            }
        }

        /// <summary>
        /// Runs on the worker thread. The main window is disabled and re-enabled through the
        /// Dispatcher, and BeginInvoke queues each change without waiting for it.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Application.Current.MainWindow.IsEnabled = false;
                }));

            // Gives the worker thread the saved program language before any dialog text is built.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.CurrentLanguage);             
            MessageQuateRel msg;

            // Isis uses the ChangeLanguage prompt; Ion and CardioMax share ChangeLanguageCM.
            if (Device == SelectedDevice.Isis)
            {
                msg = new MessageQuateRel(MessageButtons.YesNo, string.Empty, MessageText.ChangeLanguage);
            }
            else
            {
                msg = new MessageQuateRel(MessageButtons.YesNo, string.Empty, MessageText.ChangeLanguageCM);
            }

            // Result is read right after construction, so the dialog has been answered by then.
            // Answering No skips the transfer and the timer and goes straight to re-enabling the
            // window.
            if (msg.Result == System.Windows.Forms.DialogResult.Yes)
            {
                if (((BackgroundWorker)sender).CancellationPending)
                {
                    e.Cancel = true;
                }
                else if (this.usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
                {
                    MessageQuateRel pb = new MessageQuateRel(MessageButtons.Nothing, Strings.SendingVoices, MessageText.ProgressBar);

                    pb.label.Location = new System.Drawing.Point(25, 65);
                    pb.label.MaximumSize = new System.Drawing.Size(600, 40);
                    pb.label.Font = new Font(pb.label.Font.FontFamily, 9, System.Drawing.FontStyle.Regular);
                    pb.Refresh();

                    // A missing voice folder or file, or a USB call that throws, fails the
                    // transfer like any other error.
                    bool sent;
                    try
                    {
                        sent = this.UpdateDeviceVoicesLanguage(pb);
                    }
                    catch (Exception)
                    {
                        sent = false;
                    }

                    if (sent)
                    {
                        pb.label.Text = Strings.SendingVoicesSuccess;
                        pb.Refresh();
                        pb.Close();

                        // The TOCardiomax message follows a successful transfer on any device.
                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.TOCardiomax);
                        msg.Refresh();
                    }
                    else
                    {
                        pb.Close();
                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.SendingVoicesFail);
                        msg.Refresh();
                    }

                    // Exceptions from the transfer are caught above, so the connection is closed
                    // whenever it was opened, after either outcome.
                    this.usbConnection.CloseConnection();
                }
                else
                {
                    msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.CommunicationFail);
                    msg.Refresh();
                }

                // The 5-second timer starts only after a confirmed attempt; Timer_Tick then clears
                // the status area.
                timer.Start();
            }

            this.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    Application.Current.MainWindow.IsEnabled = true;
                }));
        }

        /// <summary>
        /// Reads this.Visibility rather than the event value. Collapsing resets the status text,
        /// the progress bar and the timer. Any other state shows only the image, caption and
        /// language panel for Device, so Device must be set before the control becomes visible;
        /// tbOnDevice serves both Isis and Ion.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Collapsed)
            {
                tbStatus.Text = string.Empty;
                pbProgress.Value = 0;
                pbProgress.Visibility = Visibility.Hidden;
                timer.Stop();
            } 
            else
            {
                this.imgDevice3.Visibility = this.Device == SelectedDevice.Ion ? Visibility.Visible : Visibility.Collapsed;

                this.imgDevice2.Visibility = this.Device == SelectedDevice.CardioMax ? Visibility.Visible : Visibility.Collapsed;

                this.imgDevice.Visibility = this.Device == SelectedDevice.Isis ? Visibility.Visible : Visibility.Collapsed;

                this.tbCardioMax.Visibility = this.Device == SelectedDevice.CardioMax ? Visibility.Visible : Visibility.Collapsed;

                this.tbOnDevice.Visibility = (this.Device == SelectedDevice.Isis || this.Device == SelectedDevice.Ion) ? Visibility.Visible : Visibility.Collapsed;

                this.IsisLanguage.Visibility = this.Device == SelectedDevice.Isis ? Visibility.Visible : Visibility.Collapsed;

                this.IonLanguage.Visibility = this.Device == SelectedDevice.Ion ? Visibility.Visible : Visibility.Collapsed;

                this.CardiomaxLanguage.Visibility = this.Device == SelectedDevice.CardioMax ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// One-shot: stops itself on the first tick, 5 s after timer.Start.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            pbProgress.Visibility = Visibility.Hidden;
            tbStatus.Text = string.Empty;

            timer.Stop();
        }
    }
}
