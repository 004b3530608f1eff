/*
 * Drives the login screen: it validates the typed email and password, checks that the server
 * answers, and signs the user in either online or from the last local login. The online path
 * fetches the account from userManager, prunes old photos, reads the device location, saves the
 * user through UserRepsitory.Instancia and opens OptionsPage. The offline path accepts a stored
 * login for one day only. The busy and enabled flags, exposed through the Txt properties, are
 * raised while work runs and restored afterwards. A second command asks the server to send
 * instructions to the typed address.
 */
using SealCheck.Class;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Xamarin.Forms;

using Acr.UserDialogs;
using Xamarin.Essentials;
using System.IO;

namespace SealCheck.Models
{
    public class LoginViewModel : BaseViewModel
    {
        private string email;
        private string password;
        /// <summary>
        /// These are instance fields, so they keep their values from one login attempt to the next.
        /// </summary>
        string myLocation;
        string descLocation;
        /// <summary>
        /// These public fields are the storage behind the Txt properties; writing a field directly
        /// skips SetValue.
        /// </summary>
        public bool IsVisible;
        public bool IsRunning;
        public bool IsEnabled;
        public bool IsLogged;
        private bool recordar = false;

        public LoginViewModel()
        {
            // The form starts enabled; the other flags start false.
            IsEnabledTxt = true;
        }

        public string EmailTxt
        {
            get
            {
                return email;
            }
            set
            {
                SetValue(ref email, value);
            }
        }

        public string PasswordTxt
        {
            get
            {
                return password;
            }
            set
            {
                SetValue(ref password, value);
            }
        }

        public bool RecordarCheck
        {
            get
            {
                return recordar;
            }
            set
            {
                SetValue(ref recordar, value);
            }
        }

        public bool IsVisibleTxt
        {
            get
            {
                return IsVisible;
            }
            set
            {
                SetValue(ref IsVisible, value);
            }
        }

        public bool IsEnabledTxt
        {
            get
            {
                return IsEnabled;
            }
            set
            {
                SetValue(ref IsEnabled, value);
            }
        }

        public bool IsRunningTxt
        {
            get
            {
                return IsRunning;
            }
            set
            {
                SetValue(ref IsRunning, value);
            }
        }

        /// <summary>
        /// The handler is async void, so the command cannot observe its exceptions: a failure is
        /// shown here, and the busy flags are restored in every case.
        /// </summary>
        private async void LoginMethod()
        {
            // The busy indicators go up before validation, so even an empty form shows them
            // briefly.
            IsVisibleTxt = true;
            IsRunningTxt = true;

            // The progress dialog stays up for about 300 ms and closes when the using block
            // disposes it.
            using (var dialog = UserDialogs.Instance.Progress("Comprobando...", null, null, true))
            {
                await Task.Delay(100); dialog.PercentComplete = 50;
                await Task.Delay(100); dialog.PercentComplete = 100;
                await Task.Delay(100);
            }
            // Stored in the app's property bag before any check, so it is set even when validation
            // fails.
            App.Current.Properties["PathPhotoUsers"] = "https://www.sealcheck.example/SEALCHECK/storage/images/personal/";

            // The two validation returns come before the try, so finally does not run; each clears
            // the two busy flags itself, and IsEnabledTxt is still true at this point.
            if (string.IsNullOrEmpty(email))
            {
                await App.Current.MainPage.DisplayAlert("Error", "Debe ingresar un email.", "Aceptar");
                IsVisibleTxt = false;
                IsRunningTxt = false;
                return;
            }

            if (string.IsNullOrEmpty(password))
            {
                await App.Current.MainPage.DisplayAlert("Error", "Debe ingresar su clave.", "Aceptar");
                IsVisibleTxt = false;
                IsRunningTxt = false;
                return;
            }
            IsVisibleTxt = true;
            IsRunningTxt = true;
            IsEnabledTxt = false;
            // IsLogged becomes true only on one of the two successful paths below.
            IsLogged = false;

            try
            {
                await Task.Delay(20);

                // Kept when no position is found.
                myLocation = "No GPS";
                // The server check runs before the network test, so it is attempted even with no
                // connection; either failure sends login down the offline path.
                bool Conexion = await VerificaConexionServer();
                if (Connectivity.NetworkAccess != NetworkAccess.Internet || Conexion == false)
                {
                    Vibration.Vibrate(200);
                    await App.Current.MainPage.DisplayAlert("Sin internet", "Recuperando última sesión de Login...", "Ok");
                    // Offline login needs a row saved by an earlier online login on this device
                    // whose stored key matches the typed password.
                    var objUsrLocal = UserRepsitory.Instancia.GetLastLoginUser(EmailTxt.ToString(), PasswordTxt.ToString());
                    if (objUsrLocal != null)
                    {
                        // The test uses less than or equal, so a login saved at 09:00 is refused
                        // from 09:00 the next day onward.
                        if (objUsrLocal.Fecha <= DateTime.Now.AddDays(-1))
                        {
                            await App.Current.MainPage.DisplayAlert("Lo sentimos!", "El último acceso verificado expiró [" + objUsrLocal.Fecha.ToString() + "]. \nDebe conectarse a Internet para completar Login.", "Ok");
                        }
                        else
                        {
                            await App.Current.MainPage.DisplayAlert("Bienvenido", objUsrLocal.Username.ToString(), "Continuar");
                            IsLogged = true;
                            await App.Current.MainPage.Navigation.PushModalAsync(new Views.OptionsPage(objUsrLocal), true);
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Lo sentimos!", "No se pudo comprobar su último acceso. \nCredenciales no corresponden.", "Ok");
                    }
                }
                else
                {

                    // userManager builds the server requests; only the first account in the reply
                    // is used.
                    userManager UsrManager = new userManager();
                    var UserEncontrado = await UsrManager.GetUsuarioLogin(EmailTxt.ToString(), PasswordTxt.ToString());

                    if (UserEncontrado.Count > 0)
                    {
                        var objUser = UserEncontrado[0];
                        // Without a photo, the default image follows the current light or dark
                        // theme.
                        if (string.IsNullOrEmpty(objUser.foto))
                        {
                            if (App.Current.RequestedTheme == OSAppTheme.Light)
                            {
                                objUser.foto = "default-user-app.png";
                            }
                            else
                            {
                                objUser.foto = "default-userD-app.png";
                            }
                        }

                        var fechaMaxFile = DateTime.Now.AddDays(-3);
                        // The remember choice is stored as 1 or 0.
                        int remember = 0; if (RecordarCheck == true) { remember = 1; }

                        // Old photos are swept only when EliminaHistorial prints as 1.
                        if (objUser.EliminaHistorial.ToString() == "1")
                        {
                            // An empty DiasHistorico falls back to one day.
                            if (string.IsNullOrEmpty(objUser.DiasHistorico.ToString()))
                            {
                                objUser.DiasHistorico = 1;
                            }
                            if (objUser.DiasHistorico > 0)
                            {
                                // With DiasHistorico 5 the cutoff is five days before now; a photo
                                // is deleted when its name starts with the user id and an
                                // underscore and its creation time is at or before the cutoff,
                                // while other users' files are kept.
                                fechaMaxFile = DateTime.Now.AddDays(-objUser.DiasHistorico);
                                string folderPath = "storage/emulated/0/Android/data/com.sealcheck/files/Pictures/SealCheckMedia";
                                try
                                {
                                    // The search covers subfolders too; any error, such as a
                                    // missing folder, is swallowed by the empty catch so login
                                    // carries on.
                                    string[] allFiles = Directory.GetFiles(folderPath, "*.jpg", SearchOption.AllDirectories);
                                    for (int i = 0; i < allFiles.Length; i++)
                                    {
                                        FileInfo fileInfo = new FileInfo(allFiles[i]);
                                        if (fileInfo.Name.StartsWith(objUser.id.ToString() + "_"))
                                        {
                                            if (fileInfo.CreationTime <= fechaMaxFile)
                                            {
                                                fileInfo.Delete();
                                            }
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                        }

                        int exceps = 0;
                        Exception locationError = null;
                        try
                        {
                            // A cached position is tried first; only when none exists is a fresh
                            // fix requested, at best accuracy with a 30 second limit.
                            var location = await Geolocation.GetLastKnownLocationAsync();
                            if (location == null)
                            {
                                location = await Geolocation.GetLocationAsync(new GeolocationRequest
                                {
                                    DesiredAccuracy = GeolocationAccuracy.Best,
                                    Timeout = TimeSpan.FromSeconds(30)
                                });
                            }
                            if (location != null)
                            {
                                // Stored as latitude and longitude separated by one space.
                                myLocation = location.Latitude.ToString() + " " + location.Longitude.ToString();
                                try
                                {
                                    var placemarks = await Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);
                                    var placemark = placemarks?.FirstOrDefault();

                                    if (placemark != null)
                                    {
                                        // The address joins the placemark parts in a fixed order;
                                        // a missing part leaves an empty slot between separators.
                                        descLocation = placemark.CountryName + ", " + placemark.AdminArea + ", " + placemark.SubAdminArea + ", " + placemark.SubLocality + ", " + placemark.Locality + " " + placemark.FeatureName + ", " + placemark.PostalCode + ", " + placemark.SubThoroughfare + " " + placemark.Thoroughfare;
                                    }
                                }
                                catch
                                {
                                    // A geocoding failure only clears the address; the coordinates
                                    // are kept.
                                    descLocation = "";
                                }
                            }
                            else
                            {
                                myLocation = "No GPS";
                                descLocation = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other location failure is recorded here and reported after the
                            // catch, and login continues with whatever values the location fields
                            // already hold.
                            locationError = ex;
                            exceps = 1;
                        }
                        if (exceps == 1)
                        {
                            await App.Current.MainPage.DisplayAlert("Necesitamos su Ubicación", locationError.Message, "Continuar");
                        }

                        objUser.location = myLocation;
                        objUser.desclocation = descLocation;


                        // This saved row, with the remember flag and location, is what a later
                        // offline login on this device reads back.
                        UserRepsitory.Instancia.AddUser(objUser.id, objUser.idsupervisor, objUser.name, objUser.email, objUser.otd, objUser.idrol, objUser.nombrerol, objUser.foto, objUser.estado, objUser.etapaCuenta, remember, objUser.location, objUser.desclocation, objUser.DiasHistorico);
                        // Reports this login and its location to the server.
                        await UsrManager.SetUsuarioLoginServer(objUser.id, myLocation, DateTime.Now);

                        await App.Current.MainPage.DisplayAlert("Bienvenido", objUser.name.ToString(), "Continuar");
                        IsLogged = true;
                        // Builds the User handed to OptionsPage from the server account, including
                        // its location values.
                        var actualUser = new User
                        {
                            Id = objUser.id,
                            Username = objUser.name,
                            Foto = objUser.foto,
                            Location = objUser.location,
                            DescLocation = objUser.desclocation,
                            NombreRol = objUser.nombrerol,
                            Idsupervisor = objUser.idsupervisor,
                            IdRol = objUser.idrol,
                            DiasHistorico = objUser.DiasHistorico
                        };
                        await App.Current.MainPage.Navigation.PushModalAsync(new Views.OptionsPage(actualUser), true);
                    }
                    else
                    {
                        // Any empty reply is shown as wrong credentials.
                        await App.Current.MainPage.DisplayAlert("Incorrecto", "Datos errados.", "Reintentar");

                    }
                }
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Error", ex.Message, "Aceptar");
            }
            finally
            {
                // Reached on every online and offline outcome, and on a failure, so the busy
                // flags are always cleared here.
                IsVisibleTxt = false;
                IsRunningTxt = false;
                IsEnabledTxt = true;
            }
        }

        public ICommand LoginCommand
        {
            get
            {
                // Each read builds a new RelayCommand around LoginMethod; the setter discards any
                // value it is given.
                return new RelayCommand(LoginMethod);
            }
            set
            {
            }
        }

        /// <summary>
        /// Asks the server up to four times and returns true on the first OK reply; Contador is 0,
        /// 1, 2 and 3 before each call. Exceptions from userManager are not caught here and reach
        /// the try in the calling method.
        /// </summary>
        private async Task<bool> VerificaConexionServer()
        {
            int Contador = 0;
            userManager UsrManager = new userManager();
            while (Contador <= 3)
            {
                Contador += 1;
                string resu = await UsrManager.VerificaConexionServer();
                if (resu == "OK")
                {
                    return true;
                }
            }
            return false;
        }
        private async void GetEmailKeyMethod()
        {
            try
            {
                // This return is inside the try, so finally still runs and sets the flags to their
                // idle values.
                if (string.IsNullOrEmpty(email))
                {
                    await App.Current.MainPage.DisplayAlert("Error", "Debe ingresar su email para este proceso.", "Aceptar");
                    return;
                }
                IsVisibleTxt = true;
                IsRunningTxt = true;
                IsEnabledTxt = false;
                await Task.Delay(20);
                // Uses the same retrying server check and network test as login.
                var ConnIntServer = await VerificaConexionServer();
                if (Connectivity.NetworkAccess != NetworkAccess.Internet || ConnIntServer == false)
                {
                    await App.Current.MainPage.DisplayAlert("No hay conexión", "Ejecute esta solicitud cuando tenga acceso a internet.", "Ok");
                }
                else
                {
                    userManager UsrManager = new userManager();
                    var UserEncontrado = await UsrManager.SendUsuarioEmailKey(EmailTxt.ToString());

                    // A non-empty reply is taken as a known address.
                    if (UserEncontrado.Count > 0)
                    {
                        await App.Current.MainPage.DisplayAlert("Revice su buzón de correo", "Recibirá las instrucciones a la cuenta: " + EmailTxt.ToString(), "Ok");
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Proceso denegado", "Ingrese una cuenta de correo válida o póngase encontacto con su administrador.", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Error", ex.Message, "Aceptar");
            }
            finally
            {
                IsVisibleTxt = false;
                IsRunningTxt = false;
                IsEnabledTxt = true;
            }
        }

        public ICommand EmailKeyCommand
        {
            get
            {
                // Like LoginCommand, each read gives a fresh command and the setter ignores its
                // value.
                return new RelayCommand(GetEmailKeyMethod);
            }
            set
            {
            }
        }
    }
}
