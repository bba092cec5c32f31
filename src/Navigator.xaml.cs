using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Resources;
using System.Media;

namespace QuateRel
{
    /// <summary>
    /// Window resolves to QuateRel.Window, the NavigationWindow declared in navigator.xaml.
    /// </summary>
    public class Navigator : Window
    {
        public Navigator()
        {
            this.InitializeComponent();
        }
    }
}
