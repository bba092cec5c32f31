/*
 * Updates a device's firmware and erases its memory card over USB, using the Isis vendor and
 * product IDs, on two background workers started by Button_Click. The update worker sends the
 * bootloader hex file, reconnects, erases eight flash positions with EraseFlash, converts the
 * chosen .out file with hex55.exe in ConvertFileToHEX, which stores the output path in
 * flashHexPath, and streams that file with SendFirmware. The erase worker asks for confirmation,
 * then EraseMemoryCard polls until the device reports the card erased, and a failure restarts the
 * application. Both workers disable the main window while they run and report progress in
 * MessageQuateRel dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Win32;
using QuateRel.Properties;
using QuateRel.Resources;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace QuateRel
{
    public partial class Technician : UserControl
    {
        #region Declarações

        /// <summary>
        /// Caminho para o bootloader que deve ser enviado
        /// </summary>
        private const string IsisBootloaderPathFormat = @"{0}\Bootloader\isis.hex";

        /// <summary>
        /// Runs Update_DoWork off the UI thread; Button_Click starts it only when it is not already
        /// busy.
        /// </summary>
        private BackgroundWorker bwUpdateDevice = new BackgroundWorker();

        /// <summary>
        /// Runs Erase_DoWork, guarded by IsBusy in Button_Click in the same way.
        /// </summary>
        private BackgroundWorker bwEraseMemoryCard = new BackgroundWorker();

        /// <summary>
        /// Shared by both workers; each opens and closes it around its own exchange.
        /// </summary>
        private Communication usbConnection = new Communication();

        /// <summary>
        /// A five-second timer; its tick clears the status line, hides the progress bar and stops
        /// the timer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        private string selectedDeviceName = string.Empty;

        /// <summary>
        /// The .hex file that ConvertFileToHEX last asked the converter for, which Update_DoWork
        /// sends as firmware.
        /// </summary>
        private string flashHexPath = string.Empty;

        #endregion Declarações

        #region Construtor

        /// <summary>
        /// Construtor da classe
        /// </summary>
        /// <param name="visibility">Atribui a visibilidade da tela</param>
        public Technician(Visibility visibility)
        {
            this.InitializeComponent();

            this.Visibility = visibility;

            // Device is static and is read at construction, so the erase grid follows the value
            // set before this control is built; DualMax and InMax hide it.
            if (Device == SelectedDevice.DualMax || Device == SelectedDevice.InMax)
            {
                this.gridErase.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.gridErase.Visibility = Visibility.Visible;
            }

            // Definição do background worker
            this.bwUpdateDevice.WorkerReportsProgress = true;
            this.bwUpdateDevice.WorkerSupportsCancellation = true;
            // DoWork handlers run on a thread-pool thread, so they reach the WPF window only
            // through the Dispatcher and set their own UI culture.
            this.bwUpdateDevice.DoWork += Update_DoWork;

            this.bwEraseMemoryCard.WorkerReportsProgress = true;
            this.bwEraseMemoryCard.WorkerSupportsCancellation = true;
            this.bwEraseMemoryCard.DoWork += Erase_DoWork;

            this.timer.Interval = TimeSpan.FromMilliseconds(5000);
            this.timer.Tick += Timer_Tick;

            // Inicializa os dados de interface do usuário
            this.tbStatus.Text = String.Empty;
            // Status starts empty with the progress bar hidden, the same state Timer_Tick and
            // UserControl_IsVisibleChanged restore.
            this.pbProgress.Visibility = Visibility.Collapsed;
        }

        #endregion Construtor

        #region Propriedades

        /// <summary>
        /// Aparelho selecionado pelo usuário no modo técnico
        /// </summary>
        public static SelectedDevice Device { get; set; }

        #endregion Propriedades

        #region Métodos

        /// <summary>
        /// Método para envio de bootloader para o equipamento (Bluepill ou dsPIC)
        /// </summary>
        /// <param name="filePath">Endereço do arquivo do bootloader</param>
        /// <returns></returns>
        public bool SendBootLoader(string filePath)
        {
            bool retValue = false;

            // When endpoint 06 cannot be opened the result is false; otherwise the whole parsed
            // file goes out in a single write and that write's result is returned.
            bool endpointOpened = this.usbConnection.OpenUsbEp06Buffer();

            if (endpointOpened)
            {
                retValue = this.usbConnection.WriteUsbEp06Buffer(FormatFileToSend(filePath).ToArray());
            }
            else
            {
                retValue = false;
            }

            return retValue;
        }
        
        /// <summary>
        /// Método para converter arquivo.out para arquivo.hex, depois de realizar validação
        /// </summary>
        /// <param name="FileDir">Endereço do arquivo</param>
        /// <returns></returns>
        public bool ConvertFileToHEX(string FileDir)
        {
            // hex55.exe is looked up in a hex folder next to the executing assembly and copied to
            // the root of C:, overwriting any copy there, because both command lines call it at
            // that path.
            FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
            File.Copy(fi.Directory + "\\hex\\hex55.exe", "c:\\hex55.exe", true);

            String cmd; 

            // Version strings containing "NT 5." put the input and output at the root of C:. All
            // other systems use the ProgramData folder. flashHexPath keeps the output path.
            if (Environment.OSVersion.VersionString.Contains("NT 5."))
            {
                // Esse caminho é para Windows XP, que nao consegue escrever no ProgramData
                cmd = "c:\\hex55.exe c:\\DEA.out -a -parallel16 -boot -v5510:2 -o c:\\flash.hex";
                this.flashHexPath = "c:\\flash.hex";
                // The chosen file is copied under the fixed name DEA.out, which the command line
                // names as input.
                File.Copy(FileDir, "c:\\DEA.out", true);
            }
            else
            {
                if (!Directory.Exists(@"C:\ProgramData\Galdetor\QuateRel\"))
                {
                    Directory.CreateDirectory(@"C:\ProgramData\Galdetor\QuateRel\");
                }

                // Same fixed input and output names as the other branch, inside the ProgramData
                // folder, which is created first if absent.
                File.Copy(FileDir, @"C:\ProgramData\Galdetor\QuateRel\DEA.out", true);
                cmd = @"c:\hex55.exe C:\ProgramData\Galdetor\QuateRel\DEA.out -a -parallel16 -boot -v5510:2 -o C:\ProgramData\Galdetor\QuateRel\flash.hex";
                this.flashHexPath = @"C:\ProgramData\Galdetor\QuateRel\flash.hex";
            }
   
            // An output left by an earlier run must not pass for this one's.
            File.Delete(this.flashHexPath);
            // Blocks until hex55.exe closes its output, so the check below sees the finished
            // result; exceptions from starting the process pass to the caller.
            this.ExecuteCommandSync(cmd);
        
            // Returns true only when the converter produced its output file.
            return File.Exists(this.flashHexPath);
        }

        /// <summary>
        /// Rotina de execução de comando para chamar hex55.exe
        /// </summary>
        /// <param name="command">Comando do terminal para hex55.exe</param>
        private void ExecuteCommandSync(string command)
        {
            try
            {
                // The command runs through cmd /c, so the shell parses it as one line and then
                // runs hex55.exe.
                var procStartInfo = new ProcessStartInfo("cmd", "/c " + command);
                procStartInfo.RedirectStandardOutput = true;
                procStartInfo.UseShellExecute = false;
                procStartInfo.CreateNoWindow = true;

                var proc = new System.Diagnostics.Process();
                proc.StartInfo = procStartInfo;
                proc.Start();

                // ReadToEnd returns only when the child's standard output closes, which makes this
                // call synchronous; the text is only written to the console.
                var result = proc.StandardOutput.ReadToEnd();
                Console.WriteLine("Result read to end" + result);
            }
            catch (Exception objException)
            {
                // Any exception reaches the caller; Update_DoWork treats it as a failed
                // conversion.
                throw objException;
            }
        }

        /// <summary>
        /// Método para envio de arquivo de firmware para a máquina
        /// </summary>
        /// <param name="filePath">Endereço do arquivo de firmware</param>
        /// <param name="msg">Endereço da class de troca de mensagem</param>
        /// <returns></returns>
        private bool SendFirmware(string filePath, MessageQuateRel msg)
        {
            // The whole file is parsed into a queue first; each loop pass dequeues up to 1792
            // bytes.
            Queue<byte> formattedFile = this.FormatFileToSend(filePath);

            byte[] sendCommand = new byte[2048];
            byte[] readCommand = new byte[2048];
            Array.Clear(sendCommand, 0, sendCommand.Length);

            // Frame: byte 0 header, bytes 2 and 3 the payload length high byte first, byte 4 the
            // write command, byte 5 the sub-command, payload from byte 6. Byte 5 stays
            // RESET_PTR_FLASH for every chunk and changes only for the final frame.
            sendCommand[0] = Communication.HEADER;
            sendCommand[4] = Communication.WRITE_FLASH;
            sendCommand[5] = Communication.RESET_PTR_FLASH;

            // One progress step per chunk: 4000 queued bytes give Math.Ceiling(4000 / 1792.0) = 3
            // steps, for chunks of 1792, 1792 and 416 bytes. An empty queue gives a maximum of 0,
            // and only the final frame is sent.
            msg.pgBarMB.Maximum = Convert.ToInt32(Math.Ceiling(formattedFile.Count / 1792.0));
            msg.label.Text = Strings.SendingFirmware;
            msg.pgBarMB.Value = 0;
            msg.Refresh();

            while (formattedFile.Count > 0)
            {
                int i = 0;
                for (; (i < 1792) && (formattedFile.Count > 0); i++)
                {
                    sendCommand[i + 6] = formattedFile.Dequeue();
                }

                // Length of this chunk, high byte first: 1792 gives 0x07 and 0x00, 416 gives 0x01
                // and 0xA0. The full 2048-byte buffer is written each time.
                sendCommand[2] = Convert.ToByte(i >> 8);
                sendCommand[3] = Convert.ToByte(i & 0xFF);

                if (!this.usbConnection.WriteUsbEp02Buffer(sendCommand))
                {
                    return false;
                }

                // Polls up to 10 times, 200 ms apart, for a first byte of 0x40. A failed read, or
                // no 0x40 within the polls, aborts the transfer.
                readCommand[0] = 0x00;
                for (i = 0; i < 10; i++)
                {
                    Thread.Sleep(200);
                    if (!this.usbConnection.ReadUsbEp02Buffer(out readCommand, readCommand.Length))
                    {
                        return false;
                    }

                    if (readCommand[0] == Communication.FLASH_READY)
                    {
                        break;
                    }
                }

                // i reaches 10 only when no poll hit the break.
                if (i >= 10)
                {
                    return false;
                }

                // The endpoint reset after each acknowledged chunk comes before the next write; a
                // failed reset aborts the transfer.
                if (!this.usbConnection.SendUsbCommand(Communication.RESET_ENDPT_IN))
                {
                    return false;
                }
                // Clears the payload so a short last chunk carries no bytes left from the chunk
                // before it; header bytes 0 to 5 are kept.
                Array.Clear(sendCommand, 6, sendCommand.Length - 6);

                msg.pgBarMB.Value += 1;
            }

            // The final frame reuses the buffer: cleared payload, the last chunk's length still in
            // bytes 2 and 3, and END_OF_WRITE in byte 5. No answer is awaited for it.
            sendCommand[5] = Communication.END_OF_WRITE;
            if (!this.usbConnection.WriteUsbEp02Buffer(sendCommand))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Método para apagar memória na placa
        /// </summary>
        /// <param name="msg">messagebox(Progress)</param>
        /// <returns></returns>
        private bool EraseFlash(MessageQuateRel msg)
        {
            byte[] reply = new byte[2048];

            int i = 0;

            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Settings.Default.CurrentLanguage);

            msg.pgBarMB.Value = 0;
            msg.Refresh();

            // Desbloqueia comando
            if (this.usbConnection.SendUsbCommand(Communication.RESET_ENDPT_IN))
            {
                msg.pgBarMB.Maximum = 8;
                // Positions 0 to 7 are each sent as the ERASE_FLASH argument and each counts as
                // one progress step. Each position is polled up to 10 times, 500 ms apart, so one
                // position can take about 5 s before the erase fails.
                for (int pos = 0; pos < 8; pos++)
                {
                    if (!this.usbConnection.SendUsbCommand(Communication.ERASE_FLASH, Convert.ToByte(pos)))
                    {
                        return false;
                    }

                    reply[0] = 0x00;
                    for (i = 0; i < 10; i++)
                    {
                        Thread.Sleep(500);
                        if (!this.usbConnection.ReadUsbEp02Buffer(out reply, reply.Length))
                        {
                            return false;
                        }
                        // Any of these three first-byte codes finishes this position; any other
                        // byte keeps the polling going.
                        if (reply[0] == Communication.ERASED_FLASH || reply[0] == Communication.ERASED_SECTOR || reply[0] == 0x0C)
                        {
                            Debug.WriteLine("Apagou a memória flash na tentativa: {0}", pos);
                            break;
                        }
                        Debug.WriteLine("{0}", pos);
                    }

                    // i reaches 10 only when no poll matched, which fails the whole erase.
                    if (i >= 10)
                    {
                        return false;
                    }

                    if (!this.usbConnection.SendUsbCommand(Communication.RESET_ENDPT_IN))
                    {
                        return false;
                    }
                    msg.pgBarMB.Value += 1;
                }
            }
            else
            {
                return false;
            }
            
            // Leaves the bar full at the end of the erase.
            msg.pgBarMB.Value = 8;

            return true;
        }

        /// <summary>
        /// Método que desativa o cartão de memória interno na placa
        /// </summary>
        /// <returns></returns>
        private bool EraseMemoryCard()
        {
            // Sets this worker thread's UI culture from the saved language, so
            // Strings.EraseMemoryCardPb is read in that language.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Settings.Default.CurrentLanguage);
            
            MessageQuateRel msg = new MessageQuateRel(MessageButtons.Nothing, String.Empty, MessageText.ProgressBar);
            msg.label.Location = new System.Drawing.Point(25, 65);
            msg.label.MaximumSize = new System.Drawing.Size(600, 40);
            msg.label.Font = new System.Drawing.Font(msg.label.Font.FontFamily, 9, System.Drawing.FontStyle.Regular);
            msg.pgBarMB.Value = 0;
            msg.label.Text = Strings.EraseMemoryCardPb;
            // 1440 is the planned number of passes; the loop below can run up to 1584, and past
            // 1440 the maximum grows so the value never exceeds it.
            msg.pgBarMB.Maximum = 1440;
            msg.pgBarMB.Visible = true;
            msg.Refresh();

            byte[] receivedData = new byte[2048];

            // Envia comando de desligar o cartao de memoria
            if (!this.usbConnection.SendUsbCommand(Communication.ERASE_SD_CARD, 0x03))
            {
                msg.Close();
                return false;
            }

            //Foi aumentado o número de iterações para a maior parte da barra ser relativa ao tempo que o aparelho demora para formatar o SD verdadeiro
            for (int i = 0; (receivedData[4] != Communication.SD_CARD_ERASED) && i < 1584; i++)
            {
                // Each pass resends the command, waits 25 ms, reads with a 25 ms limit, checks the
                // header, steps the bar and waits 100 ms, so a pass takes at least 125 ms and 1584
                // passes at least about 198 s. The loop stops once byte 4 of a reply equals
                // SD_CARD_ERASED.
                if (!this.usbConnection.SendUsbCommand(Communication.ERASE_SD_CARD))
                {
                    msg.Close();
                    return false;
                }

                Thread.Sleep(25);
                if (!this.usbConnection.GetBufferUSB(out receivedData, receivedData.Length, 25))
                {
                    msg.Close();
                    return false;
                }

                // A reply whose first byte is not the header ends the erase as failed instead of
                // being polled again.
                if (receivedData[0] != Communication.HEADER)
                {
                    msg.Close();
                    return false;
                }

                // From pass 1440 on, the maximum grows by one with each step, so the bar stays
                // nearly full without overflowing.
                if (i >= 1440)
                {
                    msg.pgBarMB.Maximum = msg.pgBarMB.Maximum + 1;
                    msg.Refresh();
                }
                msg.pgBarMB.Value += 1;
                msg.Refresh();

                Thread.Sleep(100);
            }

            msg.Close();
            // Without 0x11 at index 4 within the polls, the card was not erased.
            return receivedData[4] == Communication.SD_CARD_ERASED;
        }

        /// <summary>
        /// Lê um arquivo e devolve com os bytes convertidos e na ordem certa
        /// </summary>
        /// <param name="filePath">Directório do arquivo desejado</param>
        /// <returns></returns>
        private Queue<byte> FormatFileToSend(string filePath)
        {
            // FileShare.ReadWrite lets the file open even while another process has it open for
            // writing.
            BinaryReader bReader = new BinaryReader(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

            Queue<byte> listTmp = new Queue<byte>();
            
            bool highDigitRead = false;
            // The whole file is read as characters at once, asking for as many characters as the
            // stream has bytes.
            char[] buffer = bReader.ReadChars(Convert.ToInt32(bReader.BaseStream.Length));
            string highDigit = string.Empty;

            // Pode acontecer de ser somente um arquivo "bootloader".
            for (int i = 0; i < buffer.Length; i++)
            {
                // Only digits and uppercase A to F are kept; colons, spaces, line breaks and
                // lowercase letters are skipped, and every kept digit becomes data, record fields
                // included. Kept digits pair up high digit first: ":10 0A" gives 0x10 and 0x0A,
                // and a lone last digit is dropped.
                if ((buffer[i] >= '0' && buffer[i] <= '9') || (buffer[i] >= 'A' && buffer[i] <= 'F'))
                {
                    if (buffer[i] != '\n' && buffer[i] != 0x3)
                    {
                        if (highDigitRead)
                        {
                            listTmp.Enqueue(byte.Parse(highDigit + (Convert.ToString(buffer[i])), System.Globalization.NumberStyles.HexNumber));
                        }
                        else
                        {
                            highDigit = Convert.ToString(buffer[i]);
                        }
                        highDigitRead = !highDigitRead;
                    }
                }
            }
            bReader.Close();
            bReader.Dispose();
            return listTmp;
        }

        #endregion Métodos

        #region Eventos

        /// <summary>
        /// Trata o evento de click dos botões da tela
        /// </summary>
        /// <param name="sender">Objeto que originou o evento</param>
        /// <param name="e">Evento desejado</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons share this handler and are told apart by name.
            if (((Button)sender).Name.Equals(this.btnUpdate.Name))
            {
                var fileDialog = new Microsoft.Win32.OpenFileDialog();
                fileDialog.DefaultExt = FileExtensions.Out;
                fileDialog.Filter = "(*.out)|*.out";

                var result = fileDialog.ShowDialog();

                if (result == true)
                {
                    // The path must contain .out and no update may be running; the path reaches
                    // Update_DoWork as e.Argument.
                    if (fileDialog.FileName.Contains(FileExtensions.Out) && !this.bwUpdateDevice.IsBusy)
                    {
                        this.bwUpdateDevice.RunWorkerAsync(fileDialog.FileName);
                    }
                }
            }
            else if (((Button)sender).Name.Equals(this.btnErase.Name) && !this.bwEraseMemoryCard.IsBusy)
            {
                // Ignored while an erase is already running.
                this.bwEraseMemoryCard.RunWorkerAsync();
            }
        }
        
        /// <summary>
        /// Evento para mostrar display de processamento junto com label pós-processamento
        /// </summary>
        private void Erase_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Settings.Default.CurrentLanguage);
            
            // Desativa a janela principal
            this.Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.IsEnabled = false));
            
            MessageQuateRel message = new MessageQuateRel(MessageButtons.YesNo, String.Empty, MessageText.EraseCard);
            // Any answer other than Yes skips straight to re-enabling the window.
            if (message.Result == DialogResult.Yes)
            {
                if (this.usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
                {
                    // Waits one second after opening before the erase starts.
                    System.Threading.Thread.Sleep(1000);
                    if (this.EraseMemoryCard())
                    {
                        message = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.ErasingSdCardSuccess);
                        message.Refresh();
                        // On success, a second notice follows the success message.
                        message = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.TOCardiomax);
                        message.Refresh();
                    }
                    else
                    {
                        message = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.ErasingSdCardFail);
                        message.Refresh();

                        // Abertura do QuateRel novamente
                        Process.Start(new ProcessStartInfo()
                        {
                            Arguments = "/C choice /C Y /N /D Y /T 1 & START \"\" \"" + Assembly.GetEntryAssembly().Location + "\"",
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            FileName = "cmd.exe"
                        });
                        // After a failure, a hidden cmd waits one second through choice and then
                        // starts the entry assembly again, while this process is killed at once,
                        // so the lines below are not reached on this path.
                        Process.GetCurrentProcess().Kill();
                    }

                    // Reached after a successful erase.
                    this.usbConnection.CloseConnection();
                }
                else
                {
                    message = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.CommunicationFail);
                    message.Refresh();
                }
            }

            // Reativa a janela principal
            this.Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.IsEnabled = true));
        }

        /// <summary>
        /// Evento para mostrar display de processamento junto com label pós-processamento
        /// </summary>
        private void Update_DoWork(object sender, DoWorkEventArgs e)
        {            
            // Sets the worker thread's UI culture so the Strings texts shown below follow the
            // saved language.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Settings.Default.CurrentLanguage);
            
            // disable the app
            this.Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.IsEnabled = false));
            
            if (this.usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
            {
                // One progress dialog is reused across the bootloader, erase and firmware stages;
                // each failure closes it and shows a result message instead.
                MessageQuateRel msg = new MessageQuateRel(MessageButtons.Nothing, String.Empty, MessageText.ProgressBar);
                msg.label.Location = new System.Drawing.Point(25, 65);
                msg.label.MaximumSize = new System.Drawing.Size(600, 40);
                msg.label.Font = new System.Drawing.Font(msg.label.Font.FontFamily, 9, System.Drawing.FontStyle.Regular);
                msg.Refresh();

                // Envia o bootloader pelo controlador ou pelo pacote HID
                if (this.SendBootLoader(string.Format(IsisBootloaderPathFormat, Operation.ExecutableFolder)))
                {
                    msg.label.Text = Strings.SendingBootloaderSuccess;
                    msg.Refresh();
                    
                    // Closed after the bootloader and opened again after the pause; the rest of
                    // the update uses the new connection.
                    this.usbConnection.CloseConnection();

                    Thread.Sleep(500); // Necessário para conseguir destrancar o dispositivo
                    if (this.usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
                    {
                        msg.label.Text = Strings.ErasingMemory;
                        msg.Refresh();
                        
                        if (this.EraseFlash(msg))
                        {
                            msg.Refresh();
                            Thread.Sleep(500);
                            
                            // Writing to the root of C: needs administrator rights; a conversion
                            // that throws fails like one that gives no output.
                            bool converted;
                            try
                            {
                                // e.Argument is the .out path that Button_Click passed to
                                // RunWorkerAsync.
                                converted = this.ConvertFileToHEX(e.Argument.ToString());
                            }
                            catch (Exception)
                            {
                                converted = false;
                            }

                            if (converted)
                            {
                                // Pauses one second between conversion and the firmware transfer.
                                Thread.Sleep(1000);

                                // This is the output path that ConvertFileToHEX used.
                                if (this.SendFirmware(this.flashHexPath, msg))
                                {
                                    msg.Close();
                                    
                                    msg = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.SendingFirmwareSuccess);
                                    msg.Refresh();
                                }
                                else
                                {
                                    msg.Close();
                                    msg = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.SendingFirmwareFail);
                                    msg.Refresh();
                                }                                
                            }
                            else
                            {
                                msg.Close();
                                msg = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.SendingFirmwareFail);
                                msg.Refresh();
                            }
                        }
                        else
                        {
                            msg.Close();

                            msg = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.ErasingMemoryFail);
                            msg.Refresh();
                        }                        
                    }
                    else
                    {
                        msg.Close();
                        msg = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.CommunicationFail);
                        msg.Refresh();
                    }
                }
                else
                {
                    msg.Close();
                    msg = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.SendingBootloaderFail);
                    msg.Refresh();
                    msg.Dispose();
                }

                // Closed on every branch once the first open succeeded, including after a failed
                // reopen.
                this.usbConnection.CloseConnection();
            }
            else
            {
                MessageQuateRel msg = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.CommunicationFail);
                msg.Refresh();
            }

            // enable the app
            this.Dispatcher.BeginInvoke(new Action(() => Application.Current.MainWindow.IsEnabled = true));
        }

        /// <summary>
        /// Clears the status and hides the bar, then stops the timer, so each start yields one
        /// tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.pbProgress.Visibility = Visibility.Collapsed;
            this.tbStatus.Text = String.Empty;
            this.timer.Stop();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Checks this control's own Visibility rather than e.NewValue, so only collapsing this
            // control resets the status, progress and timer.
            if (this.Visibility == Visibility.Collapsed)
            {
                this.tbStatus.Text = String.Empty;
                this.pbProgress.Value = 0;
                this.pbProgress.Visibility = Visibility.Collapsed;
                this.timer.Stop();
            }
        }
        #endregion Eventos

        /// <summary>
        /// Dims a button to 70% opacity on hover; Button_MouseLeave restores it.
        /// </summary>
        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((Button)sender).Opacity = 0.7;
        }

        private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((Button)sender).Opacity = 1;
        }
    }
}
