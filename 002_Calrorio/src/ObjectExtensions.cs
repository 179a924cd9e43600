using System.Windows.Controls;

namespace Calrorio
{
    public static class ObjectExtensions
    {
        /// <summary>The event sender as a Button, or null when it is none.</summary>
        public static Button AsButton(this object sender)
        {
            return sender as Button;
        }
    }
}
