namespace Calrorio
{
    /// <summary>
    /// The voice recorder of the attach-voice page: 003's AudioRecorder (record, pause, play,
    /// MP3 export) under the name this program gives it.
    /// </summary>
    public class VoiceRecorder : RecorderLibrary.AudioRecorder
    {
    }
}
