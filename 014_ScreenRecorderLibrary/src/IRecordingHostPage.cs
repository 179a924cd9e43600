/*
 * Declares the callbacks a hosting page supplies: cancel, attach a described file, show items.
 */
namespace ScreenRecorderLibrary
{
    public interface IRecordingHostPage
    {
        void Cancel();

        void AttachFile(string filePath, string description);

        void ShowItemsList();
    }
}
