/*
 * Reads the three-shock energy sequence stored in the device and sends a new one, each over its
 * own USB connection opened with the Isis vendor and product IDs. SendRequisition writes a 5-byte
 * request, fits the energy choices in shockScale to the capacity the reply reports, and shows the
 * three stored energies. SendShock packs the three combo box selections into a 14-byte frame and
 * reports the outcome in a message box. Both methods close the connection on every path once it
 * has opened.
 */
using LibUsbDotNet.Main;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using QuateRel.Resources;


namespace QuateRel
{
    /// <summary>
    /// Interaction logic for Shocks.xaml
    /// </summary>
    public partial class Shocks : UserControl
    {
        #region Declarações

        /// <summary>
        /// Shared by both methods; each opens it at the start of an exchange and closes it before
        /// returning.
        /// </summary>
        private Communication usbConnection = new Communication();

        /// <summary>
        /// Coleção de títulos para dropbox em técnico
        /// </summary>
        private ObservableCollection<string> shockScale = new ObservableCollection<string>() { "120J", "150J", "200J" };

        #endregion Declarações

        /// <summary>
        /// Labels are filled from the Strings resources, so they follow the current UI culture; the
        /// caller chooses the initial visibility.
        /// </summary>
        public Shocks(Visibility visibility)
        {
            this.InitializeComponent();

            this.titleShock.Text = Strings.TitlePgShock;
            this.textCbFst.Text = Strings.FstShock;
            this.textCbSnd.Text = Strings.SndShock;
            this.textCbTrd.Text = Strings.TrdShock;
            this.txtBtnSend.Text = Strings.SendShock;
            this.textPassShock.Text = Strings.ShockSequence;

            this.Visibility = visibility;
        }

        #region Propriedades

        public SelectedDevice Device { get; set; }

        #endregion Propriedades

		/// <summary>
		/// Returns the field itself, so any holder of this collection sees the entries
		/// SendRequisition adds or removes. Each entry is parsed there as a number after removing
		/// J, so entries must keep that form.
		/// </summary>
		public ObservableCollection<string> ShockScale
        {
            get { return this.shockScale; }
        }
		
        /// <summary>
        /// Método que abre conecção com o aparelho e de acordo com sua capacidade
        /// inseri dados no shockScale list para exibir em combobox
        /// </summary>
        /// <returns></returns>
        public bool SendRequisition()
        {
            //Montando protocolo
            byte[] readCommand = new byte[5];
            Array.Clear(readCommand, 0, readCommand.Length);

            // Indexes 1, 2 and 2 are preselected before any exchange, so they are set even when
            // the request then fails.
            ComboBoxFst.SelectedIndex = 1;
            ComboBoxSnd.SelectedIndex = 2;
            ComboBoxTrd.SelectedIndex = 2;

            // Only byte 0 and byte 4 carry values; the other three bytes stay zero.
            readCommand[0] = Communication.HEADER;
            readCommand[4] = Communication.REQUEST_SHOCK;

            if (this.usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
            {
                if (!this.usbConnection.WriteUsbEp02Buffer(readCommand))
                {
                    this.usbConnection.CloseConnection();
                    return false;
                }

                byte[] responseCommand = this.usbConnection.ProccessAnswerIon(Communication.VALUE_SHOCK_360, Communication.VALUE_SHOCK_200, 10);
                    
                // A zero first byte counts as no reply: the connection is closed and false is
                // returned without touching the energy fields.
                if (responseCommand[0] == 0)
                {
                    this.usbConnection.CloseConnection();
                    return false;
                }

                //Adicionando ou removendo 250, 300 e 360 J de acordo com a capacidade da placa
                if (responseCommand[6] == Communication.VALUE_SHOCK_360)
                {
                    // Byte 6 selects the capacity. The higher energies are added only when no
                    // entry above 200 J exists yet, so repeated calls add them once.
                    List<string> list = this.shockScale.ToList<string>();

                    if (list.Where<string>(x => int.Parse(x.Replace("J", "")) > 200).Count() == 0)
                    {
                        this.shockScale.Add("250J");
                        this.shockScale.Add("300J");
                        this.shockScale.Add("360J");
                    }
                }
                else if (responseCommand[6] == Communication.VALUE_SHOCK_200)
                {
                    // With the lower capacity code, the higher energies are removed if any is
                    // present. Any other code in byte 6 leaves the list as it is.
                    List<string> list = this.shockScale.ToList<string>();

                    if (list.Where<string>(x => int.Parse(x.Replace("J", "")) > 200).Count() > 0)
                    {
                        this.shockScale.Remove("250J");
                        this.shockScale.Remove("300J");
                        this.shockScale.Remove("360J");
                    }
                }


                // Each energy is a 16-bit value with the low byte first: bytes 9 and 8 holding
                // 0x00 and 0xC8 give 200, shown as 200J.
                int fstShock = (responseCommand[9] << 8) & 0xFF00 | responseCommand[8] & 0xFF;
                int sndShock = (responseCommand[11] << 8) & 0xFF00 | responseCommand[10] & 0xFF;
                int trdShock = (responseCommand[13] << 8) & 0xFF00 | responseCommand[12] & 0xFF;

                this.txtBoxFstShock.Text = fstShock.ToString() + "J";
                this.txtBoxSndShock.Text = sndShock.ToString() + "J";
                this.txtBoxTrdShock.Text = trdShock.ToString() + "J";

                this.usbConnection.CloseConnection();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Método para envio dos comandos de choque.
        /// </summary>
        public void SendShock()
        {
            //Montando protocolo
            byte[] sendCommand = new byte[14];
            Array.Clear(sendCommand, 0, sendCommand.Length);

            byte[] shock = new byte[2];

            // Frame layout: byte 0 header, byte 4 command, bytes 6 to 11 the three energies, all
            // other bytes zero.
            sendCommand[0] = Communication.HEADER;
            sendCommand[4] = Communication.SEND_SHOCK;

            // J is removed and the rest parsed as a short; BitConverter uses the machine byte
            // order, so on little-endian hardware 200J gives 0xC8 then 0x00. Each box needs a
            // selected item here.
            shock = BitConverter.GetBytes(short.Parse((ComboBoxFst.SelectedItem.ToString()).Replace("J", "")));
            sendCommand[6] = shock[0];
            sendCommand[7] = shock[1];

            shock = BitConverter.GetBytes(short.Parse((ComboBoxSnd.SelectedItem.ToString()).Replace("J", "")));
            sendCommand[8] = shock[0];
            sendCommand[9] = shock[1];

            shock = BitConverter.GetBytes(short.Parse((ComboBoxTrd.SelectedItem.ToString()).Replace("J", "")));
            sendCommand[10] = shock[0];
            sendCommand[11] = shock[1];

            //Conectando e enviando
            if (this.usbConnection.OpenConnection(IsisChipInfo.ProductID, IsisChipInfo.VendorID))
            {
                // A failed write reports failure without waiting for an answer.
                if (!this.usbConnection.WriteUsbEp02Buffer(sendCommand))
                {
                    var message = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.ShocksFail);
                    message.Refresh();
                }

                // After a sent frame, success is reported only when ProccessAnswer(0x0B, 10)
                // returns true.
                else if (!this.usbConnection.ProccessAnswer(0x0B, 10))
                {
                    var message = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.ShocksFail);
                    message.Refresh();
                }
                else
                {
                    var message = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.ShocksSuccess);
                    message.Refresh();
                }
                
                // Closed after any of the three outcomes; when opening fails, only the
                // communication failure message is shown.
                this.usbConnection.CloseConnection();
            }
            else
            {
                var message = new MessageQuateRel(MessageButtons.OK, String.Empty, MessageText.CommunicationFail);
                message.Refresh();
            }
        }
        
        /// <summary>
        /// Dims a button to 70% opacity while the pointer is over it; Button_MouseLeave restores
        /// full opacity.
        /// </summary>
        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((Button)sender).Opacity = 0.7;
        }

        private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((Button)sender).Opacity = 1;
        }
        
        /// <summary>
        /// Sends the current selections as they are; SendRequisition is not called first.
        /// </summary>
        private void btnSendShock_Click(object sender, RoutedEventArgs e)
        {
            this.SendShock();
        }
    }
}
