namespace SpeechLibrary
{
    /// <summary>
    /// The dictation page the mail client opens: the assistant page, which opens on its dictation
    /// panel, under the name that caller uses.
    /// </summary>
    public class DictationPage : AskPage
    {
        /// <summary>
        /// Shows another face, as the page's own Random button does.
        /// </summary>
        public void RandomFace()
        {
            _ = RunCommand("randomface");
        }
    }
}
