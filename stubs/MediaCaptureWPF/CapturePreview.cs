// Stand-in for MediaCaptureWPF (not served by any registry): the WPF image source that shows a
// MediaCapture preview. The camera is a device and is not rebuilt: the image stays empty.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Windows.Media.Capture;

namespace MediaCaptureWPF
{
    public class CapturePreview : D3DImage
    {
        private readonly MediaCapture _capture;

        public CapturePreview(MediaCapture capture)
        {
            _capture = capture;
        }

        public Task StartAsync() => Task.CompletedTask;

        protected override Freezable CreateInstanceCore() => new CapturePreview(_capture);
    }
}
