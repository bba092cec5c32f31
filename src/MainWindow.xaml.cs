/*
 * Hosts the main device page: one control per feature screen is created and stacked in
 * centralContent, and only one is visible at a time. The static Device is read when the page is
 * built. It decides the device name in the title, the first screen, which left buttons are enabled
 * and whether the settings screen runs in Isis mode. Button_Click turns a left-button click into
 * viewedScreen and then calls SetControls, which collapses every screen, resets the button
 * highlights and reveals the chosen screen with its bottom toolbar. Bottom-bar clicks go to the
 * screen recorded in viewedScreen, hover handlers dim button icons, and pressing elsewhere drags
 * the hosting window.
 */
using QuateRel.Resources;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace QuateRel
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Page
  {
    /// <summary>
    /// Each value has a case in SetControls and a left button in Button_Click, so a new screen
    /// needs both, plus a control added to centralContent.
    /// </summary>
    private enum Screen { Settings, Languages, Recordings, DeaEvents, OrdinaryEvents, Shocks, Technician };

    /// <summary>
    /// Builds the title from the upper-cased screen name, a dash, then selectedDeviceName.
    /// </summary>
    private const string PageTitleFormat = "{0} - {1}";

    /// <summary>
    /// Static, so one value is shared by every page instance; the field initializers below read it
    /// while the page is being constructed, so it has to be set before this page is created.
    /// </summary>
    public static SelectedDevice Device { get; set; }

    /// <summary>
    /// Remembers the screen last shown; bottom-bar clicks use it to choose which screen receives
    /// Download, Open, Print, Export or SelectAll.
    /// </summary>
    private Screen viewedScreen;
    /// <summary>
    /// Every screen starts collapsed; SetControls alone decides which one becomes visible.
    /// </summary>
    private Adjusts settingsScreen = new Adjusts(Visibility.Collapsed);
    private Languages languagesScreen = new Languages(Visibility.Collapsed);
    private Recordings recordingsScreen = new Recordings(Visibility.Collapsed);
    /// <summary>
    /// The two Events instances differ only in the boolean: true for the DEA events screen, false
    /// for the ordinary events screen. Device is passed here and assigned again in the constructor.
    /// </summary>
    private Events deaEventsScreen = new Events(Visibility.Collapsed, true, Device);
    private Events ordinaryEventsScreen = new Events(Visibility.Collapsed, false, Device);
    private Shocks shocksScreen = new Shocks(Visibility.Collapsed);
    private Technician technicianScreen = new Technician(Visibility.Collapsed);
    /// <summary>
    /// Stays empty when Device matches none of the constructor's switch cases, leaving nothing
    /// after the dash in the title.
    /// </summary>
    string selectedDeviceName = string.Empty;

    public MainWindow()
    {
      InitializeComponent();

      Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
      // Version numbers come from the file version resource of the executing assembly's file on
      // disk.
      FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(myAssembly.Location);

      Canvas canvas = logo.Child as Canvas;
      StackPanel panel = canvas.ToolTip as StackPanel;
      // Depends on the XAML layout: logo's child must be a Canvas whose tooltip is a StackPanel
      // with a TextBlock at index 2, otherwise a cast gives null and the following member access
      // throws.
      TextBlock txtVersion = panel.Children[2] as TextBlock;
      if (myFileVersionInfo.ProductBuildPart > 0)
      {
        txtVersion.Text = string.Format(Version.MajorRevisionAndBeta,
          myFileVersionInfo.ProductMajorPart, myFileVersionInfo.ProductMinorPart, myFileVersionInfo.ProductBuildPart);
      }
      else
      {
        txtVersion.Text = string.Format(Version.MajorAndRevision,
          myFileVersionInfo.ProductMajorPart, myFileVersionInfo.ProductMinorPart, myFileVersionInfo.ProductPrivatePart);
      }

      // The technician screen is left out here; it is only added below outside client mode, so
      // SetControls never touches it in client mode.
      centralContent.Children.Add(settingsScreen);
      centralContent.Children.Add(languagesScreen);
      centralContent.Children.Add(recordingsScreen);
      centralContent.Children.Add(deaEventsScreen);
      centralContent.Children.Add(ordinaryEventsScreen);
      centralContent.Children.Add(shocksScreen);

      // A null, empty or whitespace mode counts as client mode, the same as ClientMode itself.
      if (string.IsNullOrWhiteSpace(Operation.CurrentMode) || Operation.CurrentMode.Equals(Operation.ClientMode))
      {
        btnTechnician.Visibility = Visibility.Collapsed;
        // Row 6 of leftColumn is set to zero height so the collapsed technician button leaves no
        // gap.
        leftColumn.RowDefinitions[6].Height = new GridLength(0);
      }
      else
      {
        centralContent.Children.Add(technicianScreen);
      }

      // Hands the current device to the screens whose content depends on it.
      languagesScreen.Device = Device;
      deaEventsScreen.Device = Device;
      ordinaryEventsScreen.Device = Device;
      // There is no default case: an unlisted value keeps viewedScreen at Settings, the first enum
      // member, and leaves the name empty. Each listed device starts on a screen whose button
      // SetControls enables: Isis and Ion start on Settings, and the others start on Languages.
      switch (Device)
      {
        case SelectedDevice.Isis:
          selectedDeviceName = Strings.Isis;
          viewedScreen = Screen.Settings;
          // Only the Isis device switches the settings screen into its Isis mode.
          settingsScreen.IsisMode();
          break;
        case SelectedDevice.CardioMax:
          selectedDeviceName = Strings.Cardiomax;
          viewedScreen = Screen.Languages;
          break;
        case SelectedDevice.DualMax:
          selectedDeviceName = Strings.Dualmax;
          viewedScreen = Screen.Languages;
          break;
        case SelectedDevice.Ion:
          selectedDeviceName = Strings.Ion;
          viewedScreen = Screen.Settings;
          break;
        case SelectedDevice.InMax:
          selectedDeviceName = Strings.Inmax;
          viewedScreen = Screen.Languages;
          break;
      }

      // Applies the initial layout for the chosen starting screen.
      SetControls(viewedScreen);
    }

    /// <summary>
    /// Resets the whole layout on each call rather than changing it step by step. Every screen is
    /// hidden and every left button is unhighlighted and re-enabled or disabled for the device. The
    /// target screen is then shown, its button is painted red and the title is rebuilt. Last, the
    /// bottom toolbar is fitted to that screen.
    /// </summary>
    private void SetControls(Screen screen)
    {
      //Todos los elementos del centro deben estar ocultos
      foreach (Control control in this.centralContent.Children)
      {
        // The cast in the loop requires every child of centralContent to be a Control.
        control.Visibility = Visibility.Collapsed;
      }

      //Inicializar todos los botones a la izquierda y actualizar sus estados
      btnSettings.Background = Brushes.Transparent;
      // Enablement by device: Settings and Recordings are for Isis and Ion only, DEA events for
      // every device except InMax, ordinary events for DualMax and InMax, and Shocks for Ion only.
      // Languages and Technician are never disabled here.
      btnSettings.IsEnabled = (Device == SelectedDevice.Isis || Device == SelectedDevice.Ion);

      btnLanguages.Background = Brushes.Transparent;

      btnRecordings.Background = Brushes.Transparent;
      btnRecordings.IsEnabled = (Device == SelectedDevice.Isis || Device == SelectedDevice.Ion);

      btnDeaEvents.Background = Brushes.Transparent;
      btnDeaEvents.IsEnabled = (Device != SelectedDevice.InMax);

      btnOrdEvents.Background = Brushes.Transparent;
      btnOrdEvents.IsEnabled = (Device == SelectedDevice.DualMax || Device == SelectedDevice.InMax);

      btnShocks.Background = Brushes.Transparent;
      btnShocks.IsEnabled = (Device == SelectedDevice.Ion);

      btnTechnician.Background = Brushes.Transparent;

      //Hacer visible el control correspondiente
      switch (screen)
      {
        case Screen.Settings:
          // Each visit to Settings hides the validation message and re-enables the update
          // controls, clearing whatever state was left from an earlier visit.
          settingsScreen.validation.Visibility = Visibility.Collapsed;
          settingsScreen.btnUpdate.IsEnabled = true;
          settingsScreen.spButtonsLevel.IsEnabled = true;
          settingsScreen.Visibility = Visibility.Visible;
          btnSettings.Background = Brushes.Red;
          pageTitle.Text = string.Format(PageTitleFormat, Strings.Adjusts.ToUpper(), selectedDeviceName);
          break;
        case Screen.Languages:
          languagesScreen.Visibility = Visibility.Visible;
          btnLanguages.Background = Brushes.Red;
          pageTitle.Text = string.Format(PageTitleFormat, Strings.Languages.ToUpper(), selectedDeviceName);
          break;
        case Screen.Recordings:
          recordingsScreen.Visibility = Visibility.Visible;
          btnRecordings.Background = Brushes.Red;
          pageTitle.Text = string.Format(PageTitleFormat, Strings.Recordings.ToUpper(), selectedDeviceName);
          break;
        case Screen.DeaEvents:
          deaEventsScreen.Visibility = Visibility.Visible;
          btnDeaEvents.Background = Brushes.Red;
          pageTitle.Text = string.Format(PageTitleFormat, Strings.DEA.ToUpper(), selectedDeviceName);
          break;
        case Screen.OrdinaryEvents:
          ordinaryEventsScreen.Visibility = Visibility.Visible;
          btnOrdEvents.Background = Brushes.Red;
          pageTitle.Text = string.Format(PageTitleFormat, Strings.OrdinaryEvents.ToUpper(), selectedDeviceName);
          break;
        case Screen.Shocks:
          shocksScreen.Visibility = Visibility.Visible;
          btnShocks.Background = Brushes.Red;
          pageTitle.Text = string.Format(PageTitleFormat, Strings.Shocks.ToUpper(), selectedDeviceName);
          // A request is sent every time the Shocks screen is shown, not only on the first visit.
          shocksScreen.SendRequisition();
          break;
        case Screen.Technician:
          technicianScreen.Visibility = Visibility.Visible;
          btnTechnician.Background = Brushes.Red;
          pageTitle.Text = string.Format(PageTitleFormat, Strings.Technician.ToUpper(), selectedDeviceName);
          break;
      }

      //Ajuste de la barra de opciones inferior
      if (screen == Screen.DeaEvents || screen == Screen.OrdinaryEvents)
      {
        btnDownload.Visibility = Visibility.Visible;
        btnOpen.Visibility = Visibility.Visible;
        btnPrint.Visibility = Visibility.Visible;
        btnExport.Visibility = Visibility.Visible;
        btnSelectAll.Visibility = Visibility.Visible;
      }
      else
      {
        btnDownload.Visibility = (screen == Screen.Recordings) ? Visibility.Visible : Visibility.Collapsed;
        btnOpen.Visibility = (screen == Screen.Recordings) ? Visibility.Visible : Visibility.Collapsed;
        btnPrint.Visibility = Visibility.Collapsed;
        btnExport.Visibility = Visibility.Collapsed;
        btnSelectAll.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Método que gestiona los clics de los botones
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      //Obtener la ventana principal porque en algunos casos ocurre una excepción
      //al no saber hacia donde navegar
      NavigationWindow window = (System.Windows.Navigation.NavigationWindow)System.Windows.LogicalTreeHelper.GetParent(this);

      // Senders are told apart by Name, so each button wired to this handler needs a distinct
      // name. The left-button branches only record the target screen; the layout is applied at the
      // end of the method.
      if (((Button)sender).Name.Equals(this.btnSettings.Name))
      {
        this.viewedScreen = Screen.Settings;
      }
      else if (((Button)sender).Name.Equals(this.btnLanguages.Name))
      {
        this.viewedScreen = Screen.Languages;
      }
      else if (((Button)sender).Name.Equals(this.btnRecordings.Name))
      {
        this.viewedScreen = Screen.Recordings;
      }
      else if (((Button)sender).Name.Equals(this.btnDeaEvents.Name))
      {
        this.viewedScreen = Screen.DeaEvents;
      }
      else if (((Button)sender).Name.Equals(this.btnOrdEvents.Name))
      {
        this.viewedScreen = Screen.OrdinaryEvents;
      }
      else if (((Button)sender).Name.Equals(this.btnShocks.Name))
      {
        this.viewedScreen = Screen.Shocks;
      }
      else if (((Button)sender).Name.Equals(this.btnTechnician.Name))
      {
        this.viewedScreen = Screen.Technician;
      }
      //Bottom buttons:
      else if (((Button)sender).Name.Equals(this.btnDownload.Name))
      {
        // Screens without a case ignore the click; SetControls shows Download only on these three
        // screens.
        switch (viewedScreen)
        {
          case Screen.Recordings:
            recordingsScreen.Download();
            break;
          case Screen.DeaEvents:
            deaEventsScreen.Download();
            break;
          case Screen.OrdinaryEvents:
            ordinaryEventsScreen.Download();
            break;
        }
      }
      else if (((Button)sender).Name.Equals(this.btnOpen.Name))
      {
        switch (viewedScreen)
        {
          case Screen.DeaEvents:
            deaEventsScreen.Open();
            // After an events screen opens, the load indicator is hidden; the Recordings branch
            // leaves it as it is.
            load.Visibility = Visibility.Hidden;
            break;
          case Screen.OrdinaryEvents:
            ordinaryEventsScreen.Open();
            load.Visibility = Visibility.Hidden;
            break;
          case Screen.Recordings:
            recordingsScreen.Open();
            break;
        }
      }
      else if (((Button)sender).Name.Equals(this.btnPrint.Name))
      {
        switch (viewedScreen)
        {
          case Screen.DeaEvents:
            deaEventsScreen.Print();
            break;
          case Screen.OrdinaryEvents:
            ordinaryEventsScreen.Print();
            break;
        }
      }
      else if (((Button)sender).Name.Equals(this.btnExport.Name))
      {
        switch (viewedScreen)
        {
          case Screen.DeaEvents:
            deaEventsScreen.Export();
            break;
          case Screen.OrdinaryEvents:
            ordinaryEventsScreen.Export();
            break;
        }
      }
      else if (((Button)sender).Name.Equals(this.btnSelectAll.Name))
      {
        switch (viewedScreen)
        {
          case Screen.DeaEvents:
            deaEventsScreen.SelectAll();
            break;
          case Screen.OrdinaryEvents:
            ordinaryEventsScreen.SelectAll();
            break;
        }
      }
      //EndBottomButtons
      else if (((Button)sender).Name.Equals(this.btnBack.Name))
      {
        // Returns to the opening page through this page's navigation service.
        NavigationService.Navigate(new Uri("OpeningWindow.xaml", UriKind.Relative));
      }
      else if (((Button)sender).Name.Equals(this.btnClose.Name))
      {
        // Ends the whole application, not just this page.
        Application.Current.Shutdown();
      }
      else if (((Button)sender).Name.Equals(this.btnMinimize.Name))
      {
        // Uses the window fetched at the top of the method, since a Page has no WindowState of its
        // own.
        window.WindowState = WindowState.Minimized;
      }

      //Establecer controles si se trata de uno de los botones de la barra izquierda
      if (this.leftColumn.Children.Contains((Button)sender))
      {
        // Only a sender that is a direct child of leftColumn triggers a relayout; any other button
        // leaves the visible screen unchanged.
        this.SetControls(this.viewedScreen);
      }
    }

    /// <summary>
    /// Cambiar valor de la opacidad al pasar el ratón por encima del boton correspondiente
    /// </summary>
    private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
      //Left buttons:
      if (((Button)sender).Name.Equals(this.btnSettings.Name))
      {
        // Hovering sets an icon to 0.7 and Button_MouseLeave restores it to 1, so every branch
        // here needs a matching branch there or the icon stays dimmed.
        this.imgSettings.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnLanguages.Name))
      {
        this.imgLanguages.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnRecordings.Name))
      {
        this.imgMic.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnDeaEvents.Name))
      {
        this.imgDeaEv.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnOrdEvents.Name))
      {
        this.imgOrdEv.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnShocks.Name))
      {
        this.imgShocks.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnTechnician.Name))
      {
        this.imgTech.Opacity = 0.7;
      }
      //Bottom buttons:
      else if (((Button)sender).Name.Equals(this.btnDownload.Name))
      {
        this.imgDowload.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnOpen.Name))
      {
        this.imgOpen.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnPrint.Name))
      {
        this.imgPrinter.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnExport.Name))
      {
        this.imgExport.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnBack.Name))
      {
        this.imgBack.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnClose.Name))
      {
        this.imgClose.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnMinimize.Name))
      {
        this.imgMinimize.Opacity = 0.7;
      }
      else if (((Button)sender).Name.Equals(this.btnSelectAll.Name))
      {
        this.imgSelectAll.Opacity = 0.7;
      }
    }

    /// <summary>
    /// Establecer la opacidad por defecto al sacar el ratón fuera del boton.
    /// </summary>
    private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      //Left buttons:
      if (((Button)sender).Name.Equals(this.btnSettings.Name))
      {
        // Mirrors Button_MouseEnter branch for branch, restoring full opacity to the same icon
        // that was dimmed.
        this.imgSettings.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnLanguages.Name))
      {
        this.imgLanguages.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnRecordings.Name))
      {
        this.imgMic.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnDeaEvents.Name))
      {
        this.imgDeaEv.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnOrdEvents.Name))
      {
        this.imgOrdEv.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnShocks.Name))
      {
        this.imgShocks.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnTechnician.Name))
      {
        this.imgTech.Opacity = 1;
      }
      //Bottom buttons:
      else if (((Button)sender).Name.Equals(this.btnDownload.Name))
      {
        this.imgDowload.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnOpen.Name))
      {
        this.imgOpen.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnPrint.Name))
      {
        this.imgPrinter.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnExport.Name))
      {
        this.imgExport.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnBack.Name))
      {
        this.imgBack.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnClose.Name))
      {
        this.imgClose.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnMinimize.Name))
      {
        this.imgMinimize.Opacity = 1;
      }
      else if (((Button)sender).Name.Equals(this.btnSelectAll.Name))
      {
        this.imgSelectAll.Opacity = 1;
      }
    }

    /// <summary>
    /// Método necesario para que al hacer clic sobre la zona distinta del botón se mueva el programa
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      // The base handler runs before the drag starts.
      base.OnMouseLeftButtonDown(e);
      //Obtener la ventana principal porque en algunos casos ocurre una excepción
      //al no saber hacia donde navegar
      NavigationWindow window = (System.Windows.Navigation.NavigationWindow)LogicalTreeHelper.GetParent(this);

      // Moves the hosting window while the left button is held. The call is reached only from a
      // left-button-down event, which DragMove requires.
      window.DragMove();// To drag the form
    }
  }
}
