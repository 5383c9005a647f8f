/*
 * A WPF dialog asks whether to update, using text taken from the application's string provider.
 * The properties are filled before InitializeComponent, and the window is its own DataContext, so
 * the XAML bindings read them when the markup loads. Yes closes with DialogResult true. Not now
 * and Don't show again both close with false; the second also sets DontShowAgain for the caller to
 * read.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace Pelvotor.Nwi.Plugins
{
    public partial class UpdateDlg : Window
    {
        public BitmapSource Alert { get; private set; }
        public string Message { get; private set; }
        public string DontShowAgainText { get; private set; }
        public string NotNowText { get; private set; }
        public string YesText { get; private set; }

        public bool DontShowAgain { get; set; }

        public UpdateDlg()
        {
            DataContext = this; // Required in order for the bindings in the xaml work. 

            // Empty Icon
            int[] pixels = new int[1];
            // A 1x1 Bgra32 bitmap with one zeroed pixel and a 4-byte stride is fully transparent,
            // which gives the window a blank icon.
            BitmapSource empty = BitmapSource.Create(1, 1, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, pixels, 4);
            Icon = empty;

            Alert = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Information.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            var programName = BrowserApplication.Instance.StringProvider.GetString("ProgramName");
            var fmt = BrowserApplication.Instance.StringProvider.GetString("UpdateMessageFmt");
            // The program name fills the format's first placeholder, and literal backslash-n pairs
            // from the resource become real line breaks.
            Message = string.Format(fmt, programName).Replace("\\n", "\n");
            DontShowAgainText = BrowserApplication.Instance.StringProvider.GetString("DontShowAgain");
            NotNowText = BrowserApplication.Instance.StringProvider.GetString("NotNow");
            YesText = BrowserApplication.Instance.StringProvider.GetString("Yes");
            InitializeComponent();
            Title = programName;
        }

        void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void NotNow_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        void DontShowAgain_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            DontShowAgain = true;
            Close();
        }
    }
}
