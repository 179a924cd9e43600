/*
 * Declares enumerations for image metadata such as color representation, exposure mode, flash,
 * white balance and gradient follow direction, all numbered implicitly from zero.
 */
namespace Calrorio.Controls
{
    public enum ColorRepresentation
    {
        sRGB,
        Uncalibrated
    }

    public enum ExposureMode
    {
        Manual,
        NormalProgram,
        AperturePriority,
        ShutterPriority,
        LowSpeedMode,
        HighSpeedMode,
        PortraitMode,
        LandscapeMode,
        Unknown
    }

    public enum FlashMode
    {
        FlashFired,
        FlashDidNotFire
    }

    public enum GradientFollowDirection
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    /// <summary>
    /// Unknown is the last member, so a default WhiteBalanceMode is Daylight; ExposureMode behaves
    /// the same, defaulting to Manual.
    /// </summary>
    public enum WhiteBalanceMode
    {
        Daylight,
        Fluorescent,
        Tungsten,
        Flash,
        StandardLightA,
        StandardLightB,
        StandardLightC,
        D55,
        D65,
        D75,
        Other,
        Unknown
    }
}
