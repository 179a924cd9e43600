using System.Collections.Generic;

namespace EllaFen
{
    /// <summary>
    /// Description page content: a title, a list of steps and the command buttons to show.
    /// </summary>
    public class BrowserInstructions
    {
        /// <summary>
        /// May be null; the instructions page shows it as empty.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Initialized empty so a page with no steps or commands still builds without a null check.
        /// </summary>
        public List<string> Steps { get; set; } = new List<string>();
        public List<BrowserInstructionCommand> Commands { get; set; } = new List<BrowserInstructionCommand>();
    }

    public class BrowserInstructionCommand
    {
        /// <summary>
        /// Shown as the button text.
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// Identifies the action the host should take when this button is clicked.
        /// </summary>
        public string CommandId { get; set; }
    }
}
