/*
 * Renders a string as one small text block per space-separated word, each with its own scale,
 * translate and rotate transforms, and drives them with two storyboards. Implode animates every
 * word from its transformFactors values to rest and fades it in, and explode plays the same
 * animations reversed. Changing Text or IsInitiallyExploded rebuilds the words and storyboards at
 * once, while changing Duration only marks them dirty for the next Implode or Explode to rebuild.
 * Each storyboard raises Imploded or Exploded when it completes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calrorio
{
    public partial class ExplodingTextControl : UserControl, IComponentConnector
    {
        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ExplodingTextControl),
                new PropertyMetadata(OnTextChanged));

        /// <summary>
        /// This also rebuilds through OnTextChanged, because this value decides whether new words
        /// start at their scattered transform values or at rest.
        /// </summary>
        public static DependencyProperty IsInitiallyExplodedProperty =
            DependencyProperty.Register("IsInitiallyExploded", typeof(bool), typeof(ExplodingTextControl),
                new PropertyMetadata(true, OnTextChanged));

        /// <summary>
        /// A Duration change does not rebuild at once, so the existing storyboards keep the old
        /// duration until the next Implode or Explode. The default is five seconds.
        /// </summary>
        public static DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(Duration), typeof(ExplodingTextControl),
                new PropertyMetadata(new Duration(new TimeSpan(0,0,5)), OnDeferredPropertyChanged));
        
        /// <summary>
        /// This is set by a Duration change, cleared at the end of CreateStoryboardsFromText, and
        /// checked by RecreateStoryboardsIfDirty.
        /// </summary>
        private bool deferredPropertyChanged;
        private Storyboard implodeStoryboard;
        private Storyboard explodeStoryboard;
        private TransformFactors transformFactors;
        private const double MAX_SHADOW_DEPTH = 20;

        public event EventHandler Exploded;
        public event EventHandler Imploded;

        public ExplodingTextControl()
        {
            InitializeComponent();
            transformFactors = new TransformFactors();
        }

        public Brush Foreground
        {
            get { return this.txtText.Foreground; }
            set { this.txtText.Foreground = value; }
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsInitiallyExploded
        {
            get { return (bool) GetValue(IsInitiallyExplodedProperty); }
            set { SetValue(IsInitiallyExplodedProperty, value); }
        }

        public Duration Duration
        {
            get { return (Duration) GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public void Implode()
        {
            // Stopping both first means a call during a running animation restarts it instead of
            // leaving two storyboards driving the same transforms.
            StopStoryboards();
            RecreateStoryboardsIfDirty();

            implodeStoryboard.Begin();
        }

        public void Explode()
        {
            StopStoryboards();
            RecreateStoryboardsIfDirty();

            explodeStoryboard.Begin();
        }

        private void RecreateStoryboardsIfDirty()
        {
            // The null checks cover a control whose Text was never set, where no change callback
            // has built the storyboards yet.
            if (deferredPropertyChanged || implodeStoryboard == null || explodeStoryboard == null)
            {
                CreateStoryboardsFromText();
            }
        }

        private void StopStoryboards()
        {
            if (explodeStoryboard != null)
                explodeStoryboard.Stop();

            if (implodeStoryboard != null)
                implodeStoryboard.Stop();
        }

        private void CreateStoryboardsFromText()
        {
            // Each rebuild starts from empty: previous words are removed and both storyboards are
            // replaced before any word is added.
            txtText.Inlines.Clear();
            CreateImplodeExplodeStoryboards();

            if (!string.IsNullOrEmpty(Text))
            {
                // Splitting on a single space turns consecutive spaces into empty entries, which
                // still become blocks holding just a space. For example, "Hello big world" gives
                // "Hello ", "big " and "world", with six animations each, so 18 per storyboard.
                string[] letters = Text.Split(' ');
                for (int index = 0; index < letters.Length; index++)
                {
                    var textEffect = new TextBlock()
                    {
                        RenderTransformOrigin = new Point(0.5, 0.5),
                        Text = letters[index] + (index < letters.Length - 1 ? " " : string.Empty)
                    };
                    txtText.Inlines.Add(textEffect);
                    AddTransformationAndAnimationToTextBlock(textEffect);
                }
            }

            deferredPropertyChanged = false;
        }

        private void CreateImplodeExplodeStoryboards()
        {
            implodeStoryboard = CreateNewStoryboard();
            explodeStoryboard = CreateNewStoryboard();

            // The handlers go on the freshly created storyboards, so the events come only from the
            // current set and carry null EventArgs.
            implodeStoryboard.Completed += (s,e) => { if (Imploded != null) Imploded(this, null); };
            explodeStoryboard.Completed += (s,e) => { if (Exploded != null) Exploded(this, null); };
        }

        private void AddTransformationAndAnimationToTextBlock(TextBlock textBlock)
        {
            // Randomise runs once per word, so each word gets its own factors, shared by its
            // initial transforms and its animations.
            transformFactors.Randomise();
            AddTransformationsToTextBlock(textBlock);
            AddAnimationsForTextBlockToStoryboard(textBlock);
        }

        private void AddAnimationsForTextBlockToStoryboard(TextBlock textBlock)
        {
            // The paths index the TransformGroup children built in AddTransformationsToTextBlock:
            // 0 is scale, 1 is translate and 2 is rotate. Opacity goes from 0 to 1 on implode and
            // from 1 to 0 on explode.
            AddStoryboardTextBlockAnimation(textBlock, "RenderTransform.Children[0].ScaleX", transformFactors.Scale, 1);
            AddStoryboardTextBlockAnimation(textBlock, "RenderTransform.Children[0].ScaleY", transformFactors.Scale, 1);
            AddStoryboardTextBlockAnimation(textBlock, "RenderTransform.Children[1].X", transformFactors.TranslateX, 0);
            AddStoryboardTextBlockAnimation(textBlock, "RenderTransform.Children[1].Y", transformFactors.TranslateY, 0);
            AddStoryboardTextBlockAnimation(textBlock, "RenderTransform.Children[2].Angle", transformFactors.Rotation, 0);
            AddStoryboardTextBlockAnimation(textBlock, "Opacity", 0, 1);

        }

        /// <summary>
        /// This adds a pair of animations: implode goes from implodeFrom to implodeTo, explode
        /// swaps them, and both use the current Duration.
        /// </summary>
        private void AddStoryboardTextBlockAnimation(TextBlock textEffect, string property, double implodeFrom, double implodeTo)
        {
            var baseAnimation = CreateDoubleAnimationForTextBlock(textEffect, property, implodeFrom, implodeTo);
            baseAnimation.Duration = Duration;
            implodeStoryboard.Children.Add(baseAnimation);

            baseAnimation = CreateDoubleAnimationForTextBlock(textEffect, property, implodeTo, implodeFrom);
            baseAnimation.Duration = Duration;
            explodeStoryboard.Children.Add(baseAnimation);
        }

        private static DoubleAnimation CreateDoubleAnimationForTextBlock(TextBlock textEffect, string property,
                                                                         double from, double to)
        {
            var anim = new DoubleAnimation() {From = from, To = to};
            Storyboard.SetTarget(anim, textEffect);
            Storyboard.SetTargetProperty(anim, new PropertyPath(property));
            return anim;
        }

        private void AddTransformationsToTextBlock(TextBlock run)
        {
            var scaleTransform = new ScaleTransform { CenterX = 0.5, CenterY = 0.5 };
            var translateTransform = new TranslateTransform();
            var rotateTransform = new RotateTransform();

            //Preserve the current transformation state
            if (IsInitiallyExploded)
            {
                // Words start at the factor values only when initially exploded; otherwise they
                // keep identity transforms, matching the end of an implode. Opacity is not set
                // here.
                transformFactors.ApplyTo(scaleTransform);
                transformFactors.ApplyTo(translateTransform);
                transformFactors.ApplyTo(rotateTransform);
            }

            // The order matters, because the storyboard property paths address these children by
            // position.
            run.RenderTransform = new TransformGroup
            {
                Children = new TransformCollection {scaleTransform, translateTransform, rotateTransform }
            };
        }

        private Storyboard CreateNewStoryboard()
        {
            // HoldEnd keeps the words at their final values after the storyboard completes, until
            // it is stopped.
            var storyboard = new Storyboard()
            {
                FillBehavior = FillBehavior.HoldEnd,
                BeginTime = new TimeSpan(0),
                SlipBehavior = SlipBehavior.Slip
            };
            storyboard.SetValue(Storyboard.DurationProperty, Duration);
            return storyboard;
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((ExplodingTextControl)sender).CreateStoryboardsFromText();
        }

        private static void OnDeferredPropertyChanged(DependencyObject sender,
                                                     DependencyPropertyChangedEventArgs args)
        {
            ((ExplodingTextControl) sender).deferredPropertyChanged = true;
        }
    }
}
