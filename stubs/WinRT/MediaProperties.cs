// Stand-in for the WinRT Windows.Media.MediaProperties types (no WinRT projection for net48 is served):
// encoding descriptions of a capture stream and the recording profile.
namespace Windows.Media.MediaProperties
{
    public interface IMediaEncodingProperties
    {
        string Subtype { get; set; }
    }

    public sealed class MediaRatio
    {
        public uint Numerator { get; set; }

        public uint Denominator { get; set; }
    }

    public sealed class VideoEncodingProperties : IMediaEncodingProperties
    {
        public string Subtype { get; set; }

        public uint Width { get; set; }

        public uint Height { get; set; }

        public uint Bitrate { get; set; }

        public MediaRatio FrameRate { get; } = new MediaRatio();
    }

    public enum VideoEncodingQuality
    {
        Auto
    }

    public sealed class MediaEncodingProfile
    {
        public static MediaEncodingProfile CreateMp4(VideoEncodingQuality quality) => new MediaEncodingProfile();
    }
}
