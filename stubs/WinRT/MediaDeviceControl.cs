// Stand-in for WinRT Windows.Media.Devices on .NET Framework (not served by any registry): the camera control values VideoSettingsPage reads and sets. No device answers, so every Try* reports false.
namespace Windows.Media.Devices
{
    public sealed partial class MediaDeviceControlCapabilities
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Default { get; set; }
        public bool AutoModeSupported { get; set; }
    }

    public sealed partial class MediaDeviceControl
    {
        public bool TryGetValue(out double value)
        {
            value = Capabilities.Default;
            return false;
        }

        public bool TrySetValue(double value) => false;

        public bool TryGetAuto(out bool value)
        {
            value = false;
            return false;
        }

        public bool TrySetAuto(bool value) => false;
    }
}
