/*
 * Wraps a ZXing scanner view for the seal check. The owner sets OnFindResult, changes the step
 * label with GoToFirstStep and GoToNextStep, and calls Resume when it is ready for the next code.
 */
using System;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace SealCheck.Views
{
    /// <summary>
    /// The seal check's scanner page: each code read goes to OnFindResult and pauses the scanner until
    /// Resume.
    /// </summary>
    public class ScanPage : ContentPage
    {
        private readonly ZXingScannerView scanner = new ZXingScannerView { StyleId = "scanner" };
        private readonly Label lblPaso = new Label { StyleId = "lblPaso", Text = "Escanee el contenedor", FontSize = 18 };

        public Action<Result> OnFindResult { get; set; }

        public ScanPage()
        {
            scanner.OnScanResult += (result) =>
            {
                // Analyzing stops before the callback runs, so a code held in front of the camera
                // is not reported again until Resume is called.
                scanner.IsAnalyzing = false;
                OnFindResult?.Invoke(result);
            };

            Content = new StackLayout { Padding = new Thickness(10), Children = { BackImage.Create(this), lblPaso, scanner } };
        }

        public void GoToFirstStep()
        {
            lblPaso.Text = "Escanee el contenedor";
        }

        public void GoToNextStep()
        {
            lblPaso.Text = "Escanee los sellos";
        }

        public void Resume()
        {
            scanner.IsAnalyzing = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Appearing restarts both the camera and reading, which also clears any pause left
            // from before. Disappearing stops the camera.
            scanner.IsScanning = true;
            scanner.IsAnalyzing = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            scanner.IsScanning = false;
        }
    }
}
