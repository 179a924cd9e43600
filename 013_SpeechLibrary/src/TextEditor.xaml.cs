/*
 * A user control that, each time it becomes visible, sizes its FinalCut element to its own Height
 * and takes keyboard focus.
 */
using System.Windows.Controls;
using System.Windows;

namespace SpeechLibrary
{
    /// <summary>
    /// Interaction logic for TextEditor.xaml
    /// </summary>
    public partial class TextEditor : UserControl
    {
        public TextEditor()
        {
            InitializeComponent();

            this.IsVisibleChanged += TextEditor_IsVisibleChanged;
        }

        private void TextEditor_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler fires on hiding as well as showing, so it acts only on becoming visible.
            if (this.IsVisible)
            {
                FinalCut.Height = this.Height;
                this.Focus();
            }
        }
    }
}
