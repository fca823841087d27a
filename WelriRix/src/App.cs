/*
 * Sets up the WPF application: static fields create the shared handlers, settings and switches
 * that other code reads, the constructor applies culture and tooltip defaults and hooks both
 * unhandled-exception events, app_Startup copies the command-line arguments and derives the
 * switches from them, and the two handlers report errors and shut down. The constructor runs
 * before Startup, so the argument list exists before app_Startup fills it.
 */
namespace WelriRix
{
  using System;
  using System.Windows;
  using System.Windows.Threading;
  using GartarioWCFLibrary.ExternalController;
  using WelriRix.Language;

  public partial class App : System.Windows.Application
  {
    public const string GartarioFileExtension = ".gartario";

    /// <summary>Language handler</summary>
    public static LanguageHandler   MyLanguageHandler   = new LanguageHandler();
    /// <summary>Model access</summary>
    public static ModelAccess       MyModelAccess       = new ModelAccess();
    /// <summary>Connection handler</summary>
    public static ConnectionHandler MyConnectionHandler = new ConnectionHandler();
    /// <summary>Settings</summary>
    public static Settings          MySettings          = new Settings();

    public static FirmwareFileVersion s_oFirmwareFileVersion = new FirmwareFileVersion();

    /// <summary>
    /// Created empty in the constructor, then filled by app_Startup with every argument in order,
    /// duplicates included.
    /// </summary>
    public static System.Collections.Generic.List<string> m_listCommandLineArgs;

    public static bool EditAllParamsDebugSwitch = false;
    public static bool ShowAllParamsDebugSwitch = false;

    public static bool DeveloperVersionSwitch   = false;
    public static bool DebugVersionSwitch       = false;
    /// <summary>
    /// Takes ModelAccess.bDemo during static initialization; app_Startup leaves it unchanged.
    /// </summary>
    public static bool DemoVersionSwitch        = ModelAccess.bDemo;


    public App()
    {
      m_listCommandLineArgs = new System.Collections.Generic.List<string>();

      // Makes framework elements format numbers and dates with the user's current culture, since
      // WPF otherwise uses en-US regardless of system settings.
      FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      // UI-thread exceptions reach the dispatcher handler, where they can be marked handled; the
      // domain-level handler receives exceptions from other threads and cannot prevent the process
      // from ending.
      System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;


      // Sets that tool tip are shown as long as the mouse is over the UI element
      FrameworkPropertyMetadata oTooltipShowDurationMetadata = new FrameworkPropertyMetadata(int.MaxValue);
      System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), oTooltipShowDurationMetadata);
    }


        void app_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length != 0)
            {
                foreach (string sArg in e.Args)
                {
                    m_listCommandLineArgs.Add(sArg);
                }
            }

            // Each switch is set by an argument of its own name (e.g. "WelriRix.exe DeveloperVersionSwitch"),
            // here, before the main window (StartupUri) builds its controls. DemoVersionSwitch stays ModelAccess.bDemo.
            DeveloperVersionSwitch   = m_listCommandLineArgs.Contains(nameof(DeveloperVersionSwitch));
            DebugVersionSwitch       = m_listCommandLineArgs.Contains(nameof(DebugVersionSwitch));
            ShowAllParamsDebugSwitch = m_listCommandLineArgs.Contains(nameof(ShowAllParamsDebugSwitch));
        }


        /// <summary>
        /// Catch unhandled exceptions that occur elsewhere in the application
        /// </summary>
        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Starts as OK so that if building the message throws before the dialog returns, the
            // finally block still shuts down.
            MessageBoxResult oResult = MessageBoxResult.OK;

            try
            {
                System.DateTime buildDateTimeInExecutable = GartarioWCFLibrary.HelperClass.BuildDateTime.GetBuildDateTime(System.Reflection.Assembly.GetExecutingAssembly());
                System.DateTime buildDateTimeFromServerFile = ModelAccess.oBuildTimeServer;

                string sBuildDate = "";
                // Only the executable's build date is shown when the server build time has a year
                // below 2000 or falls on the same calendar day; otherwise the server date follows
                // in parentheses, e.g. executable day A and server day B give "A(B)".
                if (buildDateTimeFromServerFile.Year < 2000 || (buildDateTimeInExecutable.Year == buildDateTimeFromServerFile.Year && buildDateTimeInExecutable.Month == buildDateTimeFromServerFile.Month && buildDateTimeInExecutable.Day == buildDateTimeFromServerFile.Day))
                    sBuildDate = buildDateTimeInExecutable.ToShortDateString();
                else
                    sBuildDate = buildDateTimeInExecutable.ToShortDateString() + "(" + buildDateTimeFromServerFile.ToShortDateString() + ")";

                string sDemoAddition = "";
                if (DemoVersionSwitch)
                    sDemoAddition = " Demo";

                oResult = System.Windows.MessageBox.Show("Sorry for inconvenience! Shall the application shutdown? Please contact the developers with the following information:\n\n" + e.Exception.Message + "\n" + e.Exception.StackTrace + "\nVersion: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + sDemoAddition + "   Build: " + sBuildDate, "Application Error", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error);

                // Marking it handled keeps WPF from ending the process, so the user's answer
                // decides: OK shuts down in the finally block, Cancel keeps the application
                // running. If the dialog itself throws, Handled stays false.
                e.Handled = true;
            }
            finally
            {
                // Queries shutdown
                if (oResult == System.Windows.MessageBoxResult.OK && System.Windows.Application.Current != null)
                    System.Windows.Application.Current.Shutdown();
            }           
        }


        /// <summary>
        /// Catch unhandled exception
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject is typed as object, so it is cast before reading Message and
                // StackTrace; whatever happens here, the finally block still calls Shutdown.
                Exception exception = (Exception)e.ExceptionObject;
                System.Windows.MessageBox.Show("Sorry for inconvenience! Application will shutdown! Please contact the developers with the following information:\n\n" + exception.Message + exception.StackTrace, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
