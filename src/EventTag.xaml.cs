/*
 * User control that shows a line of text; InfoText reads and writes the information element's Text
 * directly and keeps no copy of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuateRel
{
    /// <summary>
    /// Interaction logic for EventTag.xaml
    /// </summary>
    public partial class EventTag : UserControl
    {
        public EventTag()
        {
            InitializeComponent();
        }

        public string InfoText
        {
            get { return this.information.Text; }
            set { this.information.Text = value; }
        }
    }
}
