/*
 * Lays out a ListBox's items as a horizontal carousel centred on the selected item, and keeps
 * containers only for a window of items around that selection. MeasureOverride finds the owning
 * ListBox five visual levels up and hooks its SelectionChanged once, so each new selection
 * triggers a re-measure. It realizes containers for the range given by GetVisibleRange and drops
 * the rest through CleanUpItems. ArrangeOverride places earlier items to the left, later items to
 * the right and the selected one at double size in front, setting each child's Angle and Z-index.
 * The IScrollInfo members track a vertical offset applied through a TranslateTransform.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
namespace Calrorio
{
    internal class VirtualizingCarouselPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Set once the SelectionChanged handler is attached; MeasureOverride runs many times, and
        /// without this each run would add another handler.
        /// </summary>
        private bool _eventHooked;
        private ScrollViewer _owner;

        /// <summary>
        /// Up and Down are marked handled without scrolling anything, so they stop bubbling to the
        /// owning controls; other keys get the base handling.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Down:
                case Key.Up:
                    // Consume keys used for scrolling if handled.
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }
        private bool _canHScroll = false;
        private bool _canVScroll = false;
        /// <summary>
        /// Count of items realized after the first visible one, so GetVisibleRange yields at most
        /// 11 items, about five on each side of the selection.
        /// </summary>
        private int nHorizontalItemExtent = 10;
        /// <summary>
        /// Installed as the RenderTransform in the constructor; SetVerticalOffset moves the whole
        /// panel by writing its Y.
        /// </summary>
        private TranslateTransform _trans = new TranslateTransform();
        private Point _offset = new Point();
        private Size _extent = new Size(0, 0);
        private Size _viewport = new Size(0, 0);

        public VirtualizingCarouselPanel()
        {
            this.RenderTransform = _trans;
        }
        /// <summary>
        /// Attached double defaulting to 200; any change re-runs measure and arrange.
        /// </summary>
        public static readonly DependencyProperty ChildSizeProperty = DependencyProperty.RegisterAttached(
            "ChildSize", typeof(double), typeof(VirtualizingCarouselPanel), new FrameworkPropertyMetadata((double)200, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public double ChildSize
        {
            get { return (double)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }

        /// <summary>
        /// Attached int written on each arranged child: -55 left of the selection, 55 right of it
        /// and 0 for the selected item.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.RegisterAttached(
            "Angle", typeof(int), typeof(VirtualizingCarouselPanel), new UIPropertyMetadata(0));

        public int Angle
        {
            get { return (int)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public static void SetAngle(DependencyObject target, int value)
        {
            target.SetValue(AngleProperty, value);
        }

        public static int GetAngle(DependencyObject target)
        {
            return (int)target.GetValue(AngleProperty);
        }


        protected override Size MeasureOverride(Size availableSize)
        {
            ListBox owningListBox = GetListBox();
            if (_eventHooked == false && owningListBox != null)
            {
                owningListBox.SelectionChanged += (sender, e) =>
                {
                    InvalidateMeasure();
                };
                _eventHooked = true;
            }
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            UpdateScrollInfo(availableSize);

            if (owningListBox == null)
                return base.MeasureOverride(availableSize);

            // With no selection, item 0 is selected, which raises SelectionChanged and so another
            // measure through the hooked handler.
            if (owningListBox.SelectedIndex < 0)
                owningListBox.SelectedIndex = 0;

            int selectedIndex = owningListBox.SelectedIndex;

            int itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(selectedIndex, 0));

            // With 20 items and item 7 selected, items 2 through 12 are realized; with item 3
            // selected, 0 through 10.
            GetVisibleRange(selectedIndex, owningListBox.Items.Count, out int firstIndex, out int lastIndex);

            GeneratorPosition startPos = generator.GeneratorPositionFromIndex(firstIndex);

            // A non-zero offset means the first item has no container yet, so its slot is just
            // after the realized child at startPos.Index.
            int complexChildIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;
            using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                for (int i = firstIndex; i <= lastIndex; i++, ++complexChildIndex)
                {
                    bool newlyRealized;

                    // Get or create the child
                    UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;
                    // New containers go into the slot matching their item order, which keeps
                    // InternalChildren in item order. ArrangeOverride relies on this when it
                    // indexes children by item index minus the first realized index.
                    if (newlyRealized)
                    {
                        // Figure out if we need to insert the child at the end or somewhere in the middle
                        if (complexChildIndex >= children.Count)
                        {
                            AddInternalChild(child);
                        }
                        else
                        {
                            InsertInternalChild(complexChildIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }
                    else
                    {
                        // The child has already been created, let's be sure it's in the right spot
                        if (child != children[complexChildIndex])
                        {
                            MessageBox.Show("Wrong child was generated in VirtualizingCarouselPanel");
                        }
                    }

                    // Every realized child is measured at the side-panel size, including the
                    // selected one that ArrangeOverride draws at double size.
                    child.Measure(GetChildSize());
                }
            }

            // Containers outside the realized window are removed so the children stay contiguous.
            CleanUpItems(firstIndex, lastIndex);

            // Claims the whole space offered, so the carousel fills its viewport.
            return availableSize;
        }

        /// <summary>
        /// Panels are square, with height at 45% of the viewport height and Spacing at half the
        /// width. With a 600-high viewport each side panel is 270 square, and neighbours are 135
        /// apart.
        /// </summary>
        private double PanelWidth { get { return PanelHeight * 1; } }

        private double Spacing {  get { return PanelWidth / 2; } }


        public double PanelHeight { get { return ViewportHeight * 0.45; }  }

        /// <summary>
        /// Expects the ListBox exactly five parents up from this panel. Any other tree returns
        /// null, and measure and arrange then fall back to the base Panel behaviour.
        /// </summary>
        private ListBox GetListBox()
        {
            return VisualTreeHelper.GetParent(
                             VisualTreeHelper.GetParent(
                             VisualTreeHelper.GetParent(
                             VisualTreeHelper.GetParent(
                             VisualTreeHelper.GetParent(this)))))  as ListBox;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            try
            {
                IItemContainerGenerator generator = ItemContainerGenerator;

                UpdateScrollInfo(finalSize);

                ListBox owningListBox = GetListBox();
                if (owningListBox == null)
                    return base.ArrangeOverride(finalSize);

                if (owningListBox.SelectedIndex < 0)
                    owningListBox.SelectedIndex = 0;

                int startPosition = owningListBox.SelectedIndex;
                int childCount = this.Children.Count;
                if (childCount == 0)
                    return base.ArrangeOverride(finalSize);
                int zOrder = 10000;

                // Traced with a 1000 by 600 size and item 5 selected: panels are 270 square,
                // topOffset is 165, and x starts at 365, the left edge that centres one panel.
                double topOffset = (finalSize.Height - PanelHeight) / 2;

                double x = finalSize.Width / 2;
                x -= PanelWidth / 2;

                // Near the start of the list the layout shifts left by one spacing, and with item
                // 0 selected x is reset to one panel width from the left edge.
                if (startPosition < 3)
                    x -= Spacing;

                if (startPosition < 1)
                {
                    x = PanelWidth + 0;
                }

                int startIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(0, 0));

                // Earlier items step left one spacing each, starting one extra spacing away. In
                // the trace item 4 lands at 95 and item 3 at -40, which is clamped to 0, so
                // far-left items stack at the edge.
                for (int i = startIndex; i < startPosition; i++)
                {
                    double thisX = x - (startPosition - i) * Spacing - Spacing;

                    if (thisX < 0)
                        thisX = 0;

                    Rect rect = new Rect(thisX, topOffset, PanelWidth, PanelHeight);
                    this.InternalChildren[i - startIndex].Arrange(rect);


                    VirtualizingCarouselPanel.SetAngle(this.InternalChildren[i - startIndex], -55);

                    // Z-index rises toward the selection, so nearer items overlap farther ones.
                    Panel.SetZIndex(this.InternalChildren[i - startIndex], zOrder);
                    zOrder++;
                }
                // Children after the selection are walked from last to first so z-order again
                // rises toward the centre; in the trace item 6 lands at 635 and item 7 at 770.
                for (int i = this.Children.Count - 1; i > startPosition - startIndex; i--)
                {
                    int itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));

                    double thisX = x + (itemIndex - startPosition) * Spacing + Spacing;
                    Rect rect = new Rect(thisX, topOffset, PanelWidth, PanelHeight);
                    this.InternalChildren[i].Arrange(rect);

                    VirtualizingCarouselPanel.SetAngle(this.InternalChildren[i], 55);

                    Panel.SetZIndex(this.InternalChildren[i], zOrder);
                    zOrder++;

                }

                // The selected item is drawn at twice the panel size, so it moves left one spacing
                // and up half a panel height to stay centred. In the trace it spans 230 to 770
                // across and 30 to 570 down, centred on 500 by 300.
                x -= Spacing;
                topOffset -= PanelHeight * 0.5;

                var centerItem = this.InternalChildren[startPosition - startIndex];

                this.InternalChildren[startPosition - startIndex].Arrange(new Rect(x, topOffset, PanelWidth*2, PanelHeight*2));
                VirtualizingCarouselPanel.SetAngle(this.InternalChildren[startPosition - startIndex], 0);

                // 11000 lifts the selected item above the side items, whose Z-indices count up
                // from 10000.
                Panel.SetZIndex(this.InternalChildren[startPosition - startIndex], 11000);
            }
            catch (Exception e)
            {
                MessageBox.Show("exception in carousel panel" + e.Message);
            }

            // The base result is returned after the manual Arrange calls, including after an
            // exception has been shown.
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Walks children from last to first so each removal leaves the positions still to check
        /// unchanged. Any child whose item index is outside the inclusive range is removed from
        /// both the generator and the children.
        /// </summary>
        private void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
        {
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            for (int i = children.Count - 1; i >= 0; i--)
            {
                GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);
                if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
                {
                    generator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// Remove, Replace and Move drop the matching UI children so InternalChildren stays aligned
        /// with the generator; Add and Reset change nothing here.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }

        #region IScrollInfo Members

        public ScrollViewer ScrollOwner
        {
            get { return _owner; }
            set
            { _owner = value; }
        }

        public bool CanHorizontallyScroll {
            get { return _canHScroll; }
            set { _canHScroll = value; }
        }
        public bool CanVerticallyScroll {
            get { return _canVScroll; }
            set { _canVScroll = value; }
        }

        /// <summary>
        /// Returns the current viewport size, so the extent equals the last viewport; itemCount and
        /// availableSize do not affect it.
        /// </summary>
        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            return new Size(ViewportWidth, ViewportHeight);
        }

        /// <summary>
        /// The window starts half the extent before the selection, clamped at 0, and ends extent
        /// items later, clamped to the last item; with 8 items and item 6 selected it covers 1
        /// through 7.
        /// </summary>
        private void GetVisibleRange(int nSelectedIndex, int nItemCount, out int firstVisibleItemIndex, out int lastVisibleItemIndex)
        {
            if (nSelectedIndex == 0)
                firstVisibleItemIndex = nSelectedIndex;
            else
            {
                firstVisibleItemIndex = nSelectedIndex - nHorizontalItemExtent / 2;
                if (firstVisibleItemIndex < 0)
                    firstVisibleItemIndex = 0;
            }

            if (firstVisibleItemIndex + nHorizontalItemExtent < nItemCount)
                lastVisibleItemIndex = firstVisibleItemIndex + nHorizontalItemExtent;
            else
                lastVisibleItemIndex = nItemCount - 1;
        }

        private Size GetChildSize()
        {
            return new Size(PanelWidth, PanelHeight);
        }

        /// <summary>
        /// The extent is computed from _viewport before _viewport is updated, so it matches the
        /// previous pass's size. Each change to either size tells the owning ScrollViewer to
        /// re-query these values.
        /// </summary>
        private void UpdateScrollInfo(Size availableSize)
        {
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);

            int itemCount = (itemsControl.HasItems) ? itemsControl.Items.Count : 0;
            Size extent = CalculateExtent(availableSize, itemCount);
            if (extent != _extent)
            {
                _extent = extent;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }
        
            if (availableSize != _viewport)
            {
                _viewport = availableSize;
                if (_owner != null)
                    _owner.InvalidateScrollInfo();
            }
        }

        public double ExtentHeight { get { return _extent.Height; } }
        public double ExtentWidth { get { return _extent.Width; } }

        /// <summary>
        /// Gets the horizontal offset of the scrolled content.
        /// </summary>
        public double HorizontalOffset { get { return _offset.X; } }

        /// <summary>
        /// Gets the vertical offset of the scrolled content.
        /// </summary>
        public double VerticalOffset { get { return _offset.Y; } }

        /// <summary>
        /// Gets the vertical size of the viewport for this content.
        /// </summary>
        public double ViewportHeight { get { return _viewport.Height; } }
        /// <summary>
        /// Gets the horizontal size of the viewport for this content.
        /// </summary>
        public double ViewportWidth { get { return _viewport.Width; } }

        /// <summary>
        /// Line up using the keypad.
        /// </summary>
        public void LineUp()
        {
            // Ten pixels per line; SetVerticalOffset clamps the result.
            SetVerticalOffset(this.VerticalOffset - 10);
        }

        /// <summary>
        /// Line down using the keypad.
        /// </summary>
        public void LineDown()
        {
            SetVerticalOffset(this.VerticalOffset + 10);
        }

        /// <summary>
        /// Scroll up one page using the keypad or by clicking above the thumb on the scroll bar.
        /// </summary>
        public void PageUp()
        {
            SetVerticalOffset(this.VerticalOffset - _viewport.Height);
        }

        /// <summary>
        /// Scroll down one page using the keypad or by clicking below the thumb on the scroll bar.
        /// </summary>
        public void PageDown()
        {
            SetVerticalOffset(this.VerticalOffset + _viewport.Height);
        }

        /// <summary>
        /// Scroll up using the mouse wheel.
        /// </summary>
        public void MouseWheelUp()
        {
            SetVerticalOffset(this.VerticalOffset - 10);
        }

        /// <summary>
        /// Scroll down using the mouse wheel.
        /// </summary>
        public void MouseWheelDown()
        {
            SetVerticalOffset(this.VerticalOffset + 10);
        }

        /// <summary>
        /// Throws an <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public void LineLeft()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws an <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public void LineRight()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns an empty rectangle.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        /// <summary>
        /// Throws an <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public void MouseWheelLeft()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws an <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public void MouseWheelRight()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws an <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public void PageLeft()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws an <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public void PageRight()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws an <see cref="System.InvalidOperationException"/>.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Set the vertical offset to the number of pixels specified.
        /// </summary>
        /// <param name="offset">The vertical offset.</param>
        public void SetVerticalOffset(double offset)
        {
            // Clamps into 0 through extent minus viewport: with extent 1000 and viewport 600, 500
            // becomes 400 and -20 becomes 0. When the viewport is at least as tall as the extent,
            // every offset becomes 0.
            if (offset < 0 || _viewport.Height >= _extent.Height)
                offset = 0;
            else
            {
                if (offset + _viewport.Height >= _extent.Height)
                    offset = _extent.Height - _viewport.Height;
            }
            _offset.Y = offset;

            if (_owner != null)
                _owner.InvalidateScrollInfo();

            // The negative Y shifts the panel's rendering up by the offset.
            _trans.Y = -offset;

            // Force us to realize the correct children
            InvalidateMeasure();
        }

        #endregion
    }

}
