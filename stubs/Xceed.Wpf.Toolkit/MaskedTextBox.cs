// Stand-in for the MaskedTextBox of the Extended WPF Toolkit package, which no registry here
// serves: a TextBox whose Mask lets through only what it allows, as Adjusts.xaml uses it. The
// mask work is done by System.ComponentModel.MaskedTextProvider.
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class MaskedTextBox : TextBox
    {
        public string Mask { get; set; }

        /// <summary>
        /// The typed text goes in only when the mask takes it; the box then shows it with the
        /// mask's literals, so "0730" under "00:00" reads "07:30".
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            if (string.IsNullOrEmpty(this.Mask))
                return;

            e.Handled = true;
            string proposed = this.Text.Remove(this.SelectionStart, this.SelectionLength).Insert(this.SelectionStart, e.Text);
            MaskedTextProvider provider = new MaskedTextProvider(this.Mask);
            if (provider.Set(proposed))
            {
                this.Text = provider.ToString(false, true, 0, provider.LastAssignedPosition + 1);
                this.SelectionStart = this.Text.Length;
            }
        }
    }
}
