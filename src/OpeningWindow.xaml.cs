/*
 * Startup page that sets the UI language from saved settings, shows the product version in the
 * logo tooltip and the page title, and lets the user pick a device. Each button click is matched
 * by name against the named buttons. A device choice is written to the static Device members of
 * MainWindow and Technician before navigating to MainWindow.xaml, so they are set before that page
 * loads. The page also minimizes, closes and drags its hosting NavigationWindow.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Reflection;

namespace QuateRel
{
  /// <summary>
  /// Interaction logic for OpeningWindow.xaml
  /// </summary>
  public partial class OpeningWindow : Page
  {
    public OpeningWindow()
    {
      // The culture is set before InitializeComponent so that localized resources referenced by
      // the XAML load in the saved language.
      Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(QuateRel.Properties.Settings.Default.CurrentLanguage);
      InitializeComponent();

      /////////////////////////////////////////////////////////////////////////
      //- Obtener la versión del archivo ejecutable
      /////////////////////////////////////////////////////////////////////////
      Assembly assembly = Assembly.GetExecutingAssembly();
      FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo( assembly.Location );
      Canvas cLogo = this.logo.Child as Canvas;
      StackPanel sp = cLogo.ToolTip as StackPanel;
      // This relies on the tooltip's fourth child being the version TextBlock; reordering the
      // tooltip's children makes this null and the assignments below throw.
      TextBlock txtVersion = sp.Children[3] as TextBlock;
      if (fileVersionInfo.ProductBuildPart > 0)
      {
          txtVersion.Text = String.Format(Version.MajorRevisionAndBeta, fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart);
          this.WindowTitle = "QuateRel " + String.Format(Version.MajorRevisionAndBeta, fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductBuildPart);
      }
      else
      {
          txtVersion.Text = String.Format(Version.MajorAndRevision, fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductPrivatePart);
          this.WindowTitle = "QuateRel " + String.Format(Version.MajorAndRevision, fileVersionInfo.ProductMajorPart, fileVersionInfo.ProductMinorPart, fileVersionInfo.ProductPrivatePart);
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // A sender whose name matches none of these buttons is ignored.
      if (((Button)sender).Name.Equals(btnIsis.Name))
      {
          MainWindow.Device = SelectedDevice.Isis;
          Technician.Device = SelectedDevice.Isis;
          NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));
      }
      else if (((Button)sender).Name.Equals(btnCardiomax.Name))
      {
          MainWindow.Device = SelectedDevice.CardioMax;
          Technician.Device = SelectedDevice.CardioMax;
          NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));
      }
      else if (((Button)sender).Name.Equals(btnDualmax.Name))
      {
          MainWindow.Device = SelectedDevice.DualMax;
          Technician.Device = SelectedDevice.DualMax;
          NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));
      }
      else if (((Button)sender).Name.Equals(btnIon.Name))
      {
          MainWindow.Device = SelectedDevice.Ion;
          Technician.Device = SelectedDevice.Ion;
          NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));
      }
      else if (((Button)sender).Name.Equals(btnInmax.Name))
      {
          MainWindow.Device = SelectedDevice.InMax;
          Technician.Device = SelectedDevice.InMax;
          NavigationService.Navigate(new Uri("MainWindow.xaml", UriKind.Relative));
      }
      else if (((Button)sender).Name.Equals(btnClose.Name))
      {
          Application.Current.Shutdown();
      }
      else if (((Button)sender).Name.Equals(btnMinimize.Name))
      {
          ((NavigationWindow)LogicalTreeHelper.GetParent(this)).WindowState = WindowState.Minimized;
      }
    }

    /// <summary>
    /// Hover dims the button to 70% opacity, and MouseLeave restores it to full.
    /// </summary>
    private void Button_MouseEnter(object sender, MouseEventArgs e)
    {
        ((Button)sender).Opacity = 0.7;
    }

    private void Button_MouseLeave(object sender, MouseEventArgs e)
    {
        ((Button)sender).Opacity = 1;
    }


    /// <summary>
    /// The cast assumes the page's logical parent is a NavigationWindow. DragMove works here
    /// because the left button is down during this handler.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);
      ((NavigationWindow)LogicalTreeHelper.GetParent(this)).DragMove();
    }
  }
}
