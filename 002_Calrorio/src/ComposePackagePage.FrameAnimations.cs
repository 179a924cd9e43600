/*
 * Plays the page's open and close transitions for its frames and for the buttons and panels around
 * them, each built from WPF DoubleAnimations started directly on dependency properties. Most close
 * methods build a fresh TransformGroup of rotate, skew, translate and scale and drive it from
 * neutral toward a tilted, shifted, shrunken state. The open methods run similar motions back
 * toward neutral, and several also animate Width or Height of neighbouring panels and buttons so
 * the layout moves with the frame. Each BeginAnimation replaces any earlier animation on the same
 * property, and the finished animations keep their end values until replaced.
 * AnimateOpenItemsFrame relies on clearing the Height animation that AnimateOpenAttachmentFrame
 * leaves on ItemsFrame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calrorio
{
    /// <summary>
    /// Interaction logic for ComposePackagePage.xaml
    /// </summary>
    public partial class ComposePackagePage : Page
    {
 

        /// <summary>
        /// Folds SocialMediaFrame away over 500 ms using render transforms only, so its layout slot
        /// is unchanged while it shrinks. Visibility is not touched; the frame ends at scale 0 and
        /// stays drawn that way because the animations hold their final values.
        /// </summary>
        private void AnimateCloseSocialMediaFrame()
        {
         

            Duration d = new Duration(TimeSpan.FromMilliseconds(500));

            // The children apply in the order they are added: rotate, skew, translate, scale. The
            // scale step therefore acts on the already rotated, skewed and shifted frame, and
            // reordering the Add calls changes the motion.
            TransformGroup group = new TransformGroup();
            RotateTransform rotateEffect = new RotateTransform();

            DoubleAnimation rDxAnim = new DoubleAnimation(0, 15, d);
            // This one animation drives three properties: the rotation's centre Y and both scale
            // centres move from 0 to 500 together. At 250 ms the frame is rotated 7.5 degrees
            // about (0, 250) and scaled to 0.5 about (250, 250).
            DoubleAnimation rDyAnim = new DoubleAnimation(0, 500, d);
            group.Children.Add(rotateEffect);
            SkewTransform skewEffect = new SkewTransform(0, 0);
            // A single animation feeds both skew angles, so X and Y shear rise together from 0 to
            // 90 degrees.
            DoubleAnimation sDAnim = new DoubleAnimation(0, 90, d);
            group.Children.Add(skewEffect);

            TranslateTransform translateEffect = new TranslateTransform(0, 0);            
            // Shifts the frame by up to 100 on each axis, so it drifts right and down as it goes.
            DoubleAnimation tDAnim = new DoubleAnimation(0, 100, d);
            group.Children.Add(translateEffect);
            ScaleTransform scaleEffect = new ScaleTransform();        
            DoubleAnimation ssDAnim = new DoubleAnimation(1, 0, d);
            group.Children.Add(scaleEffect);
           

            // Assigning a new group discards whatever transform an earlier open or close call left
            // on the frame, so each run starts from these freshly created objects.
            SocialMediaFrame.RenderTransform = group;

            rotateEffect.BeginAnimation(RotateTransform.AngleProperty, rDxAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterYProperty, rDyAnim);

            skewEffect.BeginAnimation(SkewTransform.AngleYProperty, sDAnim);
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);

            // Moving the scale centre toward (500, 500) while the scale falls to 0 makes the frame
            // collapse toward that moving point rather than toward its top-left corner.
            scaleEffect.BeginAnimation(ScaleTransform.CenterXProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterYProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);
            translateEffect.BeginAnimation(TranslateTransform.XProperty, tDAnim);
            translateEffect.BeginAnimation(TranslateTransform.YProperty, tDAnim);


        }

      
        /// <summary>
        /// Opens the attachment frame while squeezing its neighbours. Over 218 ms the frame grows
        /// from 0 to AttachmentFrameWidth by AttachmentFrameHeight, and RightPanel and ItemsFrame
        /// shrink to 0. LeftPanel narrows over 880 ms.
        /// </summary>
        private void AnimateOpenAttachmentFrame()
        {
            // Made visible first so that the growth is drawn; a collapsed element takes no space
            // and shows nothing while its size animates.
            AttachmentFrame.Visibility = Visibility.Visible;

            // There are two speeds. d (218 ms) drives sizes, rotation, skew and translation, and
            // d2 (880 ms) drives LeftPanel and the scale-up. At 109 ms the rotation is already
            // halfway, at 7.5 degrees, while the scale is only about 0.12 (109/880).
            Duration d2 = new Duration(TimeSpan.FromMilliseconds(880));
            Duration d = new Duration(TimeSpan.FromMilliseconds(218));


            DoubleAnimation heightAnimation = new DoubleAnimation(0, AttachmentFrameHeight, d);
            AttachmentFrame.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);

            DoubleAnimation widthAnimation = new DoubleAnimation(0, AttachmentFrameWidth, d);
            AttachmentFrame.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);


            // Both side panels start from 200 whatever their current width, so a repeated call
            // snaps them back to 200 before they shrink.
            DoubleAnimation nextWidthAnimation = new DoubleAnimation(200, 0, d);
            RightPanel.BeginAnimation(FrameworkElement.WidthProperty, nextWidthAnimation);

            // ItemsFrame's Height runs down to 0 and is held there by the animation;
            // AnimateOpenItemsFrame has to remove this animation before it can give ItemsFrame a
            // height again.
            DoubleAnimation itemsFrameHeightAnimation = new DoubleAnimation(AttachmentFrameHeight, 0, d);
            ItemsFrame.BeginAnimation(FrameworkElement.HeightProperty, itemsFrameHeightAnimation);

            DoubleAnimation mediaSelectorWidthAnimation = new DoubleAnimation(200, 0, d2);
            LeftPanel.BeginAnimation(FrameworkElement.WidthProperty, mediaSelectorWidthAnimation);

            TransformGroup group = new TransformGroup();
            RotateTransform rotateEffect = new RotateTransform();


            DoubleAnimation rDxAnim = new DoubleAnimation(15, 0, d);
            DoubleAnimation rDyAnim = new DoubleAnimation(500, 0, d);
            // Runs from 0 to 0, so the rotation's centre X stays at 0 for the whole run.
            DoubleAnimation rDaAnim = new DoubleAnimation(0, 0, d);
            group.Children.Add(rotateEffect);
            SkewTransform skewEffect = new SkewTransform(0, 0);
            DoubleAnimation sDAnim = new DoubleAnimation(-10, 0, d);
            group.Children.Add(skewEffect);          
            TranslateTransform translateEffect = new TranslateTransform(0, 0);
            DoubleAnimation tDAnim = new DoubleAnimation(100, 0, d);
            group.Children.Add(translateEffect);
            ScaleTransform scaleEffect = new ScaleTransform();
            // The scale rises from 0 to 1 over the longer d2, while its centre moves from (500,
            // 500) to (0, 0) over d. For most of the growth the frame therefore scales about its
            // top-left corner.
            DoubleAnimation ssDAnim = new DoubleAnimation(0, 1, d2);
            group.Children.Add(scaleEffect);

           

            AttachmentFrame.RenderTransform = group;

            rotateEffect.BeginAnimation(RotateTransform.AngleProperty, rDxAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterYProperty, rDyAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterXProperty, rDaAnim);

            skewEffect.BeginAnimation(SkewTransform.AngleYProperty, sDAnim);
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterXProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterYProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);

            translateEffect.BeginAnimation(TranslateTransform.XProperty, tDAnim);
            translateEffect.BeginAnimation(TranslateTransform.YProperty, tDAnim);

        }

        /// <summary>
        /// Reverses the attachment opening in render space only. The frame's Width and Height and
        /// the panel sizes set by AnimateOpenAttachmentFrame keep their held values. Visibility is
        /// set so that the exit is drawn even if the frame had been collapsed.
        /// </summary>
        private void AnimateCloseAttachmentFrame()
        {
            AttachmentFrame.Visibility = Visibility.Visible;


            Duration d2 = new Duration(TimeSpan.FromMilliseconds(500));
            // Rotation, skew and translation finish in 300 ms, but the scale-down takes 500 ms, so
            // the frame is fully turned and shifted while it is still shrinking.
            Duration d = new Duration(TimeSpan.FromMilliseconds(300));

            TransformGroup group = new TransformGroup();
            RotateTransform rotateEffect = new RotateTransform();
          

            DoubleAnimation rDxAnim = new DoubleAnimation(0, 15, d);
            DoubleAnimation rDyAnim = new DoubleAnimation(0, 500, d);
            DoubleAnimation rDaAnim = new DoubleAnimation(0, 0, d);
            group.Children.Add(rotateEffect);
            SkewTransform skewEffect = new SkewTransform(0, 0);
            DoubleAnimation sDAnim = new DoubleAnimation(0, -10, d);
            group.Children.Add(skewEffect);          
            TranslateTransform translateEffect = new TranslateTransform(0, 0);
            // The translation reaches 500 on both axes, farther than the 100 used by the other
            // close methods, so this frame slides well off its position.
            DoubleAnimation tDAnim = new DoubleAnimation(0, 500, d);
            group.Children.Add(translateEffect);
            ScaleTransform scaleEffect = new ScaleTransform();
            DoubleAnimation ssDAnim = new DoubleAnimation(1, 0, d2);
            group.Children.Add(scaleEffect);



          

            AttachmentFrame.RenderTransform = group;

            rotateEffect.BeginAnimation(RotateTransform.AngleProperty, rDxAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterYProperty, rDyAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterXProperty, rDaAnim);

            skewEffect.BeginAnimation(SkewTransform.AngleYProperty, sDAnim);
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterXProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterYProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);

            translateEffect.BeginAnimation(TranslateTransform.XProperty, tDAnim);
            translateEffect.BeginAnimation(TranslateTransform.YProperty, tDAnim);

        }

        /// <summary>
        /// Shrinks SendOptionsFrame with the same exit used for SocialMediaFrame. In parallel,
        /// MediaSelector widens from 0 back to 200, undoing the narrowing done by
        /// AnimateOpenSendOptionsFrame.
        /// </summary>
        private void AnimateCloseSendOptionsFrame()
        {

            Duration d = new Duration(TimeSpan.FromMilliseconds(500));

            TransformGroup group = new TransformGroup();

            DoubleAnimation widthAnimation = new DoubleAnimation(0, 200, d);
            MediaSelector.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
            RotateTransform rotateEffect = new RotateTransform();

            DoubleAnimation rDxAnim = new DoubleAnimation(0, 15, d);
            DoubleAnimation rDyAnim = new DoubleAnimation(0, 500, d);
            group.Children.Add(rotateEffect);
            SkewTransform skewEffect = new SkewTransform(0, 0);
            DoubleAnimation sDAnim = new DoubleAnimation(0, 90, d);
            group.Children.Add(skewEffect);

            TranslateTransform translateEffect = new TranslateTransform(0, 0);      
            DoubleAnimation tDAnim = new DoubleAnimation(0, 100, d);
            group.Children.Add(translateEffect);
            ScaleTransform scaleEffect = new ScaleTransform();           
            DoubleAnimation ssDAnim = new DoubleAnimation(1, 0, d);
            group.Children.Add(scaleEffect);
           

            SendOptionsFrame.RenderTransform = group;

            rotateEffect.BeginAnimation(RotateTransform.AngleProperty, rDxAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterYProperty, rDyAnim);

            skewEffect.BeginAnimation(SkewTransform.AngleYProperty, sDAnim);
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);

            scaleEffect.BeginAnimation(ScaleTransform.CenterXProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterYProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);
           
            translateEffect.BeginAnimation(TranslateTransform.XProperty, tDAnim);
            translateEffect.BeginAnimation(TranslateTransform.YProperty, tDAnim);
           

        }


        /// <summary>
        /// Shows SendOptionsFrame and reshapes the controls around it, all on one 1500 ms timeline.
        /// </summary>
        private void AnimateOpenSendOptionsFrame()
        {
            Duration d = new Duration(TimeSpan.FromMilliseconds(1500));

            // send btn expand
            btnSocialMedia.Visibility = Visibility.Visible;
            // SocialMediaFrame is collapsed at once rather than animated, so it leaves the layout
            // immediately while btnSocialMedia grows into its place.
            SocialMediaFrame.Visibility = Visibility.Collapsed;
            // The button heights cross over: btnSocialMedia and PublishChannelButton grow from 0
            // to 175 while SelectRecipientsButton shrinks from 175 to 0. At 750 ms each button
            // stands at 87.5.
            DoubleAnimation heightAnimation = new DoubleAnimation(0, 175, d);
            btnSocialMedia.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);


            DoubleAnimation heightAnimation2 = new DoubleAnimation(0, 175, d);
            PublishChannelButton.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation2);
            
            DoubleAnimation heightAnimation3 = new DoubleAnimation(175, 0, d);
            SelectRecipientsButton.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation3);
          
            
            // MediaSelector narrows to 0 to make room; AnimateCloseSendOptionsFrame widens it back
            // to 200.
            DoubleAnimation widthAnimation = new DoubleAnimation(200, 0, d);
            MediaSelector.BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);


          
            SendOptionsFrame.Visibility = Visibility.Visible;

            TransformGroup group = new TransformGroup();
            RotateTransform rotateEffect = new RotateTransform();


            // Each start value mirrors a close end value: rotation from 15, centres from 500,
            // shift from 100. The skew starts at -10 rather than 90, so the entry is a mild shear.
            DoubleAnimation rDxAnim = new DoubleAnimation(15, 0, d);
            DoubleAnimation rDyAnim = new DoubleAnimation(500, 0, d);
          
            group.Children.Add(rotateEffect);
            SkewTransform skewEffect = new SkewTransform(0, 0);
            DoubleAnimation sDAnim = new DoubleAnimation(-10, 0, d);
            group.Children.Add(skewEffect);
         
            TranslateTransform translateEffect = new TranslateTransform(0, 0);
            DoubleAnimation tDAnim = new DoubleAnimation(100, 0, d);
            group.Children.Add(translateEffect);
            ScaleTransform scaleEffect = new ScaleTransform();
          
            // The scale starts at half size rather than 0, so the frame is visible from the first
            // moment as it grows to full size.
            DoubleAnimation ssDAnim = new DoubleAnimation(0.5, 1, d);
            group.Children.Add(scaleEffect);

          

            SendOptionsFrame.RenderTransform = group;

            rotateEffect.BeginAnimation(RotateTransform.AngleProperty, rDxAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterYProperty, rDyAnim);

            skewEffect.BeginAnimation(SkewTransform.AngleYProperty, sDAnim);
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterXProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterYProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);

            translateEffect.BeginAnimation(TranslateTransform.XProperty, tDAnim);
            translateEffect.BeginAnimation(TranslateTransform.YProperty, tDAnim);

        }

        /// <summary>
        /// Plays the same exit as the other close methods on ChannelsFrame. The button heights set
        /// by AnimateOpenPublishFrame keep their held values.
        /// </summary>
        private void AnimateClosePublishFrame()
        {
            Duration d = new Duration(TimeSpan.FromMilliseconds(500));

            TransformGroup group = new TransformGroup();
            RotateTransform rotateEffect = new RotateTransform();

            DoubleAnimation rDxAnim = new DoubleAnimation(0, 15, d);
            DoubleAnimation rDyAnim = new DoubleAnimation(0, 500, d);
            group.Children.Add(rotateEffect);
            SkewTransform skewEffect = new SkewTransform(0, 0);
            DoubleAnimation sDAnim = new DoubleAnimation(0, 90, d);
            group.Children.Add(skewEffect);
           
            TranslateTransform translateEffect = new TranslateTransform(0, 0);
            DoubleAnimation tDAnim = new DoubleAnimation(0, 100, d);
            group.Children.Add(translateEffect);
            ScaleTransform scaleEffect = new ScaleTransform();
         
            DoubleAnimation ssDAnim = new DoubleAnimation(1, 0, d);
            group.Children.Add(scaleEffect);
           

            ChannelsFrame.RenderTransform = group;

            rotateEffect.BeginAnimation(RotateTransform.AngleProperty, rDxAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterYProperty, rDyAnim);

            skewEffect.BeginAnimation(SkewTransform.AngleYProperty, sDAnim);
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);

            scaleEffect.BeginAnimation(ScaleTransform.CenterXProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterYProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);
           
            translateEffect.BeginAnimation(TranslateTransform.XProperty, tDAnim);
            translateEffect.BeginAnimation(TranslateTransform.YProperty, tDAnim);
           

        }

        /// <summary>
        /// Brings ChannelsFrame in over 888 ms while PublishChannelButton folds from 175 to 0 and
        /// SelectRecipientsButton grows from 0 to 175. ChannelsFrame's own Visibility is not set
        /// here.
        /// </summary>
        private void AnimateOpenPublishFrame()
        {
            Duration d = new Duration(TimeSpan.FromMilliseconds(888));

            DoubleAnimation heightAnimation = new DoubleAnimation(175, 0, d);
            PublishChannelButton.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);

            DoubleAnimation heightAnimation2 = new DoubleAnimation(0, 175, d);
            SelectRecipientsButton.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation2);
            SelectRecipientsButton.Visibility = Visibility.Visible;
            // btnSocialMedia's height is not animated here, so the button keeps whatever height
            // the last animation on it holds.
            btnSocialMedia.Visibility = Visibility.Visible;

          

            TransformGroup group = new TransformGroup();
            RotateTransform rotateEffect = new RotateTransform();


            DoubleAnimation rDxAnim = new DoubleAnimation(15, 0, d);
            DoubleAnimation rDyAnim = new DoubleAnimation(500, 0, d);
          
            group.Children.Add(rotateEffect);
            SkewTransform skewEffect = new SkewTransform(0, 0);
            DoubleAnimation sDAnim = new DoubleAnimation(-10, 0, d);
            group.Children.Add(skewEffect);
         
            
            TranslateTransform translateEffect = new TranslateTransform(0, 0);
            DoubleAnimation tDAnim = new DoubleAnimation(100, 0, d);
            group.Children.Add(translateEffect);
            ScaleTransform scaleEffect = new ScaleTransform();
         
            // As in AnimateOpenSendOptionsFrame, the frame grows from half size while the scale
            // centre moves from (500, 500) to (0, 0).
            DoubleAnimation ssDAnim = new DoubleAnimation(0.5, 1, d);
            group.Children.Add(scaleEffect);

          

            ChannelsFrame.RenderTransform = group;

            rotateEffect.BeginAnimation(RotateTransform.AngleProperty, rDxAnim);
            rotateEffect.BeginAnimation(RotateTransform.CenterYProperty, rDyAnim);

            skewEffect.BeginAnimation(SkewTransform.AngleYProperty, sDAnim);
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);
           
            scaleEffect.BeginAnimation(ScaleTransform.CenterXProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.CenterYProperty, rDyAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);

            translateEffect.BeginAnimation(TranslateTransform.XProperty, tDAnim);
            translateEffect.BeginAnimation(TranslateTransform.YProperty, tDAnim);

        }




        /// <summary>
        /// Brings ItemsFrame in over 1000 ms with a vertical unfold and a slight widening.
        /// btnSocialMedia and PublishChannelButton fold from 175 to 0 at the same time.
        /// </summary>
        private void AnimateOpenItemsFrame()
        {
            ItemsFrame.Visibility = Visibility.Visible;
            // Passing null removes the Height animation that AnimateOpenAttachmentFrame left
            // holding ItemsFrame at 0. Without this step the held animated value would hide the
            // local value set on the next line, and the frame would stay flat.
            ItemsFrame.BeginAnimation(FrameworkElement.HeightProperty, null);
            ItemsFrame.Height = AttachmentFrameHeight;
            Duration d = new Duration(TimeSpan.FromMilliseconds(1000));
            TransformGroup group = new TransformGroup();
            // Here the group is scale followed by skew, so the skew acts on the already scaled
            // frame. The scale centre stays at its default (0, 0), so the frame unfolds downward
            // from its top edge.
            ScaleTransform scaleEffect = new ScaleTransform();
            DoubleAnimation ssDAnim = new DoubleAnimation(0, 1, d);
            // Width starts at 0.8 and height at 0, so at 500 ms the frame is 0.9 wide and 0.5
            // tall.
            DoubleAnimation ssDAnim2 = new DoubleAnimation(0.8, 1, d);
            group.Children.Add(scaleEffect);

            SkewTransform skewEffect = new SkewTransform(0, 0);
            DoubleAnimation sDAnim = new DoubleAnimation(10, 0, d);
            group.Children.Add(skewEffect);

            // The handler is attached before BeginAnimation, so it is in place when the
            // animation's clock is created.
            sDAnim.Completed += skewtransformanimation_Completed;

            ItemsFrame.RenderTransform = group;
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);

            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim2);

            // Both buttons start from 175 whatever their current height, so they jump to that
            // height if they were smaller.
            DoubleAnimation heightAnimation = new DoubleAnimation(175, 0, d);
            btnSocialMedia.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);


            DoubleAnimation heightAnimation2 = new DoubleAnimation(175, 0, d);
            PublishChannelButton.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation2);


        }

        /// <summary>
        /// Raised when the ItemsFrame skew animation finishes. The body is empty, so completion
        /// triggers nothing.
        /// </summary>
        private void skewtransformanimation_Completed(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Exits ItemsFrame over 500 ms. The height scale falls to 0, the width scale to 0.5, and
        /// the skew rises to 10 degrees. The Height set by AnimateOpenItemsFrame is left alone, so
        /// the frame keeps its layout space.
        /// </summary>
        private void AnimateCloseItemsFrame()
        {
            ItemsFrame.Visibility = Visibility.Visible;

            Duration d = new Duration(TimeSpan.FromMilliseconds(500));

            TransformGroup group = new TransformGroup();
            ScaleTransform scaleEffect = new ScaleTransform();
            // Both scales are centred at (0, 0), so the frame folds up toward its top edge. At 250
            // ms it is half height, 0.75 wide and skewed 5 degrees.
            DoubleAnimation ssDAnim = new DoubleAnimation(1, 0, d);
            DoubleAnimation ssDAnim2 = new DoubleAnimation(1, 0.5, d);
            group.Children.Add(scaleEffect);

            SkewTransform skewEffect = new SkewTransform(0, 0);
            DoubleAnimation sDAnim = new DoubleAnimation(0, 10, d);
            group.Children.Add(skewEffect);
          

            ItemsFrame.RenderTransform = group;
            skewEffect.BeginAnimation(SkewTransform.AngleXProperty, sDAnim);

            scaleEffect.BeginAnimation(ScaleTransform.ScaleYProperty, ssDAnim);
            scaleEffect.BeginAnimation(ScaleTransform.ScaleXProperty, ssDAnim2);





        }
    }
}
