/*
 * Builds the options screen in code: a header with the user picture, name, role and a logout
 * image, a row of three image buttons, and a grouped list bound to "grupoCapturas". Colors follow
 * the light or dark app theme, partly read from application resources.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SealCheck.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionsPage : ContentPage
    {
        /// <summary>
        /// These fields are set only inside InitializeComponent, so they are null until it runs.
        /// </summary>
        private Image imgUser;
        private Label lblNombreUser;
        private Label lblNombreRol;
        private Image btnSalir;
        private StackLayout st_botones;
        private ImageButton btnCapturar;
        private ImageButton btnVerificar;
        private ImageButton btnSincronizar;
        private ListView lvCapturas;

        private void InitializeComponent()
        {
            bool isAndroid = Device.RuntimePlatform == Device.Android;

            var root = new StackLayout { Padding = new Thickness(0) };
            root.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                Padding = Device.Idiom == TargetIdiom.Tablet
                    ? new Thickness(100, 10, 100, 10)
                    : new Thickness(0, 0, 0, 0)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Header: user picture, name, role and logout
            var headerStack = new StackLayout { Padding = new Thickness(10) };
            Grid.SetRow(headerStack, 0);
            headerStack.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);
            headerStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var headerFrame = new Frame
            {
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                HasShadow = false
            };
            headerFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var headerInnerFrame = new Frame
            {
                HasShadow = false,
                Padding = isAndroid ? new Thickness(2) : new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            headerInnerFrame.SetAppThemeColor(Frame.BorderColorProperty, Color.White, Color.Black);
            headerInnerFrame.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);
            headerInnerFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            var headerRow = new StackLayout { Orientation = StackOrientation.Horizontal };

            var avatarFrame = new Frame
            {
                CornerRadius = 50,
                HeightRequest = 55,
                WidthRequest = 55,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0)
            };
            avatarFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            imgUser = new Image
            {
                StyleId = "imgUser",
                Source = "",
                Margin = new Thickness(0),
                HeightRequest = 55,
                WidthRequest = 55
            };
            imgUser.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            var avatarTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            avatarTap.Tapped += TapGestureRecognizer_Tapped;
            imgUser.GestureRecognizers.Add(avatarTap);
            avatarFrame.Content = imgUser;
            headerRow.Children.Add(avatarFrame);

            var namesStack = new StackLayout { Orientation = StackOrientation.Vertical };

            lblNombreUser = new Label
            {
                StyleId = "lblNombreUser",
                Text = "",
                FontSize = isAndroid ? 18 : 14,
                FontFamily = "Montserrat_SemiBold",
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 250,
                HeightRequest = 25,
                Padding = new Thickness(4, 5, 0, 0)
            };
            lblNombreUser.SetAppThemeColor(Label.TextColorProperty, ResourceColor("colorTituloL"), ResourceColor("colorTituloD"));
            lblNombreUser.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            lblNombreUser.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);
            namesStack.Children.Add(lblNombreUser);

            lblNombreRol = new Label
            {
                StyleId = "lblNombreRol",
                Text = "",
                FontSize = isAndroid ? 12 : 10,
                FontFamily = "Montserrat_Medium",
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 150,
                HeightRequest = 15,
                Padding = new Thickness(4, 0, 0, 2)
            };
            lblNombreRol.SetAppThemeColor(Label.TextColorProperty, ResourceColor("colorTituloL"), ResourceColor("colorFondoD"));
            namesStack.Children.Add(lblNombreRol);
            headerRow.Children.Add(namesStack);

            btnSalir = new Image
            {
                StyleId = "btnSalir",
                Margin = new Thickness(0),
                HeightRequest = 55,
                WidthRequest = 55
            };
            btnSalir.SetOnAppTheme<ImageSource>(Image.SourceProperty, "ic_salir.png", "ic_salirD.png");
            btnSalir.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            btnSalir.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);
            var logoutTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            logoutTap.Tapped += btnSalir_Clicked;
            btnSalir.GestureRecognizers.Add(logoutTap);
            headerRow.Children.Add(btnSalir);

            headerInnerFrame.Content = headerRow;
            headerFrame.Content = headerInnerFrame;
            headerStack.Children.Add(headerFrame);
            grid.Children.Add(headerStack);

            // Action buttons
            st_botones = new StackLayout { StyleId = "st_botones", Padding = new Thickness(20) };
            Grid.SetRow(st_botones, 1);

            var buttonsFrame = new Frame
            {
                HeightRequest = 70,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                CornerRadius = 15
            };
            buttonsFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("colorTituloL"), ResourceColor("colorTextoD"));

            var buttonsInnerFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                CornerRadius = isAndroid ? 15 : 0
            };
            buttonsInnerFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("colorTituloL"), ResourceColor("colorTextoD"));

            var buttonsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            btnCapturar = new ImageButton { StyleId = "btnCapturar", Source = "ic_scan2", HeightRequest = 50, WidthRequest = 50 };
            btnCapturar.Clicked += btnCapturar_Clicked;
            buttonsRow.Children.Add(CreateButtonFrame(btnCapturar));
            buttonsRow.Children.Add(new Image { WidthRequest = 35 });

            btnVerificar = new ImageButton { StyleId = "btnVerificar", Source = "ic_Aceptar_1", HeightRequest = 50, WidthRequest = 50 };
            btnVerificar.Clicked += btnVerificar_Clicked;
            buttonsRow.Children.Add(CreateButtonFrame(btnVerificar));
            buttonsRow.Children.Add(new Image { WidthRequest = 35 });

            btnSincronizar = new ImageButton { StyleId = "btnSincronizar", Source = "ic_history2", HeightRequest = 50, WidthRequest = 50 };
            btnSincronizar.Clicked += btnSincronizar_Clicked;
            buttonsRow.Children.Add(CreateButtonFrame(btnSincronizar));

            buttonsInnerFrame.Content = buttonsRow;
            buttonsFrame.Content = buttonsInnerFrame;
            st_botones.Children.Add(buttonsFrame);
            grid.Children.Add(st_botones);

            root.Children.Add(grid);

            // Grouped list of captures
            var scroll = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand };
            var listStack = new StackLayout();

            var listFrame = new Frame
            {
                HasShadow = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = isAndroid ? 7 : 0
            };
            listFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            lvCapturas = new ListView
            {
                StyleId = "lvCapturas",
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("Key")
            };
            lvCapturas.SetBinding(ListView.ItemsSourceProperty, "grupoCapturas");
            lvCapturas.ItemSelected += ListView_ItemSelected;
            lvCapturas.ItemTapped += ListView_ItemTapped;
            lvCapturas.SetAppThemeColor(ListView.SeparatorColorProperty, ResourceColor("colorTituloL"), ResourceColor("colorTituloD"));
            lvCapturas.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            lvCapturas.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty, Brush.White, Brush.Black);
            lvCapturas.GroupHeaderTemplate = CreateGroupHeaderTemplate();
            lvCapturas.ItemTemplate = new DataTemplate(CreateContainerCell);

            listFrame.Content = lvCapturas;
            listStack.Children.Add(listFrame);
            scroll.Content = listStack;
            root.Children.Add(scroll);

            Content = root;
        }

        private static Frame CreateButtonFrame(ImageButton button)
        {
            var frame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                HasShadow = false,
                Content = button
            };
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("colorTituloL"), ResourceColor("colorTextoD"));
            return frame;
        }

        /// <summary>
        /// Casts an application-level resource to Color, so any key passed here must exist there
        /// and hold a Color, or the call throws.
        /// </summary>
        private static Color ResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }
    }
}
