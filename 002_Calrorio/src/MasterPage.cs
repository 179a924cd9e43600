/*
 * Defines a lookless control whose page title, abstract and body are bindable dependency
 * properties of type object, so a theme template can lay them out.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calrorio
{
    public class MasterPage : Control
    {
        public static readonly DependencyProperty PageTitleProperty;
        public static readonly DependencyProperty PageAbstractProperty;
        public static readonly DependencyProperty ContentProperty;

        static MasterPage()
        {
            // Because the type is object, strings or whole element trees can be set; the default
            // metadata gives each property a null default.
            MasterPage.PageTitleProperty = DependencyProperty.Register("PageTitle", typeof(object), typeof(MasterPage), new UIPropertyMetadata());
            MasterPage.PageAbstractProperty = DependencyProperty.Register("PageAbstract", typeof(object), typeof(MasterPage), new UIPropertyMetadata());
            MasterPage.ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(MasterPage), new UIPropertyMetadata());
			// Overriding the default style key makes WPF look for a style keyed by MasterPage in
			// the theme resources instead of Control's.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MasterPage), new FrameworkPropertyMetadata(typeof(MasterPage)));
        }
        public object PageTitle
		{
			get
			{
				return this.GetValue(MasterPage.PageTitleProperty);
			}
			set
			{
				this.SetValue(MasterPage.PageTitleProperty, value);
			}
		}
        public object PageAbstract
        {
            get
            {
                return this.GetValue(MasterPage.PageAbstractProperty);
            }
            set
            {
                this.SetValue(MasterPage.PageAbstractProperty, value);
            }
        }
        
		/// <summary>
		/// Backed by ContentProperty, which is registered on MasterPage itself.
		/// </summary>
		public object Content
		{
			get
			{
				return this.GetValue(MasterPage.ContentProperty);
			}
			set
			{
				this.SetValue(MasterPage.ContentProperty, value);
			}
		}
    }
}
