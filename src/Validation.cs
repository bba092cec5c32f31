/*
 * Handles a password prompt with two panels: one checks an entered password, the other replaces
 * the stored one. Both panels read a single length-prefixed string from a file named db beside the
 * executable and split it at the first '/' into a key part and a password part. A check sets IsOK
 * and then ClickButton, whose setter raises ButtonClicked so the host can read IsOK. Closing the
 * control raises the same event through ClickButtonClose. Changing the password rewrites the file
 * as key/newPassword and keeps the first part unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuateRel
{
    /// <summary>
    /// Lógica interna para Validation.xaml
    /// </summary>
    public partial class Validation : UserControl
    {
        bool clickButton;
        /// <summary>
        /// Only ValidatePassword sets this to true; the host reads it through IsOK after
        /// ButtonClicked fires.
        /// </summary>
        bool isOK;
        private string passwordUser = string.Empty;
        private string newPassword = string.Empty;
        private string oldPassword = string.Empty;
        bool clickButtonClose;

        /// <summary>
        /// Setting true raises ButtonClicked every time, even when the value was already true;
        /// setting false raises nothing.
        /// </summary>
        public bool ClickButton {
            get { return clickButton; }
            set {
                clickButton = value;
                if (value) {
                    Changed();
                }
            }
        }
        
        public bool IsOK {
            get { return isOK; }
        }

        public bool ClickButtonClose {
            get { return clickButtonClose; }
            set {
                clickButtonClose = value;
                if(value)
                {
                    Changed();
                }
            }
        }

        public Validation()
        {
            InitializeComponent();

            // Assigning false through the setter raises no event, so construction stays silent.
            ClickButton = false;
            clickButtonClose = false;
            isOK = false;
        }

        private void ValidatePassword(string passwordUser)
        {
            string [] passwordStructure = new string [2];
            string password = GetPassword();
            // Limiting the split to two pieces keeps any later '/' inside the password part; a
            // stored "k/ab/c" gives the parts "k" and "ab/c".
            passwordStructure = password.Split(new[] { '/' }, 2);
           
            // The entered text must exactly equal the part after the first '/', with case
            // counting.
            if (passwordUser != passwordStructure[1])
            {
                isOK = false;
                // isOK is assigned before ClickButton so that a ButtonClicked handler sees the
                // result of this attempt.
                ClickButton = true;
                msgWrongPassword.Visibility = Visibility.Visible;
            }
                
            else
            {
                isOK = true;
                ClickButton = true;
            }
        }

        private void ChangePassword(string oldPassword, string newPassword)
        {
            // Every message is hidden first so that only the one for this attempt shows.
            msgWrongOldPassword.Visibility = Visibility.Hidden;
            msgWrongNewPasswordSpace.Visibility = Visibility.Hidden;
            msgPasswordChangeSuccessfully.Visibility = Visibility.Hidden;
            msgWrongNewPassword6Chars.Visibility = Visibility.Hidden;

            string[] passwordStructure = new string [2];
            string password = GetPassword();
            passwordStructure = password.Split(new[] { '/' }, 2);

            // The old password is accepted if it equals either the key part or the password part.
            if (oldPassword != passwordStructure[0] && oldPassword != passwordStructure[1])
            {
                msgWrongOldPassword.Visibility = Visibility.Visible;
                return;
            }
            // The checks run in order, and the first failure shows its message and stops; "ab c"
            // is only 4 characters, so it reports the length error and never reaches the space
            // check.
            if(!Requirement6chars(newPassword))
            {
                msgWrongNewPassword6Chars.Visibility = Visibility.Visible;
                return;
            }
            if(!RequirementWithoutSpace(newPassword))
            {
                msgWrongNewPasswordSpace.Visibility = Visibility.Visible;
                return;
            }
            // When the write fails, ModifyPassword has already shown the exception text, so the
            // success message is skipped.
            if (!ModifyPassword(newPassword, passwordStructure[0]))
                return;
            msgPasswordChangeSuccessfully.Visibility = Visibility.Visible;
        }
        
        private bool Requirement6chars(string password)
        {
            // Count() counts characters, so "abcde" gives 5 and fails while "abcdef" passes.
            if(password.Count() < 6)
                return false;
            return true;
        }

        private bool RequirementWithoutSpace(string password)
        {
            if (password.Contains(" "))
                return false;
            return true;
        }

        private string GetPassword()
        {
            string password;
            string path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\db";
            FileStream file = new FileStream(path, FileMode.Open);
            BinaryReader br = new BinaryReader(file);
            // ReadString expects the length-prefixed form that BinaryWriter.Write(string) produces
            // in ModifyPassword.
            password = br.ReadString();
            br.Close();
            file.Close();
            return password;
        }

        private bool ModifyPassword(string password, string key)
        {
            try
            {
                string path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\db";
                // FileMode.Create truncates an existing file, so the whole old content is
                // replaced.
                FileStream filePassword = new FileStream(path, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(filePassword);
                // Writing the key first, then '/', keeps the layout that the split in GetPassword
                // relies on.
                bw.Write(key + "/" + password);
                bw.Close();
                filePassword.Close();
            }catch (Exception ex)
            {
                new MessageQuateRel(MessageButtons.OK, ex.Message, MessageText.Exception);
                return false;
            }
            return true;
        }
        
        public event EventHandler ButtonClicked;
        /// <summary>
        /// Raises ButtonClicked only when a handler is attached; both property setters call it when
        /// set to true.
        /// </summary>
        public void Changed()
        {
            if (ButtonClicked != null)
            {
                ButtonClicked(this, EventArgs.Empty);
            }
        }

        private void btnValidar_Click(object sender, RoutedEventArgs e)
        {
            passwordUser = txtBoxSenha.Text;
            ValidatePassword(passwordUser);
        }

        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the change panel and clears every message and the validation text so
            // nothing from the earlier attempt remains.
            canvasValidacao.Visibility = Visibility.Hidden;
            canvasAlteracao.Visibility = Visibility.Visible;
            btnBack.Visibility = Visibility.Visible;

            msgPasswordChangeSuccessfully.Visibility = Visibility.Hidden;
            msgWrongNewPassword6Chars.Visibility = Visibility.Hidden;
            msgWrongNewPasswordSpace.Visibility = Visibility.Hidden;
            msgWrongOldPassword.Visibility = Visibility.Hidden;
            msgWrongPassword.Visibility = Visibility.Hidden;

            txtBoxSenha.Text = string.Empty;
        }

        private void btnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            oldPassword = txtBoxAntigaSenha.Text;
            newPassword = txtBoxSenhaNova.Text;

            ChangePassword(oldPassword, newPassword);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // One handler serves both buttons, and the buttons are told apart by Name.
            if (button.Name.Equals(btnClose.Name))
            {
                // ClickButtonClose is set first so that its event fires; the following ClickButton
                // = false raises nothing.
                ClickButtonClose = true;
                ClickButton = false;
                Visibility = Visibility.Hidden;
            }
            else if (button.Name.Equals(btnBack.Name))
            {
                // Going back restores the validation panel and clears the change inputs and their
                // error messages.
                canvasAlteracao.Visibility = Visibility.Hidden;
                canvasValidacao.Visibility = Visibility.Visible;
                btnBack.Visibility = Visibility.Hidden;

                txtBoxAntigaSenha.Text = string.Empty;
                txtBoxSenhaNova.Text = string.Empty;

                msgWrongOldPassword.Visibility = Visibility.Hidden;
                msgWrongNewPasswordSpace.Visibility = Visibility.Hidden;
                msgWrongNewPassword6Chars.Visibility = Visibility.Hidden;
            }
        }

        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Button button = (Button)sender;
            // Only the close button has a hover effect: its image dims to 0.7 here, and MouseLeave
            // restores it to 1.
            if (button.Name.Equals(btnClose.Name))
            {
                imgClose.Opacity = 0.7;
            }
        }

        private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Button button = (Button)sender;
            if (button.Name.Equals(btnClose.Name))
            {
                imgClose.Opacity = 1;
            }
        }
    }
}
