/*
 * Defines nine WPF routed commands, each tied to one Alt plus function-key shortcut from Alt+F4
 * through Alt+F12, so that menu items, buttons and key presses can all share one command object.
 * The commands hold no behavior: a routed command only raises CanExecute and Executed events that
 * travel up the element tree from the focused element. An ancestor needs a CommandBinding for that
 * command before anything runs, and without one the command reports that it cannot execute, which
 * disables controls that use it.
 */
using System.Windows.Input;

namespace EllaFen
{
    public static class CustomCommands
    {
        /// <summary>
        /// Each command passes the same string as its text and its name. The text is what a menu
        /// item shows when it uses the command, and typeof(CustomCommands) registers this class as
        /// the owner.
        /// </summary>
        public static readonly RoutedUICommand Split = new RoutedUICommand
        (
                "Split",
                "Split",
                typeof(CustomCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F4, ModifierKeys.Alt)
                }
        );
        /// <summary>
        /// The gesture collection is fixed when the field is first initialized, so this command
        /// always uses Alt+F5 unless code later changes its InputGestures.
        /// </summary>
        public static readonly RoutedUICommand Cut = new RoutedUICommand
       (
               "Cut",
               "Cut",
               typeof(CustomCommands),
               new InputGestureCollection()
               {
                    new KeyGesture(Key.F5, ModifierKeys.Alt)
               }
       );
        public static readonly RoutedUICommand Swap = new RoutedUICommand
        (
                "Swap",
                "Swap",
                typeof(CustomCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F6, ModifierKeys.Alt)
                }
          );
        public static readonly RoutedUICommand Open = new RoutedUICommand
        (
                "Open",
                "Open",
                typeof(CustomCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F7, ModifierKeys.Alt)
                }
          );
        /// <summary>
        /// Alt+F8 triggers this command only where a CommandBinding for it lies on the route from
        /// the focused element.
        /// </summary>
        public static readonly RoutedUICommand Close = new RoutedUICommand
        (
                "Close",
                "Close",
                typeof(CustomCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F8, ModifierKeys.Alt)
                }
          );
        public static readonly RoutedUICommand Convert = new RoutedUICommand
        (
                "Convert",
                "Convert",
                typeof(CustomCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F9, ModifierKeys.Alt)
                }
          );
        public static readonly RoutedUICommand Attach = new RoutedUICommand
        (
                "Attach",
                "Attach",
                typeof(CustomCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F10, ModifierKeys.Alt)
                }
          );
        public static readonly RoutedUICommand Info = new RoutedUICommand
        (
                "Info",
                "Info",
                typeof(CustomCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F11, ModifierKeys.Alt)
                }
          );
        /// <summary>
        /// The last command takes Alt+F12, so the nine shortcuts cover F4 to F12 with no gaps and
        /// no repeats.
        /// </summary>
        public static readonly RoutedUICommand Delete = new RoutedUICommand
        (
                "Delete",
                "Delete",
                typeof(CustomCommands),
                new InputGestureCollection()
                {
                    new KeyGesture(Key.F12, ModifierKeys.Alt)
                }
           );
    }


}
