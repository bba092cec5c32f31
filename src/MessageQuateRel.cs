/*
 * Builds and shows a fixed 300 by 200 borderless dialog that plays the role of a message box. It
 * has a red title strip, a white body that holds the message text, and a bottom area with up to
 * three buttons. The constructor picks the buttons from a MessageButtons value and the text from a
 * MessageText value, using the free-form action string only where a message needs it, and then
 * displays the form itself. For most messages it calls ShowDialog, so construction blocks until a
 * button or the close icon closes the form, and the caller then reads Result. For
 * MessageText.ProgressBar it calls Show and returns at once, leaving the public label and pgBarMB
 * for the caller to update and the open form for the caller to close.
 */
using QuateRel.Resources;
using QuateRel.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuateRel
{
    /// <summary>
    /// Each instance is single-use: everything is built and displayed inside the constructor, and
    /// the class has no member for showing the form again or changing its layout afterwards.
    /// </summary>
    internal class MessageQuateRel : Form
    {
        /// <summary>
        /// Records which button closed the dialog. It starts as DialogResult.None and the close
        /// icon never changes it, so after the icon is used a caller comparing against Yes or OK
        /// matches neither. For non-progress messages the value is final once the constructor has
        /// returned, because ShowDialog has returned by then.
        /// </summary>
        public DialogResult Result { get; private set; }

        /// <summary>
        /// Always holds three buttons after construction, but how many are placed depends on the
        /// layout: one for OK, two for YesNo or OKCancel, three for YesNoCancel, none for Nothing.
        /// Unused slots are still created and are never added to any container.
        /// </summary>
        private Button[] btn = new Button[3];
        /// <summary>
        /// Index 0 is the 30 pixel red title strip, 1 the 150 pixel white body, and 2 a panel the
        /// full 200 pixel height of the form. None is given a Location, so all three start at the
        /// form's top-left corner and overlap. They are added in index order, and WinForms keeps
        /// earlier-added controls in front, so panel 2 shows only below y = 150, which is where the
        /// buttons at y = 165 sit.
        /// </summary>
        private Panel[] sPanel = new Panel[3];
        /// <summary>
        /// Public so the caller of a progress-bar form can change its text while that modeless form
        /// stays open. This one Label serves every message case. In the progress case it is
        /// attached to the form directly rather than to the body panel.
        /// </summary>
        public Label label = new Label();
        /// <summary>
        /// Placed on the form only for MessageText.ProgressBar. It starts at 0 and, unless the
        /// caller changes Maximum, runs up to the ProgressBar default of 100. The caller advances
        /// it through this public field after the constructor returns.
        /// </summary>
        public ProgressBar pgBarMB = new ProgressBar();
        /// <summary>
        /// button chooses the button layout and msg chooses the text. action is read only where the
        /// text is not fixed: it is spliced into a question for SureOfAction, shown as is for
        /// Exception, and used as the caption for ProgressBar. The constructor does not return
        /// until the dialog closes, unless msg is ProgressBar.
        /// </summary>
        public MessageQuateRel(MessageButtons button, string action, MessageText msg)
        {
            Height = 200;
            Width = 300;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            this.Icon = QuateRel.Properties.Resources.GaldetorIcone;
            // The title text comes from the executing assembly's file version. The product major,
            // minor and private (fourth) parts are passed as arguments 0, 1 and 2, in that order,
            // to the Version.MajorAndRevision format string. Because the border style is None, no
            // title bar is drawn on the form.
            System.Reflection.Assembly exe = System.Reflection.Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(exe.Location);
            this.Text = "QuateRel " + String.Format(Version.MajorAndRevision, fvi.ProductMajorPart,
                                                       fvi.ProductMinorPart, fvi.ProductPrivatePart);

            // The panels are created before either switch runs, because both switches add controls
            // to them by index.
            for (int i = 0; i < sPanel.Length; i++)
            {
                Panel s = new Panel();
                sPanel[i] = s;
            }

            // This is the title strip. In the non-progress path it also hosts the close icon at
            // its right edge.
            sPanel[0].Height = 30;
            sPanel[0].Width = 300;
            sPanel[0].BackColor = System.Drawing.Color.FromArgb(180,0,0);

            sPanel[1].Height = 150;
            sPanel[1].Width = 300;
            sPanel[1].BackColor = Color.White;

            // No BackColor is set here, so this panel takes on the form's background, and that
            // colour shows behind the buttons.
            sPanel[2].Height = 200;
            sPanel[2].Width = 300;

            //Create and configure the needed buttons
            for (int i = 0; i < btn.Length; i++)
            {
                Button b = new Button();
                btn[i] = b;  
            }

            // Every layout uses 60 by 20 buttons at y = 165, inside the 50 pixel band of panel 2
            // left visible below the body. A single OK at x = 120 spans 120 to 180, centred on the
            // 300 pixel width. Two buttons at 70 and 160 leave a 30 pixel gap. Three at 40, 120
            // and 200 are 80 pixels apart, leaving 40 pixels on each side.
            switch (button)
            { 
                case MessageButtons.YesNo:
                    // Yes goes in slot 0 and No in slot 1. Each click handler stores its
                    // DialogResult before closing the form.
                    btn[0].Location = new Point(70,165);
                    btn[0].Size = new Size(60, 20);
                    btn[0].BackColor = Color.White;
                    btn[0].FlatStyle = FlatStyle.Flat;
                    btn[0].FlatAppearance.BorderSize = 1;
                    btn[0].Cursor = System.Windows.Forms.Cursors.Hand;
                    btn[0].Text = QuateRel.Resources.Strings.ButtonYes;
                    sPanel[2].Controls.Add(btn[0]);
                    btn[0].Click += new EventHandler(buttonYes_Click);

                    btn[1].Location = new Point(160,165);
                    btn[1].Size = new Size(60, 20);
                    btn[1].BackColor = Color.White;
                    btn[1].FlatStyle = FlatStyle.Flat;
                    btn[1].FlatAppearance.BorderSize = 1;
                    btn[1].Cursor = System.Windows.Forms.Cursors.Hand;
                    btn[1].Text = QuateRel.Resources.Strings.ButtonNo;
                    sPanel[2].Controls.Add(btn[1]);
                    btn[1].Click += new EventHandler(buttonNo_Click);
                    break;
                case MessageButtons.OK:
                    // The single OK button is the only one that gets an explicit Region.
                    btn[0].Location = new Point(120,165);
                    btn[0].Size = new Size(60, 20);
                    btn[0].BackColor = Color.White;
                    btn[0].Text = QuateRel.Resources.Strings.ButtonOK;
                    System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                    // The rectangle takes the button's current Width and Height, 60 by 20 as just
                    // assigned, so Size must be set before this line. The region bounds where the
                    // button paints and takes clicks. The path is disposed once the Region has
                    // been built from it.
                    Rectangle rect = new Rectangle(0, 0, btn[0].Width, btn[0].Height);
                    path.AddRectangle(rect);
                    btn[0].Region = new Region(path); 
                    path.Dispose();
                    btn[0].FlatStyle = FlatStyle.Flat;
                    btn[0].FlatAppearance.BorderSize = 1;
                    btn[0].Cursor = System.Windows.Forms.Cursors.Hand;
                    sPanel[2].Controls.Add(btn[0]);
                    btn[0].Click += new EventHandler(buttonOK_Click);
                    break;
                case MessageButtons.OKCancel:
                    // Same positions as the YesNo layout, but the left button maps to OK and the
                    // right one to Cancel.
                    btn[0].Location = new Point(70, 165);
                    btn[0].Size = new Size(60, 20);
                    btn[0].BackColor = Color.White;
                    btn[0].FlatStyle = FlatStyle.Flat;
                    btn[0].FlatAppearance.BorderSize = 1;
                    btn[0].Cursor = System.Windows.Forms.Cursors.Hand;
                    btn[0].Text = QuateRel.Resources.Strings.ButtonOK;      
                    sPanel[2].Controls.Add(btn[0]);
                    btn[0].Click += new EventHandler(buttonOK_Click);

                    btn[1].Location = new Point(160, 165);
                    btn[1].Size = new Size(60, 20);
                    btn[1].BackColor = Color.White;
                    btn[1].FlatStyle = FlatStyle.Flat;
                    btn[1].FlatAppearance.BorderSize = 1;
                    btn[1].Cursor = System.Windows.Forms.Cursors.Hand;
                    btn[1].Text = QuateRel.Resources.Strings.ButtonCancel;
                    sPanel[2].Controls.Add(btn[1]);
                    btn[1].Click += new EventHandler(buttonCancel_Click);
                    break;
                case MessageButtons.YesNoCancel:
                    // Three buttons use 80 pixel spacing starting at x = 40, so the row spans 40
                    // to 260 inside the 300 pixel width.
                    btn[0].Location = new Point(40, 165);
                    btn[0].Size = new Size(60, 20);
                    btn[0].BackColor = Color.White;
                    btn[0].FlatStyle = FlatStyle.Flat;
                    btn[0].FlatAppearance.BorderSize = 1;
                    btn[0].Cursor = System.Windows.Forms.Cursors.Hand;
                    btn[0].Text = QuateRel.Resources.Strings.ButtonYes;
                    sPanel[2].Controls.Add(btn[0]);
                    btn[0].Click += new EventHandler(buttonYes_Click);

                    btn[1].Location = new Point(120, 165);
                    btn[1].Size = new Size(60, 20);
                    btn[1].BackColor = Color.White;
                    btn[1].FlatStyle = FlatStyle.Flat;
                    btn[1].FlatAppearance.BorderSize = 1;
                    btn[1].Cursor = System.Windows.Forms.Cursors.Hand;
                    btn[1].Text = QuateRel.Resources.Strings.ButtonNo;
                    sPanel[2].Controls.Add(btn[1]);
                    btn[1].Click += new EventHandler(buttonNo_Click);

                    btn[2].Location = new Point(200, 165);
                    btn[2].Size = new Size(60, 20);
                    btn[2].BackColor = Color.White;
                    btn[2].FlatStyle = FlatStyle.Flat;
                    btn[2].FlatAppearance.BorderSize = 1;
                    btn[2].Cursor = System.Windows.Forms.Cursors.Hand;
                    btn[2].Text = QuateRel.Resources.Strings.ButtonCancel;
                    sPanel[2].Controls.Add(btn[2]);
                    btn[2].Click += new EventHandler(buttonCancel_Click);
                    break;
                // No buttons are added. In the non-progress path the close icon is then the only
                // way to dismiss the dialog, and Result stays DialogResult.None.
                case MessageButtons.Nothing:
                    break;
            }

            // Each case sets up the one shared label inside the white body panel. Most cases use
            // (15, 70) with AutoSize capped at 280 by 50: text wraps within the body's width, and
            // anything taller than about 50 pixels is cut off.
            switch (msg)
            {
                case MessageText.EraseCard:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.EraseCard;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ChangeLanguage:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.ChangeLanguage;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ChangeLanguageCM:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.ChangeLanguageCM;
                    sPanel[1].Controls.Add(label);
                    break;

                // The caller's action string goes between the localised prefix and a question
                // mark. For example, an action of "delete" produces the prefix immediately
                // followed by "delete?". No space is inserted, so any spacing must come from the
                // resource string or from action itself.
                case MessageText.SureOfAction:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.defaultMessage + action + "?";
                    sPanel[1].Controls.Add(label);
                    break;

                // action is shown verbatim, so the caller passes the error text itself. Text
                // beyond the 280 by 50 limit is not visible.
                case MessageText.Exception:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = action;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.EmptyFile:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.emptyFile;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ApplyLanguage:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.ApplyLanguage;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.AudioError:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.AudioError;
                    sPanel[1].Controls.Add(label);
                    break;

                // Same layout as the standard cases, but with a bold 14 point font. The new Font
                // keeps the label's current family.
                case MessageText.TOCardiomax:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.TOCardiomax;
                    label.Font = new Font(label.Font.FontFamily, 14, FontStyle.Bold);
                    sPanel[1].Controls.Add(label);
                    break;

                // Two resource strings are joined directly, with no separator added between them.
                case MessageText.DefaultAction:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.defaultMessage + QuateRel.Resources.Strings.defaultAction;
                    sPanel[1].Controls.Add(label);
                    break;

                // This case uses two labels: a bold 14 point heading near the top of the body and
                // a smaller explanation below it. Starting at x = 120 with an 80 pixel maximum
                // width keeps the heading within the middle band of the form. The trailing newline
                // adds an empty line to its auto-sized height.
                case MessageText.Error:
                    label.Location = new Point(120, 50);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(80, 50);
                    label.Font = new Font(label.Font.FontFamily, 14, FontStyle.Bold);
                    label.Text = QuateRel.Resources.Strings.ErrorMsg + Environment.NewLine;
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    // This second label is a local created only for this case. It takes its font
                    // family from label after label's font has been replaced, so the two share a
                    // family at 14 and 9 points. Its text is two resource strings on separate
                    // lines, with a 290 pixel maximum width.
                    Label labelError = new Label();
                    labelError.Location = new Point(10, 90);
                    labelError.AutoSize = true;
                    labelError.MaximumSize = new Size(290, 50);
                    labelError.Font = new Font(label.Font.FontFamily, 9, FontStyle.Regular);
                    labelError.Text = QuateRel.Resources.Strings.ErrorProblem + Environment.NewLine + QuateRel.Resources.Strings.SupportContact;
                    sPanel[1].Controls.Add(label);
                    sPanel[1].Controls.Add(labelError);
                    break;

                // CloseFile, ExportFiles and EmptyDirectory each append a newline, which adds a
                // blank line to the auto-sized height, and each sets MiddleCenter alignment.
                case MessageText.CloseFile:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.CloseFile + Environment.NewLine;
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ExportFiles:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);                   
                    label.Text = QuateRel.Resources.Strings.ExportFiles + Environment.NewLine;
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.EmptyDirectory:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = QuateRel.Resources.Strings.EmptyDirectory + Environment.NewLine;
                    label.TextAlign = ContentAlignment.MiddleCenter;
                    sPanel[1].Controls.Add(label);
                    break;

                // From here to the default branch, every case uses the standard position and size
                // limits and differs only in the resource string shown.
                case MessageText.CommunicationFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.CommunicationFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.SendingVoicesFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.SendingVoicesFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.DownloadingEventsFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.DownloadingEventsFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.DownloadingEventsSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.DownloadingEventsSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.DownloadingRecordingsSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.DownloadingRecordingsSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.NoRecordingsFound:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.NoRecordingsFound;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.DownloadingRecordingsFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.DownloadingRecordingsFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.DoNotSupportRecord:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.DoNotSupportRecord;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ErasingSdCardSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ErasingSdCardSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ErasingSdCardFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ErasingSdCardFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.SendingBootloaderSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.SendingBootloaderSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ErasingMemory:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ErasingMemory;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ErasingMemorySuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ErasingMemorySuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.SendingFirmware:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.SendingFirmware;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.SendingFirmwareSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.SendingFirmwareSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.SendingFirmwareFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.SendingFirmwareFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ErasingMemoryFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ErasingMemoryFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.SendingBootloaderFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.SendingBootloaderFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.UpdatingClockSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.UpdatingClockSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.UpdatingClockFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.UpdatingClockFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.UpdatingVoicesVolumeSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.UpdatingVoicesVolumeSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.UpdatingVoicesVolumeFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.UpdatingVoicesVolumeFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ShocksFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ShocksFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ShocksSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ShocksSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.DownloadingRecordsSuccess:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.DownloadingRecordsSuccess;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.UpdateRecommended:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.UpdateRecommended;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.OpeningEventsFail:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.OpeningEventsFail;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ErrorExportFiles:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ErrorExportFiles;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ErrorOpenFile:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ErrorOpenFile;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.DataSentSuccessfully:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.DataSentSuccessfully;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.UsbError:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.UsbError;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.ReceiveError:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.ReceiveError;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.WrongHourFormat:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.WrongHourFormat;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.UpdateClockDevice:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.UpdateClockDevice;
                    sPanel[1].Controls.Add(label);
                    break;

                case MessageText.RebootDevice:
                    label.Location = new Point(15, 70);
                    label.AutoSize = true;
                    label.MaximumSize = new Size(280, 50);
                    label.Text = Strings.RebootDevice;
                    sPanel[1].Controls.Add(label);
                    break;

                // Any other value, including MessageText.ProgressBar, adds no label here. The
                // progress case sets up the same label further down instead.
                default:
                    break;
            } 

            // The title strip is added first so it stays in front of the body and bottom panels,
            // which overlap it and are added later.
            this.Controls.Add(sPanel[0]);

            // Progress mode puts the bar and its caption directly on the form, not in the body
            // panel. Both are added before sPanel[1] and sPanel[2], so they stay in front of those
            // overlapping panels.
            if (msg == MessageText.ProgressBar)
            {
                pgBarMB.Value = 0;
                pgBarMB.Location = new Point(20, 90);
                pgBarMB.Size = new System.Drawing.Size(260, 23);
                pgBarMB.Style = ProgressBarStyle.Continuous;
                pgBarMB.ForeColor = Color.Red;
                pgBarMB.BackColor = Color.WhiteSmoke;
                pgBarMB.BringToFront();
                this.Controls.Add(pgBarMB);
                // The caption sits above the bar, which starts at y = 90. It uses 12 point bold,
                // at most 200 by 30 pixels, and a white background that matches the body behind
                // it.
                label.Location = new Point(16, 65);
                label.AutoSize = true;
                label.MaximumSize = new Size(200, 30);
                label.Font = new Font(label.Font.FontFamily, 12, FontStyle.Bold);
                label.Text = action;
                label.TextAlign = ContentAlignment.MiddleLeft;
                label.BackColor = Color.White;
                label.BringToFront();
                this.Controls.Add(label);
                this.Controls.Add(sPanel[1]);
                this.Controls.Add(sPanel[2]);
                // Show returns at once, so the constructor finishes with the form still open. No
                // close icon is created in this mode, so the caller must close the form. Any
                // buttons chosen by the button argument are still in place, though, and close it
                // when clicked.
                Show();
            }
            else
            {
                // The close icon is a 20 pixel square at x = 270 in the title strip. Its handler
                // closes the form without setting Result.
                PictureBox close = new PictureBox();
                close.SizeMode = PictureBoxSizeMode.StretchImage;
                close.Image = QuateRel.Properties.Resources.close_red;
                close.Height = 20;
                close.Width = 20;
                close.Location = new Point(270, 5);
                close.Click += new EventHandler(close_window);
                close.Cursor = System.Windows.Forms.Cursors.Hand;
                sPanel[0].Controls.Add(close);

                this.Controls.Add(sPanel[1]);
                this.Controls.Add(sPanel[2]);
                // ShowDialog blocks until Close is called from a button handler or the close icon.
                // Only then does the constructor return, so by the time the caller holds the
                // instance, Result already reflects the click.
                ShowDialog();
            }       
        }

        /// <summary>
        /// Result must be set before Close, so the value is already in place when ShowDialog
        /// returns inside the constructor.
        /// </summary>
        void buttonYes_Click(object sender, EventArgs e)
        {
            Result = DialogResult.Yes;
            Close();
        }

        /// <summary>
        /// Wired to the No button in both the YesNo and YesNoCancel layouts.
        /// </summary>
        void buttonNo_Click(object sender, EventArgs e)
        {
            Result = DialogResult.No;
            Close();
        }

        /// <summary>
        /// Shared by the single OK layout and by the left button of the OKCancel layout.
        /// </summary>
        void buttonOK_Click(object sender, EventArgs e)
        {
            Result = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Wired to the last button of both the OKCancel and YesNoCancel layouts.
        /// </summary>
        void buttonCancel_Click(object sender, EventArgs e)
        {
            Result = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Handles only the title-strip icon. It leaves Result untouched, so after this close it is
        /// still DialogResult.None.
        /// </summary>
        void close_window(object sender, EventArgs e)
        {
            Close();
        }
    }
}
