using System.Collections.Generic;

namespace SpeechLibrary
{
    /// <summary>
    /// One assistant mode offered in the ask pages' tab bar; the button's Tag carries Id and its
    /// text is Label.
    /// </summary>
    public class PromptTab
    {
        public string Id { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// The modes offered, the first being the one active when a page opens.
        /// </summary>
        public static List<PromptTab> GetDefaultTabs()
        {
            return new List<PromptTab>
            {
                new PromptTab { Id = "ask", Label = "Ask" },
                new PromptTab { Id = "files", Label = "Files" },
                new PromptTab { Id = "email", Label = "Email" },
                new PromptTab { Id = "translate", Label = "Translate" },
                new PromptTab { Id = "summarize", Label = "Summarize" }
            };
        }
    }
}
