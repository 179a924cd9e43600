/*
 * Holds one slide-show entry: its content (alert HTML, text, credits, image or video file name),
 * its position, size, margins and brushes, and a derived Type that decides how the page plays it.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace EllaFen
{
	public class SlideShowElement
	{
		public enum ElementType
		{
			Alert,
			Text,
			Image,
			Video
		}	
		public string Alert { get; set; }
		public int Delay { get; set; }

		public string Text { get; set; }
		public string Credits { get; set; }
		public string CreditsHtml { get; set; }
		public string Error { get; set; }

		public string ImageFileName { get; set; }
		public string VideoFileName { get; set; }

		public int Left { get; set; }
		public int Top { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }
		public int LeftMargin { get; set; }
		public int RightMargin { get; set; }
		public int TopMargin { get; set; }
		public int BottomMargin { get; set; }

		public ImageSource Image { get; set; }
		public Brush GauzeBrush { get; set; }
		public Brush BackgroundBrush { get; set; }
		public Brush ForegroundBrush { get; set; }
		public bool OverlapPrevious { get; set; }
		public bool NextOneStartsNow { get; set; }
        public VerticalAlignment VerticalTextAlignment { get; set; } = VerticalAlignment.Center;

        /// <summary>
        /// Derived from whichever content field is filled, checked in a fixed priority: alert, then
        /// video, then image, otherwise text. An entry with both ImageFileName and VideoFileName
        /// counts as Video, and any non-empty Alert wins over everything.
        /// </summary>
        public ElementType Type
		{
			get
			{
				if (!String.IsNullOrEmpty(Alert)) return ElementType.Alert;
				if (!String.IsNullOrEmpty(VideoFileName)) return ElementType.Video;
				if (!String.IsNullOrEmpty(ImageFileName)) return ElementType.Image;
				return ElementType.Text;
			}
		}
	}
}
