/*
 * Shows the signed-in user's captures from the last DiasHistorico days, grouped by container
 * number in lvCapturas, and uploads the ones still pending to the server. The constructor loads
 * captures from CaptureRepository.Instancia, picks a sent or pending icon for each capture to suit
 * the light or dark theme, binds the grouped list and starts a sync. SincronizarConServidor checks
 * the network and the server through VerificaConexionServer, posts each offline capture as
 * multipart form data, marks those answered with "OK" as sent, then reloads and regroups the list.
 * Capturas is the state shared by the grouping, the show-or-hide button and the selection handler,
 * and each reload replaces it and rebinds lvCapturas.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Plugin.Media.Abstractions;
using SealCheck.Class;
using SealCheck.Models;
using SealCheck.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Xamarin.Forms.PlatformConfiguration;

namespace SealCheck.Views
{
    public partial class OptionsPage : ContentPage
    {
        public User actualUser;
        public int idUser;
        public string nameUser;
        public string fotoUser;
        public string rolUser;
        public string NroContenedor;

        /// <summary>
        /// Container number last passed to HideOrShowCaptura; a capture's visibility flips only
        /// when the same number arrives twice in a row.
        /// </summary>
        private string _oldKey;

        /// <summary>
        /// Captures for the user inside the history window; each reload replaces this list and
        /// rebuilds the grouped source of lvCapturas.
        /// </summary>
        public IList<Capture> Capturas { get; set; }
        /// <summary>
        /// Captures the repository returns as offline for the user; filled only when a sync runs
        /// and the connection check passes.
        /// </summary>
        public IList<Capture> SyncCapturas { get; set; }
        /// <summary>
        /// Captures keyed by container number as a string; with grouping enabled, lvCapturas shows
        /// one group per key.
        /// </summary>
        public ILookup<string, Capture> grupoCapturas { get; set; }

        public OptionsPage(User user) : this()
        {

            // Start of the history window: with DiasHistorico set to 7, only captures from the
            // last seven days are loaded.
            DateTime desde = DateTime.Now.AddDays(-user.DiasHistorico);
            Capturas = CaptureRepository.Instancia.GetAllCaptures(user.Id, desde);

            //Dark
            if (Application.Current.RequestedTheme == OSAppTheme.Dark)
            {
                // Icon names depend on theme and send state: in dark mode FlagEnviado 1 gives
                // ic_LoadOkD and any other value gives ic_LoadOffD, while the light branch uses
                // the same names without the D.
                for (int i = 0; i < Capturas.Count; i++)
                {
                    if (Capturas[i].FlagEnviado == 1)
                    {
                        Capturas[i].IconoEnviado = "ic_LoadOkD";
                    }
                    else
                    {
                        Capturas[i].IconoEnviado = "ic_LoadOffD";
                    }
                }
            }
            else
            {
                for (int i = 0; i < Capturas.Count; i++)
                {
                    if (Capturas[i].FlagEnviado == 1)
                    {
                        Capturas[i].IconoEnviado = "ic_LoadOk";
                    }
                    else
                    {
                        Capturas[i].IconoEnviado = "ic_LoadOff";
                    }
                }
            }

            // ToLookup keeps list order inside each container group; a capture with a null
            // ContainerNumber would throw here through ToString.
            grupoCapturas = Capturas.ToLookup(x => x.ContainerNumber.ToString());
            lvCapturas.ItemsSource = grupoCapturas;

            lvCapturas.IsGroupingEnabled = true;

            actualUser = user;
            SessionUtils.sv.Usuario = user.Username;

            nameUser = actualUser.Username.ToString();
            fotoUser = actualUser.Foto.ToString();
            rolUser = actualUser.NombreRol.ToString();

            // The photo is shown only when a base path is stored in the application properties;
            // user.Foto is appended directly, so any separator must already be part of the stored
            // path.
            if (Application.Current.Properties.ContainsKey("PathPhotoUsers"))
            { 
                imgUser.Source = Application.Current.Properties["PathPhotoUsers"].ToString() + user.Foto.ToString();
            }

            lblNombreUser.Text = actualUser.Username.ToString();
            lblNombreRol.Text = actualUser.NombreRol.ToString() + " [HISTORIAL v.2.0.0]"; 

            // Binding expressions on this page resolve against the page's own public members, such
            // as Capturas.
            BindingContext = this;

            // Called without await: the constructor returns at the sync's first await, and the
            // sync continues while the page is shown.
            SincronizarConServidor();

            
        }


        //AL CARGAR COMPONENTES
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed on appearing and removed on disappearing, so the static DeviceDisplay
            // event holds no reference to the page while it is off screen.
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
        }

        //AL SALIR DE COMPONENTES
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
        }

        //CAMBIO DE PANTALLA
        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            // Reads the new height and orientation each time the main display changes, for example
            // on rotation.
            var mainDisplayInfo = e.DisplayInfo;
            var height = mainDisplayInfo.Height;
            var orientation = mainDisplayInfo.Orientation;
        }

        /// <summary>
        /// Reads the whole file into memory at once; a missing path throws, and inside the sync
        /// loop that is counted as an error for the capture.
        /// </summary>
        private Stream ImageToStream(string filePath)
        {
            return new MemoryStream(File.ReadAllBytes(filePath));
        }

        private void btnSincronizar_Clicked(object sender, EventArgs e)
        {
            SincronizarConServidor();
        }

        /// <summary>
        /// Tries the server check up to four times: Contador goes from 0 to 4 before the loop
        /// condition fails, and the first "OK" returns true at once. No delay separates the
        /// attempts.
        /// </summary>
        private async Task<bool> VerificaConexionServer()
        {
            CaptureManager objCaptureManager = new CaptureManager();            

            int Contador = 0;
            while (Contador <= 3)
            {
                Contador = Contador + 1;
                var responseMessage = await objCaptureManager.VerificaConexionServer();

                if (responseMessage == "OK")
                {
                    return true;
                }
            }
            return false;
        }

        private async void SincronizarConServidor()
        {
            string responseMessage = "";
            int contador = 0;
            int contOK = 0;
            int contErr = 0;
            bool Conectado = false;

            // Passing Title = "Conectando..." as an argument also sets the page's Title property.
            // The dialog closes when the block ends, after about 1.5 seconds of fixed delays plus
            // the server check.
            using (IProgressDialog dialog = UserDialogs.Instance.Progress(Title = "Conectando...", null, null, true))
            {
                await Task.Delay(500);
                dialog.PercentComplete = 50;
                Conectado = await VerificaConexionServer();
                await Task.Delay(500);
                dialog.PercentComplete = 100;
                await Task.Delay(500);
            }

            // Both the device network state and the server check must succeed; the single &
            // evaluates both operands.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet & Conectado == true)
            {
                UserDialogs.Instance.ShowLoading("Sincronizando...");
                SyncCapturas = CaptureRepository.Instancia.GetCapturesOffline(actualUser.Id);

                // contador counts every pending capture tried, and it alone decides which closing
                // message appears below.
                foreach (Capture objCapture in SyncCapturas)
                {
                    MediaFile scanImage = null;
                    MediaFile foto1 = null;
                    MediaFile foto2 = null;
                    MediaFile foto3 = null;

                    contador++;

                    try
                    {
                        // MediaFile receives a factory rather than a stream, so each GetStream
                        // call below runs it and reads the file again. The seal photo is required,
                        // while the three extra photos are attached only when their paths are set.
                        scanImage = new MediaFile(objCapture.FotoSello, () => { return ImageToStream(objCapture.FotoSello); });
                        if(objCapture.Foto1 != null) { foto1 = new MediaFile(objCapture.Foto1, () => { return ImageToStream(objCapture.Foto1); }); }
                        if (objCapture.Foto2 != null) { foto2 = new MediaFile(objCapture.Foto2, () => { return ImageToStream(objCapture.Foto2); }); }
                        if (objCapture.Foto3 != null) { foto3 = new MediaFile(objCapture.Foto3, () => { return ImageToStream(objCapture.Foto3); }); }

                        // The short field names are the keys the server reads, and t always
                        // carries N/A. Fecha is sent as yyyy-MM-dd HH:mm:ss in 24-hour time. The
                        // using declaration disposes the form, together with the image streams it
                        // wraps, when the try block ends.
                        using var Pvalues = new MultipartFormDataContent
                        {
                            { new StringContent("1"), "op" },
                            { new StringContent(objCapture.IdUser.ToString()), "i" },
                            { new StringContent(objCapture.ContainerNumber.ToString()), "j" },
                            { new StringContent(objCapture.PrimaryNumber.ToString()), "p" },

                            { new StringContent("N/A"), "t" },

                            { new StringContent(objCapture.DescLocation.ToString()), "a" },
                            { new StringContent(objCapture.Fecha.ToString("yyyy-MM-dd HH:mm:ss")), "d" },
                            { new StringContent(objCapture.Remarks.ToString()), "u" },
                            { new StringContent(objCapture.Location.ToString()), "l" },
                            { new StreamContent(scanImage.GetStream()), "\"scanimage\"", "\"" + scanImage.Path + "\"" }
                        };
                        // Optional fields: the supervisor is sent only when IdSupervisor is above
                        // zero, and the replaced number only when it is not null.
                        if (objCapture.IdSupervisor > 0) { Pvalues.Add(new StringContent(objCapture.IdSupervisor.ToString()), "ic"); }
                        if (objCapture.ReplacedPrimaryNumber!=null) { Pvalues.Add(new StringContent(objCapture.ReplacedPrimaryNumber.ToString()), "r"); }
                        // File parts pass the field name and file name already wrapped in quote
                        // characters, so they appear in each part's header exactly as given.
                        if(foto1 != null) { Pvalues.Add(new StreamContent(foto1.GetStream()), "\"foto1\"", "\"" + foto1.Path + "\""); }
                        if (foto2 != null) { Pvalues.Add(new StreamContent(foto2.GetStream()), "\"foto2\"", "\"" + foto2.Path + "\""); }
                        if (foto3 != null) { Pvalues.Add(new StreamContent(foto3.GetStream()), "\"foto3\"", "\"" + foto3.Path + "\""); }

                        using HttpClient httpClient = new HttpClient();
                        // The target address comes from App.CS; a new HttpClient is created and
                        // disposed for every capture.
                        string url = App.CS;
                        var httpResponse = await httpClient.PostAsync(url, Pvalues);

                        // The body is compared exactly: an "OK" with surrounding whitespace or a
                        // trailing newline counts as an error.
                        responseMessage = await httpResponse.Content.ReadAsStringAsync();
                        if (responseMessage != "OK") { contErr++; }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is kept only in responseMessage and never shown; its
                        // role is to make the "OK" check below fail.
                        responseMessage = "Problema de comunicación con el servidor [" + ex.Message.ToString() + "]. Intente sincronizar luego!";
                        contErr++;
                    }

                    // Only a body of exactly "OK" marks the capture as sent; any other server
                    // reply leaves it pending and, like an exception, counts in contErr.
                    if (responseMessage == "OK")
                    {
                        // The flag and send time are written back through UpdateCaptureObj; the
                        // icon chosen on reload reads this same flag.
                        objCapture.FlagEnviado = 1;
                        objCapture.FechaEnvio = DateTime.Now;
                        CaptureRepository.Instancia.UpdateCaptureObj(objCapture);
                        contOK++;
                    }
                }

                // Reloads from the repository so the icons reflect the flags just saved; the theme
                // mapping matches the constructor's.
                DateTime desde = DateTime.Now.AddDays(-actualUser.DiasHistorico);
                Capturas = CaptureRepository.Instancia.GetAllCaptures(actualUser.Id, desde);

                //Dark
                if (Application.Current.RequestedTheme == OSAppTheme.Dark)
                {
                    for (int i = 0; i < Capturas.Count; i++)
                    {
                        if (Capturas[i].FlagEnviado == 1)
                        {
                            Capturas[i].IconoEnviado = "ic_LoadOkD";
                        }
                        else
                        {
                            Capturas[i].IconoEnviado = "ic_LoadOffD";
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < Capturas.Count; i++)
                    {
                        if (Capturas[i].FlagEnviado == 1)
                        {
                            Capturas[i].IconoEnviado = "ic_LoadOk";
                        }
                        else
                        {
                            Capturas[i].IconoEnviado = "ic_LoadOff";
                        }
                    }
                }

                await Task.Delay(500);
                UserDialogs.Instance.HideLoading();
                // This local shadows the grupoCapturas property, so the property keeps the lookup
                // built before the sync while lvCapturas gets the new one.
                var grupoCapturas = Capturas.ToLookup(x => x.ContainerNumber.ToString());
                lvCapturas.ItemsSource = grupoCapturas;

                // With 3 pending captures of which 2 got "OK", the alert shows [2] registered and
                // [1] with issues; with none pending, the second message appears instead.
                if (contador > 0)
                {
                    await DisplayAlert("Sincronizado!", "[" + contOK.ToString() + "] Registrados en el Servidor. \n[" + contErr.ToString() + "] Registros con Novedades.", "Ok");
                }
                else
                {
                    await DisplayAlert("No hay pendientes", "Todos los registros están sincronizados con el servidor.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Sin conexión", "No tiene acceso al internet.  Por favor revise!", "Ok");
            }
        }

        //BOTON HISTORIAL
        private void btnHistorial_Clicked(object sender, EventArgs e)
        {
        }

        //NUEVO REGISTRO
        async void btnCapturar_Clicked(object sender, EventArgs e)
        {
            // An empty container number opens the capture page for a new record, unlike a list
            // selection, which passes the chosen container.
            await Application.Current.MainPage.Navigation.PushModalAsync(new CapturaPage(actualUser,""));
        }

        //BOTON SALIR       
        private async void btnSalir_Clicked(object sender, EventArgs e)
        {
            // Only the Si answer, which DisplayAlert returns as true, closes the modals.
            bool ResponseSalir = await DisplayAlert("Confirmar", "¿Desea salir de la aplicación?", "Si", "No");
            if (ResponseSalir == true)
            {
                if (Application.Current.MainPage.Navigation.ModalStack.Count() > 0)
                {
                    // The count is read once, so each modal page on the stack is popped.
                    for (int i = Application.Current.MainPage.Navigation.ModalStack.Count(); i > 0; i--)
                    {
                        // Passing false turns off the pop animation.
                        await Application.Current.MainPage.Navigation.PopModalAsync(false);
                    }
                }
            }

        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, so the early return also covers
            // deselection.
            var item = (Capture)e.SelectedItem;
            if (item == null) return;

            if (actualUser.IdRol != 2) //Si Rol es Consultor no puede realizar capturas
            {
                NroContenedor = item.ContainerNumber;

                // Only captures whose IsVisible is 1 offer to add seals to the same container.
                if (item.IsVisible == 1)
                {
                    var result = await DisplayAlert("Agregar Sello", "¿Desea agregar sellos a esta captura?", "Si", "No");
                    if (result == true)
                    {
                        await Application.Current.MainPage.Navigation.PushModalAsync(new CapturaPage(actualUser, NroContenedor));
                    }
                }
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        /// <summary>
        /// Flips IsVisible only on the second of two consecutive calls for the same container
        /// number; the first call just records the number in _oldKey, and a call with a different
        /// number restarts the pairing.
        /// </summary>
        void HideOrShowCaptura(Capture captura)
        {
            if (this._oldKey == captura.ContainerNumber)
            {
                if (captura.IsVisible == 1)
                {
                    captura.IsVisible = 0;
                }
                else
                {
                    captura.IsVisible = 1;
                }

                UpdateCaptura(captura);
            }
            this._oldKey = captura.ContainerNumber;
        }

        /// <summary>
        /// Removes the capture and puts it back at the same index. The capture must already be in
        /// Capturas: IndexOf returns -1 otherwise, and Insert rejects that index.
        /// </summary>
        void UpdateCaptura(Capture captura)
        {
            int index = Capturas.IndexOf(captura);
            Capturas.Remove(captura);
            Capturas.Insert(index, captura);
        }

        private void btnAddPrecinto_Clicked(object sender, EventArgs e)
        {
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // An exception from the cast or from a null CommandParameter is caught below and
            // leaves Capturas and the list unchanged.
            try
            {
                Button objButton = (Button)sender;
                string idContNumber = objButton.CommandParameter.ToString();

                // TipoAccion comes from the first capture with that container number: false when
                // it is visible, true when it is hidden, and false when none matches. The
                // repository receives it and returns the list that replaces Capturas.
                bool TipoAccion = false;
                foreach (var objcapture in Capturas)
                {
                    if(objcapture.ContainerNumber==idContNumber)
                    {
                        if (objcapture.IsVisible == 1)
                        {
                            TipoAccion = false;
                            break;
                        }
                        else
                        {
                            TipoAccion = true;
                            break;
                        }
                    }
                }

                Capturas = CaptureRepository.Instancia.ShowOrHideGetAllCaptures(actualUser.Id, idContNumber, TipoAccion);

                grupoCapturas = Capturas.ToLookup(x => x.ContainerNumber.ToString());
                lvCapturas.ItemsSource = grupoCapturas;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the same timed connection check as the sync and opens VerificationPage only when
        /// both the device network and the server answer.
        /// </summary>
        private async void btnVerificar_Clicked(object sender, EventArgs e)
        {
            //Verifica conexión
            bool Conectado = false;
            using (IProgressDialog dialog = UserDialogs.Instance.Progress(Title = "Conectando...", null, null, true))
            {
                await Task.Delay(500);
                dialog.PercentComplete = 50;
                Conectado = await VerificaConexionServer();
                await Task.Delay(500);
                dialog.PercentComplete = 100;
                await Task.Delay(500);
            }
            

            if(Connectivity.NetworkAccess == NetworkAccess.Internet & Conectado == true)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new VerificationPage(actualUser, ""));
            }
            else
            {
                await DisplayAlert("Sin conexión", "Verifique su conexión a Internet!", "Ok");
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The tapped image's source is passed to ViewFoto in its string form.
            string urlFoto = ((Image)sender).Source.ToString();

            await Application.Current.MainPage.Navigation.PushModalAsync(new ViewFoto(actualUser, urlFoto));
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
        }
    }
}
