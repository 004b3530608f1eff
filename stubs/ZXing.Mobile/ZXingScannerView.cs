// Stand-in for the ZXing.Mobile camera barcode scanner. There is no camera here: the phone host's
// `scan CODE` command hands the code to the open scanner, which reports it as a ZXing.Result.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Mobile
{
    public class ZXingScannerView : View
    {
        public event Action<Result> OnScanResult;

        public bool IsScanning { get; set; }

        /// <summary>A paused scanner (false) ignores what the camera sees.</summary>
        public bool IsAnalyzing { get; set; }

        /// <summary>What the camera sees; reported when the scanner runs and analyses.</summary>
        public bool Read(string code)
        {
            if (!IsScanning || !IsAnalyzing) return false;
            OnScanResult?.Invoke(new Result(code, null, null, BarcodeFormat.QR_CODE));
            return true;
        }
    }
}
