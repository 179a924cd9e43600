/*
 * Stores four values for one displayed item (a thumbnail link, an owner avatar link, an owner name
 * and a subject) as WPF dependency properties, so each can be bound and styled. Each static field
 * registers one property with a null default, and the matching instance property reads and writes
 * it through GetValue and SetValue.
 */
using System;
using System.Windows;

namespace EllaFen
{
    public class TestData : DependencyObject
    {
        /// <summary>
        /// With a null default, Thumbnail reads null until something sets it.
        /// </summary>
        public static readonly DependencyProperty ThumbnailProperty =
            DependencyProperty.Register("Thumbnail", typeof(Uri), typeof(TestData), new FrameworkPropertyMetadata(null));

        public Uri Thumbnail
        {
            // The cast holds because registration fixes the value type as Uri, and SetValue
            // refuses values of any other type.
            get { return (Uri)GetValue(ThumbnailProperty); }
            set { SetValue(ThumbnailProperty, value); }
        }

        public static readonly DependencyProperty OwnerAvatarProperty =
            DependencyProperty.Register("OwnerAvatar", typeof(Uri), typeof(TestData), new FrameworkPropertyMetadata(null));

        public Uri OwnerAvatar
        {
            get { return (Uri)GetValue(OwnerAvatarProperty); }
            set { SetValue(OwnerAvatarProperty, value); }
        }

        public static readonly DependencyProperty OwnerNameProperty =
            DependencyProperty.Register("OwnerName", typeof(string), typeof(TestData), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// This wrapper reads and writes the property registered as "OwnerName", so code using Name
        /// and bindings to OwnerName share one stored value.
        /// </summary>
        public string Name
        {
            get { return (string)GetValue(OwnerNameProperty); }
            set { SetValue(OwnerNameProperty, value); }
        }

        public static readonly DependencyProperty SubjectProperty =
            DependencyProperty.Register("Subject", typeof(string), typeof(TestData), new FrameworkPropertyMetadata(null));

        public string Subject
        {
            get { return (string)GetValue(SubjectProperty); }
            set { SetValue(SubjectProperty, value); }
        }
    }
}
