/*
 * Shows a modal photo-review page with the user's name, role and profile photo beside one image,
 * which arrives as a string that may carry a "Uri:" or "File:" marker; the back button closes the
 * page.
 */
using SealCheck.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SealCheck.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewFoto : ContentPage
    {
        public User actualUser;
        private async void btnRegresar_Clicked(object sender, EventArgs e)
        {
            // Pops the modal stack, so the page must have been pushed modally.
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
        public ViewFoto(User user,string sourceImage)
        {
            InitializeComponent();
            this.BindingContext = user;
            actualUser = user;
            lblNombreUser.Text = actualUser.Username.ToString();
            lblNombreRol.Text = actualUser.NombreRol.ToString() + " [REVISION DE FOTOS]";

            if (Application.Current.Properties.ContainsKey("PathPhotoUsers"))
            {
                // Prefixes the stored base path to user.Foto; without that key imgUser stays
                // empty.
                imgUser.Source = Application.Current.Properties["PathPhotoUsers"].ToString() + user.Foto;
            }

            if (sourceImage.Contains("Uri:"))
            {
                sourceImage = sourceImage.Substring(5);
                newImage.Source = ImageSource.FromUri(new Uri(sourceImage));
            }
            else if (sourceImage.Contains("File:"))
            {
                // Drops six characters, so "File: /p/a.jpg" becomes "/p/a.jpg".
                sourceImage = sourceImage.Substring(6);
                newImage.Source = ImageSource.FromFile(sourceImage);
            }
            else
            {
                // Any unmarked string is used as a plain file path.
                newImage.Source = ImageSource.FromFile(sourceImage);
            }
        }
    }
}
