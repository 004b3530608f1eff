/*
 * Builds a new-capture form in code and saves it as one local Capture row. Each of the four photo
 * buttons calls TomarFoto with its own slot, which fills that slot of fotos and its thumbnail.
 * btnGuardar_Clicked then checks the entries and the seal photo, copies the user's ids and
 * location into the Capture and hands it to CaptureRepository.Instancia. The exit image and a
 * successful save both close the page with PopModalAsync, so the page expects to be pushed
 * modally.
 */
using System;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SealCheck.Models;
using Xamarin.Forms;

namespace SealCheck.Views
{
    /// <summary>
    /// A new capture: container, seal, replaced seal, remarks, the seal photo and up to three more photos.
    /// </summary>
    public class CapturaPage : ContentPage
    {
        public User actualUser;
        private readonly Entry txtContenedor;
        private readonly Entry txtSello;
        private readonly Entry txtReemplazado;
        private readonly Entry txtObservaciones;
        // Index 0 is the seal photo, 1 to 3 the other photos.
        private readonly string[] fotos = new string[4];

        public CapturaPage(User user, string container)
        {
            actualUser = user;

            // The container passed in by the caller is filled in and can still be edited before
            // saving.
            txtContenedor = new Entry { StyleId = "txtContenedor", Placeholder = "N° Contenedor", Text = container };
            txtSello = new Entry { StyleId = "txtSello", Placeholder = "N° Sello" };
            txtReemplazado = new Entry { StyleId = "txtReemplazado", Placeholder = "Sello reemplazado (opcional)" };
            txtObservaciones = new Entry { StyleId = "txtObservaciones", Placeholder = "Observaciones" };

            var btnGuardar = new Button { StyleId = "btnGuardar", Text = "Guardar" };
            btnGuardar.Clicked += btnGuardar_Clicked;

            var stack = new StackLayout { Padding = new Thickness(20), Children = { BackImage.Create(this), txtContenedor, txtSello, txtReemplazado, txtObservaciones } };
            string[] textos = { "Foto del sello", "Foto 1", "Foto 2", "Foto 3" };
            for (int i = 0; i < fotos.Length; i++)
            {
                // Each handler needs its own copy of the index. If the lambda captured i, every
                // button would see i equal to 4 after the loop, which is past the end of fotos.
                int n = i;
                var imgFoto = new Image { StyleId = "imgFoto" + n, HeightRequest = 80, WidthRequest = 80 };
                var btnFoto = new Button { StyleId = "btnFoto" + n, Text = textos[n] };
                btnFoto.Clicked += (sender, e) => TomarFoto(n, imgFoto);
                stack.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { btnFoto, imgFoto } });
            }
            stack.Children.Add(btnGuardar);
            Content = new ScrollView { Content = stack };
        }

        /// <summary>
        /// The photo is stored in the app's pictures folder under a name starting with the user's id,
        /// which is what sign-in prunes.
        /// </summary>
        private async void TomarFoto(int n, Image imgFoto)
        {
            // For user 7 and slot 2, the file is named 7_, then the local time to the second, then
            // _2.jpg.
            MediaFile foto = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                Directory = "SealCheckMedia",
                Name = actualUser.Id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + n + ".jpg"
            });
            // Plugin.Media gives null when the camera is cancelled. The slot then keeps its
            // earlier photo and thumbnail.
            if (foto == null) return;
            fotos[n] = foto.Path;
            imgFoto.Source = ImageSource.FromFile(foto.Path);
        }

        private async void btnGuardar_Clicked(object sender, EventArgs e)
        {
            // Only null or empty text is refused, so a container or seal made of spaces passes.
            if (string.IsNullOrEmpty(txtContenedor.Text) || string.IsNullOrEmpty(txtSello.Text))
            {
                await DisplayAlert("Atención", "Ingrese el contenedor y el sello", "OK");
                return;
            }
            // Only the seal photo is required. Slots 1 to 3 may stay null and are stored as null.
            if (fotos[0] == null)
            {
                await DisplayAlert("Atención", "Tome la foto del sello", "OK");
                return;
            }

            // An empty replaced seal is stored as null, empty remarks are stored as an empty
            // string, and Fecha is the device's local time.
            var captura = new Capture
            {
                IdUser = actualUser.Id,
                IdSupervisor = actualUser.Idsupervisor,
                ContainerNumber = txtContenedor.Text,
                PrimaryNumber = txtSello.Text,
                ReplacedPrimaryNumber = string.IsNullOrEmpty(txtReemplazado.Text) ? null : txtReemplazado.Text,
                Remarks = txtObservaciones.Text ?? "",
                FotoSello = fotos[0],
                Foto1 = fotos[1],
                Foto2 = fotos[2],
                Foto3 = fotos[3],
                Location = actualUser.Location,
                DescLocation = actualUser.DescLocation,
                Fecha = DateTime.Now,
                FlagEnviado = 0
            };
            // A result above zero counts as saved. Otherwise the page stays open with its entries
            // and photos and shows the repository's EstadoMensaje.
            if (CaptureRepository.Instancia.AddCaptureObj(captura) > 0)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await DisplayAlert("Error", CaptureRepository.Instancia.EstadoMensaje, "OK");
            }
        }
    }
}
