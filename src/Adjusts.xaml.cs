/*
 * Settings panel that pushes configuration to a USB device: it sets the device clock from the PC
 * time, sets a voice volume level after a password check, and schedules an auto-test and an
 * opening message. The clock, auto-test and opening-message operations each open the connection,
 * write a frame with WriteUsbEp02Buffer, check the reply with ProccessAnswer, close the connection
 * and report through a MessageQuateRel dialog. The volume path sends through SendUsbCommand
 * instead. These frames share one layout: HEADER at byte 0, the command at byte 4, and values from
 * byte 6 on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuateRel
{
    /// <summary>
    /// Interaction logic for Adjusts.xaml
    /// </summary>
    public partial class Adjusts : System.Windows.Controls.UserControl
    {

        #region Variáveis

        /// <summary>
        /// Filled with 1 to 31 in the constructor, one item per day-of-month choice;
        /// btnDayMonth_Click turns the clicked button's Content back into that number.
        /// </summary>
        private ObservableCollection<Day> _days = new ObservableCollection<Day>();

        public ObservableCollection<Day> Days
        {
            get { return _days; }
            set { _days = value; }
        }

        /// <summary>
        /// Keys are the weekday numbers sent in byte 16 of the clock frame; the values must equal
        /// the English DayOfWeek.ToString() names, because UpdateClock matches on those strings.
        /// </summary>
        private Dictionary<int, string> dictionaryDays = new Dictionary<int, string>()
        {
            { 0, "Sunday" },
            { 1, "Monday" },
            { 2, "Tuesday" },
            { 3, "Wednesday" },
            { 4, "Thursday" },
            { 5, "Friday" },
            { 6, "Saturday" },
        };

        private BackgroundWorker bwUpateClock = new BackgroundWorker();
        private BackgroundWorker bwSendMessage = new BackgroundWorker();
        private BackgroundWorker bwUpateVolume = new BackgroundWorker();
        /// <summary>
        /// The frequency and day fields below are set by the radio buttons and day buttons, and
        /// UpdateAutoTestInfo reads them when it builds its frame.
        /// </summary>
        private AutoTestType _autoTestType = AutoTestType.Diary;
        private int _updateClockDevice = 0;
        private int _rebootDevice = 0;
        private String _dayOfWeekAutoTest = string.Empty;
        private String _hourAutoTest = string.Empty;
        private String _minutesAutoTest = string.Empty;
        /// <summary>
        /// Stays 0 until a day-of-month button is clicked, so a monthly frame sent before that
        /// carries day 0.
        /// </summary>
        private int _dayOfMonthAutoTest = 0;

        /// <summary>
        /// Holds the seven abbreviated day names in the configured language; the weekly lookup in
        /// UpdateAutoTestInfo compares the chosen name against the same _abbreviatedDays array.
        /// </summary>
        private ObservableCollection<Week> _daysOfWeek = new ObservableCollection<Week>();

        public ObservableCollection<Week> DaysOfWeek
        {
            get { return _daysOfWeek; }
            set { _daysOfWeek = value; }
        }

        Communication usbConnection = new Communication();

        /// <summary>
        /// Volume levels 1 to 5, passed as the SET_VOLUME argument.
        /// </summary>
        private const byte Low = 1;
        private const byte MediumLow = 2;
        private const byte Medium = 3;
        private const byte MediumHigh = 4;
        private const byte High = 5;

        /// <summary>
        /// Culture-specific abbreviated names indexed 0 (Sunday) to 6, the same numbering as
        /// dictionaryDays, so an index can be sent as the weekday byte.
        /// </summary>
        String[] _abbreviatedDays;

        /// <summary>
        /// Set by Volume_Checked before the password check, and sent by UpdateVolume after a
        /// successful one.
        /// </summary>
        private byte volumeLevel;

        #endregion

        #region Construtor

        /// <summary>
        /// Throws if CurrentLanguage is not a valid culture name, because new CultureInfo rejects
        /// unknown names.
        /// </summary>
        public Adjusts(Visibility visibility)
        {
            InitializeComponent();

            this.Visibility = visibility;
            // The volume is not sent when the level is picked; it waits until the validation
            // control raises ButtonClicked.
            validation.ButtonClicked += UpdateVolume;
            this.bwUpateClock.WorkerReportsProgress = true;
            this.bwUpateClock.WorkerSupportsCancellation = true;
            this.bwUpateClock.DoWork += UpdateClock_DoWork;

            for (int i = 1; i <= 31; i++)
            {
                Days.Add(new Day { Date = i });
            }

            // AbbreviatedDayNames always has seven entries starting at Sunday, so indices 0 to 6
            // below are in range.
            _abbreviatedDays = new CultureInfo(QuateRel.Properties.Settings.Default.CurrentLanguage).DateTimeFormat.AbbreviatedDayNames;

            DaysOfWeek.Add(new Week { DayWeek = _abbreviatedDays[0] });
            DaysOfWeek.Add(new Week { DayWeek = _abbreviatedDays[1] });
            DaysOfWeek.Add(new Week { DayWeek = _abbreviatedDays[2] });
            DaysOfWeek.Add(new Week { DayWeek = _abbreviatedDays[3] });
            DaysOfWeek.Add(new Week { DayWeek = _abbreviatedDays[4] });
            DaysOfWeek.Add(new Week { DayWeek = _abbreviatedDays[5] });
            DaysOfWeek.Add(new Week { DayWeek = _abbreviatedDays[6] });
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Runs on the background worker thread, so every UI change goes through the Dispatcher.
        /// </summary>
        private void UpdateClock_DoWork(object sender, DoWorkEventArgs e)
        {
            
            // BeginInvoke queues the disable on the UI thread without waiting for it; the
            // re-enable at the end is queued the same way, so the two stay in order.
            Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.IsEnabled = false));

            // Cancellation is checked once here, before any USB traffic; once the update starts it
            // runs to the end.
            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
            }
            else
            {
                // The worker thread has its own culture, so it is set here to make
                // culture-dependent lookups on this thread use the configured language.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(QuateRel.Properties.Settings.Default.CurrentLanguage);

                MessageQuateRel msg;
                if (usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
                {
                    if (UpdateClock())
                    {
                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.UpdatingClockSuccess);
                        msg.Refresh();
                        _updateClockDevice = 1;
                    }
                    else
                    {
                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.UpdatingClockFail);
                        msg.Refresh();
                        _updateClockDevice = 0;
                        _rebootDevice = 0;

                        msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.RebootDevice);
                        msg.Refresh();
                    }

                    // The connection is closed only on the branch where OpenConnection succeeded.
                    usbConnection.CloseConnection();
                }
                else
                {
                    msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.CommunicationFail);
                    msg.Refresh();
                }
            }
            
            // Reached on every path, including cancellation, so the main window is always enabled
            // again.
            Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.IsEnabled = true));
        }

        /// <summary>
        /// Handler for the validation control's ButtonClicked event, which fires for both the
        /// confirm and the close button; the ClickButton and ClickButtonClose flags tell the two
        /// apart.
        /// </summary>
        private void UpdateVolume(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.IsEnabled = false));

            Thread.CurrentThread.CurrentUICulture = new CultureInfo(QuateRel.Properties.Settings.Default.CurrentLanguage);
            // Waits one second before the flags and IsOK are read.
            Thread.Sleep(1000);

            if (validation.ClickButton)
            {
                if (validation.IsOK)
                {
                    MessageQuateRel msg;
                    // Dispatcher.Invoke blocks until the UI thread has finished the reset and the
                    // USB exchange, so the flags are cleared only after the volume has been sent.
                    this.Dispatcher.Invoke(() =>
                    {
                        validation.txtBoxSenha.Text = string.Empty;

                        validation.msgWrongPassword.Visibility = Visibility.Hidden;
                        validation.Visibility = Visibility.Hidden;

                        btnUpdate.IsEnabled = true;
                        spButtonsLevel.IsEnabled = true;

                        if (usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
                        {
                            if (usbConnection.SendUsbCommand(Communication.SET_VOLUME, volumeLevel))
                            {
                                msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.UpdatingVoicesVolumeSuccess);
                                msg.Refresh();
                            }
                            else
                            {
                                msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.UpdatingVoicesVolumeFail);
                                msg.Refresh();
                            }

                            usbConnection.CloseConnection();
                        }
                        else
                        {
                            msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.CommunicationFail);
                            msg.Refresh();
                        }

                    });
                }
                else
                {
                    // On a wrong password the panel stays open with an empty box, and the update
                    // button and level buttons stay disabled for another try.
                    this.Dispatcher.Invoke(() => validation.txtBoxSenha.Text = string.Empty);
                }
            }
            else if (validation.ClickButtonClose)
            {
                this.Dispatcher.Invoke(() => { btnUpdate.IsEnabled = true; spButtonsLevel.IsEnabled = true; });
            }

            // Both flags are cleared so the next ButtonClicked is judged only by the next click.
            validation.ClickButton = false;
            validation.ClickButtonClose = false;

            this.Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.IsEnabled = true));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender is identified by name, so a click from any other button wired to this
            // handler does nothing.
            if (((System.Windows.Controls.Button)sender).Name.Equals(btnUpdate.Name))
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is still
                // running, so repeated clicks during an update are ignored.
                if (!bwUpateClock.IsBusy)
                    bwUpateClock.RunWorkerAsync();
            }
        }

        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Button)sender).Opacity = 0.7;
        }

        private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Button)sender).Opacity = 1;
        }

        /// <summary>
        /// Puts the validation panel into password-entry mode, with the change-password canvas
        /// hidden and all text boxes and messages cleared, so no earlier state shows.
        /// </summary>
        private void Volume_Checked(object sender, RoutedEventArgs e)
        {
            validation.Visibility = Visibility.Visible;
            validation.canvasValidacao.Visibility = Visibility.Visible;
            validation.canvasAlteracao.Visibility = Visibility.Hidden;
            validation.txtBoxSenha.Text = string.Empty;
            validation.txtBoxAntigaSenha.Text = string.Empty;
            validation.txtBoxSenhaNova.Text = string.Empty;

            // These stay disabled until UpdateVolume re-enables them after a correct password or a
            // close click.
            btnUpdate.IsEnabled = false;
            spButtonsLevel.IsEnabled = false;

            validation.btnBack.Visibility = Visibility.Hidden;
            validation.msgWrongPassword.Visibility = Visibility.Hidden;
            validation.msgPasswordChangeSuccessfully.Visibility = Visibility.Hidden;
            validation.msgWrongNewPassword6Chars.Visibility = Visibility.Hidden;
            validation.msgWrongNewPasswordSpace.Visibility = Visibility.Hidden;
            validation.msgWrongOldPassword.Visibility = Visibility.Hidden;

            // The radio button's name chooses the level; for example, rbLevelThree sets
            // volumeLevel to Medium, which is 3. Any other sender leaves the previous level.
            if (((System.Windows.Controls.RadioButton)sender).Name.Equals(rbLevelOne.Name))
            {
                volumeLevel = Low;
            }
            else if (((System.Windows.Controls.RadioButton)sender).Name.Equals(rbLevelTwo.Name))
            {
                volumeLevel = MediumLow;
            }
            else if (((System.Windows.Controls.RadioButton)sender).Name.Equals(rbLevelThree.Name))
            {
                volumeLevel = Medium;
            }
            else if (((System.Windows.Controls.RadioButton)sender).Name.Equals(rbLevelFour.Name))
            {
                volumeLevel = MediumHigh;
            }
            else if (((System.Windows.Controls.RadioButton)sender).Name.Equals(rbLevelFive.Name))
            {
                volumeLevel = High;
            }

            // Checked with IsBusy for the same reason as the clock worker: a second RunWorkerAsync
            // call while it runs would throw.
            if (!bwUpateVolume.IsBusy)
                bwUpateVolume.RunWorkerAsync();
        }

        /// <summary>
        /// Enables only the picker that the chosen frequency uses: neither for daily, the weekday
        /// list for weekly, and the day-of-month list for monthly.
        /// </summary>
        private void AutoTestFrequency_Checked(object sender, RoutedEventArgs e)
        {
            if (((System.Windows.Controls.RadioButton)sender).Name.Equals(rbOnceADay.Name))
            {
                _autoTestType = AutoTestType.Diary;
                icDaysWeek.IsEnabled = false;
                icDayMonth.IsEnabled = false;
            }
            else if (((System.Windows.Controls.RadioButton)sender).Name.Equals(rbOnceAWeek.Name))
            {
                _autoTestType = AutoTestType.Weekly;
                icDaysWeek.IsEnabled = true;
                icDayMonth.IsEnabled = false;
            }
            else if (((System.Windows.Controls.RadioButton)sender).Name.Equals(rbOnceAMonth.Name))
            {
                _autoTestType = AutoTestType.Monthly;
                icDaysWeek.IsEnabled = false;
                icDayMonth.IsEnabled = true;
            }
        }

        /// <summary>
        /// The hour text is validated before anything is sent; on failure only the format message
        /// is shown and txbHours keeps its text.
        /// </summary>
        private void btnAutoTestFreq_Click(object sender, RoutedEventArgs e)
        {
            if(ValidateData())
            {
                UpdateAutoTestInfo();
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(QuateRel.Properties.Settings.Default.CurrentLanguage);
                MessageQuateRel msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.WrongHourFormat);
                msg.Refresh();
            }

        }

        private void btnOpenMessageConfig_Click(object sender, RoutedEventArgs e)
        {
            UpdateOpenMessage();
        }

        private bool ValidateData()
        {
            if(ValidateHour())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts a one- or two-digit hour and exactly two minute digits: "7:05", "07:05" and
        /// "23:59" pass, while "24:00" and "7:5" fail.
        /// </summary>
        private bool ValidateHour()
        {
            // Matches 00 - 23
            Regex r = new Regex("^([0-9]|0[0-9]|1[0-9]|2[0-3]):[0-5][0-9]$");

            if (r.Match(txbHours.Text).Success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Convert.ToInt32 on the Content, which throws if the content is not a number.
        /// </summary>
        private void btnDayMonth_Click(object sender, RoutedEventArgs e)
        {
            _dayOfMonthAutoTest = Convert.ToInt32(((System.Windows.Controls.Button)sender).Content);
        }

        /// <summary>
        /// Keeps the abbreviated name itself; UpdateAutoTestInfo turns it back into an index.
        /// </summary>
        private void btnDayWeek_Click(object sender, RoutedEventArgs e)
        {

            _dayOfWeekAutoTest = ((System.Windows.Controls.Button)sender).Content.ToString();
        }

        private void txbOpenMessage_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Builds a 17-byte date/time frame from the PC clock and sends it; it returns false if the
        /// write or the answer check fails. The caller must already have opened usbConnection.
        /// </summary>
        public Boolean UpdateClock()
        {
            byte[] sendCommand = new byte[17];

            // The odd bytes are never assigned, so clearing keeps them 0; a new byte array is
            // already zeroed, which makes this a repeat of that state.
            Array.Clear(sendCommand, 0, sendCommand.Length);
            sendCommand[0] = Communication.HEADER;
            sendCommand[4] = Communication.UPDATE_DATE_HOUR;
            sendCommand[6] = Convert.ToByte(DateTime.Now.Day);
            sendCommand[8] = Convert.ToByte(DateTime.Now.Month);
            // The year goes as two digits: 2024 becomes 24. A year outside 2000 to 2255 would make
            // Convert.ToByte throw OverflowException.
            sendCommand[10] = Convert.ToByte(DateTime.Now.Year - 2000);
            sendCommand[12] = Convert.ToByte(DateTime.Now.Hour);
            sendCommand[14] = Convert.ToByte(DateTime.Now.Minute);

            // Turns today's English weekday name into its number; on a Wednesday byte 16 becomes
            // 3.
            foreach (var item in dictionaryDays)
            {
                if (item.Value == DateTime.Now.DayOfWeek.ToString())
                {
                    sendCommand[16] = Convert.ToByte(item.Key);
                }
            }

            if (!usbConnection.WriteUsbEp02Buffer(sendCommand))
            {
                return false;
            }

            if (!usbConnection.ProccessAnswer(11, 10))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds and sends the auto-test schedule frame: type in byte 8, hour and minute in bytes
        /// 10 and 12, day of month in byte 14, and weekday in byte 16. Unlike UpdateClock, it opens
        /// and closes the connection itself.
        /// </summary>
        public void UpdateAutoTestInfo()
        {
            byte[] sendCommand = new byte[17];

            Array.Clear(sendCommand, 0, sendCommand.Length);

            // Relies on the ValidateHour format: "7:05" splits into "7" and "05", which give bytes
            // 7 and 5.
            String[] hourText = txbHours.Text.Split(':');

            sendCommand[0] = Communication.HEADER;
            sendCommand[4] = Communication.UPDATE_AUTOTEST_INFO;
            sendCommand[6] = 0x00;

            // Sends the numeric value of the AutoTestType enum member.
            sendCommand[8] = Convert.ToByte(_autoTestType);

            sendCommand[10] = Convert.ToByte(hourText[0]);
            sendCommand[12] = Convert.ToByte(hourText[1]);
            Console.Write("hourText[0]");
            Console.Write(hourText[0]);
            Console.Write(hourText[1]);
            if (_autoTestType.Equals(AutoTestType.Diary))
            {
                sendCommand[14] = 0x00;
                sendCommand[16] = 0x00;
            }
            else if (_autoTestType.Equals(AutoTestType.Weekly))
            {
                sendCommand[14] = 0x00;
                // If no weekday was chosen, or the name is not found, byte 16 stays 0, which is
                // the Sunday index.
                for (int i = 0; i < _abbreviatedDays.Length; i++)
                {
                    if (_abbreviatedDays[i].Equals(_dayOfWeekAutoTest))
                    {
                        sendCommand[16] = Convert.ToByte(i);
                    }
                }
            }
            else if (_autoTestType.Equals(AutoTestType.Monthly))
            {
                // Only the monthly type sends a day of month; for example, clicking day 15 sends
                // 15.
                sendCommand[14] = Convert.ToByte(_dayOfMonthAutoTest);
                sendCommand[16] = 0x00;
            }

            if (usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
            {
                if (usbConnection.WriteUsbEp02Buffer(sendCommand))
                {
                    MessageQuateRel msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.DataSentSuccessfully);
                    msg.Refresh();
                }
                else
                {
                    MessageQuateRel msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.UsbError);
                    msg.Refresh();
                }

                // The answer is checked even after a failed write, so a failure can show both the
                // USB error and the receive error.
                if (!usbConnection.ProccessAnswer(11, 10))
                {
                    MessageQuateRel msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.ReceiveError);
                    msg.Refresh();
                }

                usbConnection.CloseConnection();
            }
            else
            {
                MessageQuateRel msg = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.CommunicationFail);
                msg.Refresh();
            }

            // The hour box is cleared whether or not sending succeeded.
            txbHours.Text = string.Empty;
        }

        /// <summary>
        /// Sends the opening-message text as a frame of 8 header bytes followed by its UTF-8 bytes,
        /// with the total frame length in byte 6.
        /// </summary>
        private void UpdateOpenMessage()
        {
            // Number of bytes before the text starts; the text is copied from offset 8.
            int size = 8;
            byte[] msg = Encoding.UTF8.GetBytes(txbOpenMessage.Text);
            // The length byte caps the text at 247 UTF-8 bytes, cut before a character that does
            // not fit whole, so len stays within 255.
            int count = Math.Min(Encoding.UTF8.GetByteCount(txbOpenMessage.Text), byte.MaxValue - size);
            while (count < msg.Length && (msg[count] & 0xC0) == 0x80)
                count--;
            // For example, "Olá" encodes to 4 bytes, so count is 4 and len is 12. A 300-byte text
            // starts at count 247, and if byte 247 is a continuation byte, count steps back to
            // that character's lead byte. Empty text gives an 8-byte frame with no text.
            int len = count + size;


            byte[] sendCommand = new byte[len];

            sendCommand[0] = Communication.HEADER;
            sendCommand[4] = Communication.UPDATE_OPEN_MESSAGE;
            // len is at most 247 + 8 = 255, so Convert.ToByte cannot overflow here.
            sendCommand[6] = Convert.ToByte(len);

            for (int i = 0; i < count; i++)
            {
                sendCommand[i + size] = msg[i];
            }

            if (usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
            {
                if (usbConnection.WriteUsbEp02Buffer(sendCommand))
                {
                    MessageQuateRel msgQuateRel = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.DataSentSuccessfully);
                    msgQuateRel.Refresh();
                }
                else
                {
                    MessageQuateRel msgQuateRel = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.UsbError);
                    msgQuateRel.Refresh();
                }

                // The answer check here passes 5 as its second argument, where the clock and
                // auto-test paths pass 10.
                if (!usbConnection.ProccessAnswer(11, 5))
                {
                    MessageQuateRel msgQuateRel = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.ReceiveError);
                    msgQuateRel.Refresh();
                }

                usbConnection.CloseConnection();
            }
            else
            {
                MessageQuateRel msgQuateRel = new MessageQuateRel(MessageButtons.OK, string.Empty, MessageText.CommunicationFail);
                msgQuateRel.Refresh();
            }

            // The text box is cleared whatever the outcome, so a failed send needs the text typed
            // again.
            txbOpenMessage.Text = string.Empty;
        }

        /// <summary>
        /// Hides the opening-message and auto-test panels, which leaves the clock and volume
        /// controls in view.
        /// </summary>
        public void IsisMode()
        {
            stPnlOpenMessage.Visibility = Visibility.Hidden;
            stPnlAutoTestFrequency.Visibility = Visibility.Hidden;
        }

        #endregion
    }

    /// <summary>
    /// Item type for one day-of-month choice in Days.
    /// </summary>
    public class Day
    {
        public int Date { get; set; }
    }

    /// <summary>
    /// Item type for one abbreviated weekday name in DaysOfWeek.
    /// </summary>
    public class Week
    {
        public string DayWeek { get; set; }
    }
}
