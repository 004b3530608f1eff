/*
 * Builds the header template for grouped list rows on this page. Each header is a horizontal row
 * with a bold caption and a button. The button's clicks go to Button_Clicked, and its
 * CommandParameter is bound to the group's Key. Colours follow the light or dark app theme, with
 * caption colours looked up in the page's resources before the application's.
 */
using SealCheck.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SealCheck.Views
{
    public partial class OptionsPage : ContentPage
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            // The factory runs for each header cell created, so each group gets its own controls
            // and its own Clicked subscription.
            return new DataTemplate(() =>
            {
                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                header.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

                var lblAgrupado = new Label
                {
                    Text = "Agrupado por: ",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                    FontFamily = "Montserrat_SemiBold",
                    VerticalOptions = LayoutOptions.Center
                };
                lblAgrupado.SetOnAppTheme<object>(Label.TextColorProperty, FindResource("colorTituloL"), FindResource("colorTituloD"));
                header.Children.Add(lblAgrupado);

                var btnDetalle = new Button
                {
                    StyleId = "btnDetalle",
                    Text = "N° Contenedor - Guía",
                    WidthRequest = 200,
                    HeightRequest = 40,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    FontSize = 12,
                    FontFamily = "Montserrat_Medium"
                };
                btnDetalle.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
                btnDetalle.Clicked += Button_Clicked;
                // Resolves against the cell's binding context, the group, so the click handler can
                // tell which group was tapped.
                btnDetalle.SetBinding(Button.CommandParameterProperty, "Key");
                header.Children.Add(btnDetalle);

                return new ViewCell
                {
                    Height = 40,
                    View = header
                };
            });
        }

        private object FindResource(string key)
        {
            // Page resources win; otherwise the application dictionary's indexer is used, which
            // throws when the key is missing.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
