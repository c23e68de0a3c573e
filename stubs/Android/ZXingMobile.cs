// Stand-in for ZXing.Net.Mobile (ZXing.Mobile): there is no camera. A scanning view registers with
// the host, and the text the Device "shows" the camera (`scan TEXT`) comes back as a decoded QR code,
// as the real scanner reports it (ZXing.Result from the real ZXing.Net package).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public bool? AutoRotate { get; set; }
    }

    public class ZXingSurfaceView : View
    {
        private MobileBarcodeScanningOptions m_options;
        private Action<string> m_scanner;

        public ZXingSurfaceView(Activity activity, MobileBarcodeScanningOptions options) : base(activity)
        {
            m_options = options ?? new MobileBarcodeScanningOptions();
        }

        public bool IsTorchOn { get; private set; }
        public bool IsAnalyzing { get { return m_scanner != null; } }

        // Without the camera permission the scanner does not start, as ZXing.Net.Mobile's.
        public void StartScanning(Action<Result> scanResultCallback, MobileBarcodeScanningOptions options = null)
        {
            if (options != null)
            {
                m_options = options;
            }
            if (Android.Host.DeniedPermissions.Contains(Android.Manifest.Permission.Camera))
            {
                return;
            }
            StopScanning();
            // Every code the camera is shown is a QR code; one the options do not look for is not decoded.
            m_scanner = sText =>
            {
                if (m_options.PossibleFormats != null && m_options.PossibleFormats.Count > 0 && !m_options.PossibleFormats.Contains(BarcodeFormat.QR_CODE))
                {
                    return;
                }
                scanResultCallback(new Result(sText, null, null, BarcodeFormat.QR_CODE));
            };
            lock (Android.Host.Scanners)
            {
                Android.Host.Scanners.Add(m_scanner);
            }
        }

        public void StopScanning()
        {
            if (m_scanner == null)
            {
                return;
            }
            lock (Android.Host.Scanners)
            {
                Android.Host.Scanners.Remove(m_scanner);
            }
            m_scanner = null;
        }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        internal override string Describe()
        {
            if (m_scanner == null)
            {
                return Android.Host.DeniedPermissions.Contains(Android.Manifest.Permission.Camera) ? "[Camera] no permission" : "[Camera] off";
            }
            return "[Camera] scanning…" + (IsTorchOn ? " (torch on)" : "");
        }
    }
}
