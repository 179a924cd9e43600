using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EllaFen
{
    /// <summary>
    /// Page that shows a short title, a numbered list of steps, and clickable action
    /// buttons. The host decides what each button does by supplying an onCommand
    /// callback that receives the button's CommandId.
    /// </summary>
    public partial class BrowserInstructionsPage : Page
    {
        private Action<string> _onCommand;

        public BrowserInstructionsPage(BrowserInstructions instructions, Action<string> onCommand)
        {
            InitializeComponent();
            _onCommand = onCommand;

            // A null title shows as empty text.
            TitleText.Text = instructions.Title ?? "";

            // Pre-number the steps for the template
            var items = new List<StepItem>();
            // Steps are numbered from 1, so the third entry displays as "3".
            for (int i = 0; i < instructions.Steps.Count; i++)
                items.Add(new StepItem { Number = (i + 1).ToString(), Text = instructions.Steps[i] });
            StepsList.ItemsSource = items;

            // Build one rounded button per command.
            foreach (var cmd in instructions.Commands)
            {
                var btn = new Button
                {
                    Content = cmd.Label,
                    Tag = cmd.CommandId,
                    Height = 34,
                    FontSize = 13,
                    Cursor = Cursors.Hand,
                    Margin = new Thickness(0, 4, 0, 4),
                    Foreground = Brushes.White,
                    Background = new SolidColorBrush(Color.FromRgb(0x7c, 0x4d, 0xff)),
                    BorderThickness = new Thickness(0)
                };
                // An implicit Border style inside the button rounds the template's border to a
                // 4-pixel radius.
                btn.Resources.Add(typeof(Border),
                    new Style(typeof(Border))
                    { Setters = { new Setter(Border.CornerRadiusProperty, new CornerRadius(4)) } });
                btn.Click += CommandButton_Click;
                CommandButtons.Children.Add(btn);
            }
        }

        private void CommandButton_Click(object sender, RoutedEventArgs e)
        {
            // The command id travels in Tag; a button whose Tag is not a string, or a null id,
            // raises nothing.
            string cmd = (sender as Button)?.Tag as string;
            if (cmd != null)
                _onCommand?.Invoke(cmd);
        }

        /// <summary>
        /// Template binding target; Number is a string so it renders exactly as built.
        /// </summary>
        private class StepItem
        {
            public string Number { get; set; }
            public string Text { get; set; }
        }
    }
}
