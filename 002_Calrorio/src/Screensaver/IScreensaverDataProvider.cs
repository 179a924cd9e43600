/*
 * Interface for providers exposing an Id, a DisplayName and a Collect method returning a
 * ScreensaverDataList.
 */
using TelmeTo;

namespace Calrorio.Screensaver
{
    public interface IScreensaverDataProvider
    {
        string Id { get; }

        string DisplayName { get; }

        ScreensaverDataList Collect();
    }
}
