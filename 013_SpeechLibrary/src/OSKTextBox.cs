using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SpeechLibrary
{
    /// <summary>
    /// Replaces the TextBox's own automation peer with a plain FrameworkElementAutomationPeer, so
    /// automation sees a generic element rather than an editable text pattern.
    /// </summary>
    public class OSKTextBox : TextBox
    {
        /// <summary>
        /// Overriding the OnCreateAutomationPeer method to supply a plain FrameworkElementAutomationPeer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FrameworkElementAutomationPeer(this);
        }
    }
}
