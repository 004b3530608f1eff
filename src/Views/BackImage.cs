using Xamarin.Forms;

namespace SealCheck.Views
{
    internal static class BackImage
    {
        /// <summary>
        /// The exit image that closes a modal page, as ViewFoto's btnRegresar does.
        /// </summary>
        public static Image Create(Page page)
        {
            var btnRegresar = new Image { StyleId = "btnRegresar", HeightRequest = 55, WidthRequest = 55 };
            btnRegresar.SetOnAppTheme<ImageSource>(Image.SourceProperty, "ic_salir.png", "ic_salirD.png");
            var tapRegresar = new TapGestureRecognizer();
            tapRegresar.Tapped += async (sender, e) => await page.Navigation.PopModalAsync();
            btnRegresar.GestureRecognizers.Add(tapRegresar);
            return btnRegresar;
        }
    }
}
