/*
 * Turns a button click inside the control into a ButtonClick event carrying the control's
 * DataContext to subscribers.
 */
using System.Windows;
using System.Windows.Controls;

namespace EllaFen
{
	/// <summary>
	/// Interaction logic for RatingsAndCommentsAttachment.xaml
	/// </summary>
	public partial class RatingsAndCommentsAttachment : UserControl
	{
		public RatingsAndCommentsAttachment()
		{
			InitializeComponent();
		}
		
		public delegate void ButtonClickDelegate(RatingsAndCommentsData data);

		public event ButtonClickDelegate ButtonClick;

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			if( ButtonClick != null )
            {
				// The as cast passes null when DataContext is unset or of another type, so
				// handlers must accept null.
				ButtonClick.Invoke(DataContext as RatingsAndCommentsData);
            }
		}
	}
}
