using SealCheck.Models;
using SealCheck.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SealCheck
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Addresses of the capture API (CS) and the user API (CRM); empty until LoadURLConfig reads them.
        /// </summary>
        public static string CS = "";
        public static string CRM = "";

        /// <summary>
        /// The one view model that LoginPage binds and runs.
        /// </summary>
        public static LoginViewModel LoginViewModel;

        /// <summary>
        /// The database file that every repository opens.
        /// </summary>
        public static string DbPath;

        public App(string dbPath)
        {
            InitializeComponent();

            DbPath = dbPath;
            UserRepsitory.Inicializador(dbPath);
            CaptureRepository.Inicializador(dbPath);
            LoadURLConfig();

            LoginViewModel = new LoginViewModel();
            MainPage = new NavigationPage(new LoginPage());
        }

        public void LoadURLConfig()
        {
            CS = Preferences.Get("CS", "https://www.sealcheck.example/SEALCHECK/api/CaptureAPI.php");
            CRM = Preferences.Get("CRM", "https://www.sealcheck.example/SEALCHECK/api/UserAPI.php");
        }
    }
}
