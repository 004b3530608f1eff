/*
 * Builds a seal lookup page in code. The button sends the entered seal and the current user to
 * CaptureManager.GetSelloInfo, then shows each returned item as a row of four text fields and the
 * seal photo.
 */
using System;
using System.Linq;
using SealCheck.Class;
using SealCheck.Models;
using Xamarin.Forms;

namespace SealCheck.Views
{
    /// <summary>
    /// Looks a seal up on the server and lists the captures found for it.
    /// </summary>
    public class VerificationPage : ContentPage
    {
        public User actualUser;
        private readonly Entry txtSello;
        private readonly ListView lvResultados;

        public VerificationPage(User user, string seal)
        {
            actualUser = user;

            txtSello = new Entry { StyleId = "txtSello", Placeholder = "N° Sello", Text = seal };
            var btnVerificar = new Button { StyleId = "btnVerificar", Text = "Verificar" };
            btnVerificar.Clicked += btnVerificar_Clicked;

            lvResultados = new ListView { StyleId = "lvResultados", HasUnevenRows = true };
            lvResultados.ItemTemplate = new DataTemplate(() =>
            {
                var stack = new StackLayout { Padding = new Thickness(5) };
                // Bindings go by property name, so an item that lacks one of these properties
                // shows a blank label rather than an error.
                foreach (var campo in new[] { "ContainerNumber", "PrimaryNumber", "DescLocation", "Fecha" })
                {
                    var label = new Label();
                    label.SetBinding(Label.TextProperty, campo);
                    stack.Children.Add(label);
                }
                var imgFoto = new Image { HeightRequest = 80, WidthRequest = 80 };
                imgFoto.SetBinding(Image.SourceProperty, "FotoSello");
                stack.Children.Add(imgFoto);
                return new ViewCell { View = stack };
            });

            Content = new StackLayout { Padding = new Thickness(20), Children = { BackImage.Create(this), txtSello, btnVerificar, lvResultados } };
        }

        private async void btnVerificar_Clicked(object sender, EventArgs e)
        {
            // Only null or empty text is refused, so whitespace is sent to the server as it is.
            if (string.IsNullOrEmpty(txtSello.Text))
            {
                await DisplayAlert("Atención", "Ingrese el código del sello", "OK");
                return;
            }
            // The result is turned into a list once, so the rows bound and the count checked below
            // come from the same items.
            var capturas = (await new CaptureManager().GetSelloInfo(txtSello.Text, actualUser)).ToList();
            lvResultados.ItemsSource = capturas;
            // An empty result still replaces the list, which clears the rows of an earlier lookup
            // before the alert appears.
            if (capturas.Count == 0)
            {
                await DisplayAlert("Sin resultados", "No se encontró el sello " + txtSello.Text, "OK");
            }
        }
    }
}
