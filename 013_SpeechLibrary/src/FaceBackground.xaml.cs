/*
 * Shows one named face at a time from the Viewbox elements under Root and plays timed scale,
 * rotate, move, skew and opacity effects on Root as a whole. Faces are switched by setting each
 * Viewbox's Visibility, or by crossfading two faces' own Opacity, which is separate from Root's
 * opacity. Every effect drives one shared TransformGroup built in the constructor, and Animate
 * returns a task that completes when the chosen effect's Completed handler has reset those
 * transforms. Entry and emphasis effects return Root to the opacity it had at construction, while
 * exit effects leave it at 0 until another effect or StopAnimation runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SpeechLibrary
{
    public partial class FaceBackground : UserControl
    {
        // Track current state
        private string selectedFaceName;
        /// <summary>
        /// This is the start value for every exit effect, the end value for entry and emphasis
        /// effects, and the opacity StopAnimation restores. Whatever opacity Root has in the markup
        /// therefore becomes its resting level.
        /// </summary>
        private double _baseOpacity; // Captured from Root.Opacity in constructor
        /// <summary>
        /// These four transforms are created once and never replaced. Every Play method animates
        /// their properties and ResetTransforms restores their identity values, so a new effect
        /// must animate these same instances to be reset with the rest.
        /// </summary>
        private ScaleTransform _animScale;
        private RotateTransform _animRotate;
        private TranslateTransform _animTranslate;
        private SkewTransform _animSkew;

        /// <summary>
        /// The order matters. Root only exists after InitializeComponent, its opacity is read
        /// before any effect can change it, and the transforms must be in place before any Animate
        /// call. If no Viewbox has the exact name "Sleeping", every face starts collapsed while the
        /// label still shows that name.
        /// </summary>
        public FaceBackground()
        {
            InitializeComponent();
            _baseOpacity = Root.Opacity;
            SetupAnimationTransforms();
            LoadFace("Sleeping");
        }

        // ==================== FACE LOADING ====================

        public string SelectedFaceName
        {
            get => selectedFaceName;
            // Storing the name also copies it to the txtSelectedFaceName label, so every change
            // made through this setter updates the display. The value is not checked against the
            // existing faces.
            set
            {
                selectedFaceName = value;
                txtSelectedFaceName.Text = value;
            }
        }

        /// <summary>
        /// Get list of all available face names from loaded content.
        /// </summary>
        public IEnumerable<string> AvailableFaces =>
            Root.Children.OfType<Viewbox>()
                .Where(v => !string.IsNullOrEmpty(v.Name))
                .Select(v => v.Name)
                .ToList();

        /// <summary>
        /// Load a specific face by name.
        /// </summary>
        public void LoadFace(string name)
        {
            // The name is stored even when no Viewbox matches it; in that case the loop below
            // collapses every face and none is shown.
            SelectedFaceName = name;
            // Unlike AvailableFaces, which reads only Root's direct Viewbox children, this walks
            // the whole visual tree under Root, so nested Viewboxes are shown or hidden here as
            // well.
            foreach (var face in FindVisualChildren<Viewbox>(Root))
            {
                // The comparison is ordinal and case sensitive, so "sleeping" would not match a
                // face named "Sleeping", whereas CrossfadeTo ignores case.
                face.Visibility = face.Name == name ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Load a random face.
        /// </summary>
        public string RandomFace()
        {
            // FindVisualChildren is lazy, so the Count call below and the foreach each walk the
            // visual tree. Both walks see the same order as long as the tree does not change
            // between them.
            var faces = FindVisualChildren<Viewbox>(Root);
            // Next(n) returns 0 to n-1. With 4 faces and i = 2, the third face found becomes
            // visible and the other three collapse. With no faces, Next(0) returns 0, the loop
            // does nothing, and the previous name is returned.
            int i = new Random().Next(faces.Count());
            int cnt = 0;
            foreach (var face in faces)
            {
                // cnt++ compares the old count before adding one, so the first face found is index
                // 0.
                if (i == cnt++)
                {
                    SelectedFaceName = face.Name;
                    face.Visibility = Visibility.Visible;
                }
                else
                {
                    face.Visibility = Visibility.Collapsed;
                }
            }
            // Returns the name through the property, which the loop has just set unless there were
            // no faces.
            return SelectedFaceName;
        }

        // ==================== FACE TRANSITIONS ====================

        /// <summary>
        /// Crossfade from current face to a new face with smooth opacity blending.
        /// </summary>
        public void CrossfadeTo(string newFaceName, double durationSeconds = 0.4)
        {
            // Null or empty names are ignored, and the current face stays in place.
            if (string.IsNullOrEmpty(newFaceName)) return;
            // Asking for the face that is already selected, in any letter case, does nothing, and
            // no fade is restarted.
            if (string.Equals(selectedFaceName, newFaceName, StringComparison.OrdinalIgnoreCase)) return;

            // The tree is materialized into a list because it is scanned twice below: once to find
            // both faces and once to collapse the rest.
            var allFaces = FindVisualChildren<Viewbox>(Root).ToList();
            Viewbox oldFace = null;
            Viewbox newFace = null;

            // The else-if keeps one Viewbox from being taken as both faces. If several Viewboxes
            // share a name, the last one found wins.
            foreach (var face in allFaces)
            {
                if (string.Equals(face.Name, selectedFaceName, StringComparison.OrdinalIgnoreCase))
                    oldFace = face;
                else if (string.Equals(face.Name, newFaceName, StringComparison.OrdinalIgnoreCase))
                    newFace = face;
            }

            // An unknown target returns before anything changes, so the old face stays visible.
            // The old face may be null, for example when the selected name matches no Viewbox;
            // then only the fade-in runs.
            if (newFace == null) return;

            // The fade-out and fade-in use the same duration and no easing, so the two faces
            // overlap for the whole blend. With the default 0.4 s, both faces are about half
            // opaque at 0.2 s.
            var duration = new Duration(TimeSpan.FromSeconds(durationSeconds));

            // Fade out old face
            if (oldFace != null)
            {
                // The fade always starts from 1 rather than from the face's current opacity. It
                // animates the Viewbox's own Opacity, not Root's, so it can run alongside an
                // Animate effect.
                var fadeOut = new DoubleAnimation(1, 0, duration);
                fadeOut.Completed += (s, e) =>
                {
                    // The fade-out is removed first so its held final value of 0 no longer
                    // overrides the local opacity of 1 set here.
                    oldFace.BeginAnimation(OpacityProperty, null);
                    // Collapsing the face after the fade keeps it out of layout. Restoring 1 means
                    // a later LoadFace shows it fully opaque.
                    oldFace.Visibility = Visibility.Collapsed;
                    oldFace.Opacity = 1.0;
                };
                oldFace.BeginAnimation(OpacityProperty, fadeOut);
            }

            // Prepare and fade in new face
            newFace.Opacity = 0;
            newFace.Visibility = Visibility.Visible;
            // The local value of 0 set above matches this animation's start. Once the fade-in
            // ends, the animation keeps holding 1, so the face stays visible even though its local
            // opacity is 0.
            var fadeIn = new DoubleAnimation(0, 1, duration);
            newFace.BeginAnimation(OpacityProperty, fadeIn);

            // Hide all other faces
            foreach (var face in allFaces)
            {
                // The old face is left visible here because its fade-out's Completed handler
                // collapses it.
                if (face != oldFace && face != newFace)
                    face.Visibility = Visibility.Collapsed;
            }

            // The name is set last, so the label changes only once a crossfade has actually
            // started.
            SelectedFaceName = newFaceName;
        }

        // ==================== TRANSFORM SETUP ====================

        private void SetupAnimationTransforms()
        {
            // These are identity values: scale 1, no rotation, no offset and no skew, so Root
            // looks unchanged until an effect runs.
            _animScale = new ScaleTransform(1.0, 1.0);
            _animRotate = new RotateTransform(0);
            _animTranslate = new TranslateTransform(0, 0);
            _animSkew = new SkewTransform(0, 0);

            // The group applies its children in order: scale, then rotate, then translate, then
            // skew. Because translation comes after rotation, offsets such as BounceIn's drop move
            // along screen axes rather than rotated ones. Skew is applied last, to the already
            // moved shape.
            var group = new TransformGroup();
            group.Children.Add(_animScale);
            group.Children.Add(_animRotate);
            group.Children.Add(_animTranslate);
            group.Children.Add(_animSkew);

            Root.RenderTransform = group;
            // The origin (0.5, 0.5) is relative to Root's rendered size, so scaling, rotation and
            // skew all pivot on its center. A scale of 0 therefore shrinks Root to its center
            // point.
            Root.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
        }

        /// <summary>
        /// Passing null to BeginAnimation removes the animation from that property, so its value
        /// falls back to the local value. These eight properties are every property the Play
        /// methods animate. The per-face opacity fades from CrossfadeTo are not touched.
        /// </summary>
        private void ClearAllAnimations()
        {
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            _animRotate.BeginAnimation(RotateTransform.AngleProperty, null);
            _animTranslate.BeginAnimation(TranslateTransform.XProperty, null);
            _animTranslate.BeginAnimation(TranslateTransform.YProperty, null);
            _animSkew.BeginAnimation(SkewTransform.AngleXProperty, null);
            _animSkew.BeginAnimation(SkewTransform.AngleYProperty, null);
            Root.BeginAnimation(OpacityProperty, null);
        }

        /// <summary>
        /// Animations must be removed first, because a finished animation keeps holding its end
        /// value and would hide the local values assigned below. The argument sets where Root
        /// rests: _baseOpacity after entry and emphasis effects, 0 after exit effects so the avatar
        /// stays hidden.
        /// </summary>
        private void ResetTransforms(double opacity)
        {
            ClearAllAnimations();
            _animScale.ScaleX = 1.0;
            _animScale.ScaleY = 1.0;
            _animRotate.Angle = 0;
            _animTranslate.X = 0;
            _animTranslate.Y = 0;
            _animSkew.AngleX = 0;
            _animSkew.AngleY = 0;
            Root.Opacity = opacity;
        }

        /// <summary>
        /// Stop any animation and reset to idle state.
        /// </summary>
        public void StopAnimation()
        {
            // This leaves Root in its resting pose at the construction-time opacity, which also
            // makes it visible again after an exit effect.
            ResetTransforms(_baseOpacity);
        }

        // ==================== ANIMATION SYSTEM ====================

        /// <summary>
        /// Play a named animation. Available animations:
        /// ENTRY: SwirlIn, BounceIn, Materialize, RiseUp, FlipIn
        /// EXIT: VortexOut, SmokeOut, Explode, MeltDown, Shatter, Dematerialize, FallAway, FlipOut
        /// EMPHASIS: Earthquake, Pulse, Glitch, Lightning, Heartbeat, Wobble, Throb
        /// </summary>
        public Task Animate(string scriptName)
        {
            // Any effect still running is cut off first, so each call starts from a clean set of
            // transforms. The caller gets a fresh task for each call.
            ClearAllAnimations();
            // The task is completed from the chosen effect's Completed handler, after
            // ResetTransforms has run there. TrySetResult is used, so a second completion is
            // ignored instead of throwing.
            var tcs = new TaskCompletionSource<bool>();

            // Names match in any case, for example "SWIRLIN" or "SwirlIn". A null name matches no
            // case label and falls to the default branch, like any unknown name.
            switch (scriptName?.ToLowerInvariant())
            {
                // ENTRY ANIMATIONS
                case "swirlin":
                    PlaySwirlIn(tcs);
                    break;
                case "bouncein":
                    PlayBounceIn(tcs);
                    break;
                case "materialize":
                    PlayMaterialize(tcs);
                    break;
                case "riseup":
                    PlayRiseUp(tcs);
                    break;
                case "flipin":
                    PlayFlipIn(tcs);
                    break;
                    
                // EXIT ANIMATIONS
                case "vortexout":
                    PlayVortexOut(tcs);
                    break;
                case "smokeout":
                    PlaySmokeOut(tcs);
                    break;
                case "explode":
                    PlayExplode(tcs);
                    break;
                case "meltdown":
                    PlayMeltDown(tcs);
                    break;
                case "shatter":
                    PlayShatter(tcs);
                    break;
                case "dematerialize":
                    PlayDematerialize(tcs);
                    break;
                case "fallaway":
                    PlayFallAway(tcs);
                    break;
                case "flipout":
                    PlayFlipOut(tcs);
                    break;
                    
                // EMPHASIS ANIMATIONS
                case "earthquake":
                    PlayEarthquake(tcs);
                    break;
                case "pulse":
                    PlayPulse(tcs);
                    break;
                case "glitch":
                    PlayGlitch(tcs);
                    break;
                case "lightning":
                    PlayLightning(tcs);
                    break;
                case "heartbeat":
                    PlayHeartbeat(tcs);
                    break;
                case "wobble":
                    PlayWobble(tcs);
                    break;
                case "throb":
                    PlayThrob(tcs);
                    break;
                    
                // An unknown name finishes at once with a completed task. The animations were
                // already cleared above, so it still stops whatever was playing and leaves every
                // property at its local value.
                default:
                    tcs.SetResult(true);
                    break;
            }

            return tcs.Task;
        }

        /// <summary>
        /// Play multiple animations in sequence.
        /// </summary>
        public async Task AnimateSequence(params string[] scriptNames)
        {
            // Each effect finishes, including its reset, before the next one starts. An empty list
            // completes immediately.
            foreach (var script in scriptNames)
            {
                await Animate(script);
            }
        }

        /// <summary>
        /// Transition from current face to a new face with animations.
        /// </summary>
        public async Task AnimateTransition(string newFaceName, string exitScript = "VortexOut", string entryScript = "SwirlIn")
        {
            // With the defaults, VortexOut ends with Root at opacity 0, the face is swapped while
            // nothing is visible, and SwirlIn fades Root back in from 0. The swap goes through
            // LoadFace, so the new name is matched case sensitively.
            await Animate(exitScript);
            LoadFace(newFaceName);
            await Animate(entryScript);
        }

        // ==================== ENTRY ANIMATIONS ====================

        /// <summary>
        /// SwirlIn: Avatar materializes with a spiral/twist effect from center.
        /// </summary>
        private void PlaySwirlIn(TaskCompletionSource<bool> tcs)
        {
            // All three animations last 1.2 s. Completion hangs on the fade, and the spin and
            // scale end at the same moment.
            var duration = new Duration(TimeSpan.FromSeconds(1.2));
            
            // Start invisible, scaled down, rotated
            Root.Opacity = 0;
            // These local values equal the animations' From values, so the starting pose is held
            // by the properties themselves as well as by the animations.
            _animScale.ScaleX = 0;
            _animScale.ScaleY = 0;
            // 720 degrees is two full turns, which unwind to 0.
            _animRotate.Angle = 720;
            
            // Animate in with spin and scale up
            var scaleAnim = new DoubleAnimation(0, 1, duration)
            {
                EasingFunction = new BackEase { Amplitude = 0.3, EasingMode = EasingMode.EaseOut }
            };
            // The scale's BackEase with Amplitude 0.3 overshoots slightly past 1 before settling.
            // The spin's CubicEase EaseOut slows the rotation toward the end.
            var rotateAnim = new DoubleAnimation(720, 0, duration)
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            var fadeAnim = new DoubleAnimation(0, _baseOpacity, duration);
            // The final reset sets opacity to _baseOpacity and clears the transforms, matching the
            // pose the animations ended in.
            fadeAnim.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            // Clone gives ScaleY its own copy with the same From, To, duration and easing, so both
            // axes grow together.
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim.Clone());
            _animRotate.BeginAnimation(RotateTransform.AngleProperty, rotateAnim);
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// BounceIn: Avatar drops in from above with bounce physics.
        /// </summary>
        private void PlayBounceIn(TaskCompletionSource<bool> tcs)
        {
            // The 1.0 s drop decides completion. The 0.2 s fade only makes Root visible early in
            // the fall.
            var duration = new Duration(TimeSpan.FromSeconds(1.0));
            // One BounceEase instance shapes both the scale and the drop, so they bounce in step.
            // With EaseOut, the three bounces come near the end.
            var bounceEase = new BounceEase { Bounces = 3, Bounciness = 2, EasingMode = EasingMode.EaseOut };
            
            Root.Opacity = 0;
            _animScale.ScaleX = 0;
            _animScale.ScaleY = 0;
            // -400 places Root 400 units above its resting spot, because negative Y moves up.
            _animTranslate.Y = -400;
            
            var scaleAnim = new DoubleAnimation(0, 1, duration) { EasingFunction = bounceEase };
            var dropAnim = new DoubleAnimation(-400, 0, duration) { EasingFunction = bounceEase };
            var fadeAnim = new DoubleAnimation(0, _baseOpacity, new Duration(TimeSpan.FromSeconds(0.2)));
            dropAnim.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim.Clone());
            _animTranslate.BeginAnimation(TranslateTransform.YProperty, dropAnim);
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// Materialize: Avatar fades and scales up from nothing.
        /// </summary>
        private void PlayMaterialize(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.8));
            var backEase = new BackEase { Amplitude = 0.4, EasingMode = EasingMode.EaseOut };
            
            Root.Opacity = 0;
            _animScale.ScaleX = 0.3;
            _animScale.ScaleY = 0.3;
            
            // Starting at 0.3 rather than 0 makes the growth smaller, and BackEase with Amplitude
            // 0.4 overshoots 1 a little before settling. Completion follows the fade, which has
            // the same 0.8 s length.
            var scaleAnim = new DoubleAnimation(0.3, 1, duration) { EasingFunction = backEase };
            var fadeAnim = new DoubleAnimation(0, _baseOpacity, duration) 
            { 
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            fadeAnim.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim.Clone());
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// RiseUp: Avatar rises from below with scale pop.
        /// </summary>
        private void PlayRiseUp(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(1.0));
            // One CubicEase EaseOut instance shapes the rise, scale and fade alike, so all three
            // slow together toward the end of the 1.0 s.
            var easeOut = new CubicEase { EasingMode = EasingMode.EaseOut };
            
            Root.Opacity = 0;
            // +300 starts Root 300 units below its rest position, at half size.
            _animTranslate.Y = 300;
            _animScale.ScaleX = 0.5;
            _animScale.ScaleY = 0.5;
            
            var riseAnim = new DoubleAnimation(300, 0, duration) { EasingFunction = easeOut };
            var scaleAnim = new DoubleAnimation(0.5, 1, duration) { EasingFunction = easeOut };
            var fadeAnim = new DoubleAnimation(0, _baseOpacity, duration) { EasingFunction = easeOut };
            fadeAnim.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animTranslate.BeginAnimation(TranslateTransform.YProperty, riseAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim.Clone());
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// FlipIn: Avatar appears with a 3D-like horizontal flip effect.
        /// </summary>
        private void PlayFlipIn(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.7));
            
            Root.Opacity = 0;
            _animScale.ScaleX = 0;
            
            // Only ScaleX is animated, so Root widens from a vertical line to full width while its
            // height stays 1. Completion follows this 0.7 s animation, because the fade lasts only
            // 0.15 s.
            var flipAnim = new DoubleAnimation(0, 1, duration)
            {
                EasingFunction = new BackEase { Amplitude = 0.3, EasingMode = EasingMode.EaseOut }
            };
            var fadeAnim = new DoubleAnimation(0, _baseOpacity, new Duration(TimeSpan.FromSeconds(0.15)));
            flipAnim.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, flipAnim);
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        // ==================== EXIT ANIMATIONS ====================

        /// <summary>
        /// VortexOut: Avatar spirals inward and disappears (tech vortex/black hole effect).
        /// </summary>
        private void PlayVortexOut(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(1.0));
            
            // 1080 degrees is three full turns. ExponentialEase EaseIn with Exponent 3 keeps the
            // spin slow at first and fastest at the end, while the cubic-eased shrink and the
            // linear fade finish with it at 1.0 s.
            var spinAnim = new DoubleAnimation(0, 1080, duration) 
            { 
                EasingFunction = new ExponentialEase { Exponent = 3, EasingMode = EasingMode.EaseIn }
            };
            var scaleAnim = new DoubleAnimation(1, 0, duration) 
            { 
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            var fadeAnim = new DoubleAnimation(_baseOpacity, 0, duration);
            // ResetTransforms(0) restores size and angle but keeps Root invisible, so it does not
            // pop back into view after the exit.
            fadeAnim.Completed += (s, e) => { ResetTransforms(0); tcs.TrySetResult(true); };
            
            _animRotate.BeginAnimation(RotateTransform.AngleProperty, spinAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim.Clone());
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// SmokeOut: Avatar dissipates upward like smoke/steam.
        /// </summary>
        private void PlaySmokeOut(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(1.5));
            var easeIn = new CubicEase { EasingMode = EasingMode.EaseIn };
            
            // Over 1.5 s Root grows to 2.5 times its size, turns 25 degrees and lifts 80 units
            // (negative Y is up), all ending as the fade reaches 0.
            var expandAnim = new DoubleAnimation(1, 2.5, duration) { EasingFunction = easeIn };
            var rotateAnim = new DoubleAnimation(0, 25, duration);
            var floatAnim = new DoubleAnimation(0, -80, duration) { EasingFunction = easeIn };
            // ExponentialEase EaseIn with Exponent 2 keeps opacity near its start for most of the
            // run and drops it late.
            var fadeAnim = new DoubleAnimation(_baseOpacity, 0, duration)
            { 
                EasingFunction = new ExponentialEase { Exponent = 2, EasingMode = EasingMode.EaseIn }
            };
            fadeAnim.Completed += (s, e) => { ResetTransforms(0); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, expandAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, expandAnim.Clone());
            _animRotate.BeginAnimation(RotateTransform.AngleProperty, rotateAnim);
            _animTranslate.BeginAnimation(TranslateTransform.YProperty, floatAnim);
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// Explode: Avatar scales up dramatically and fades like an explosion.
        /// </summary>
        private void PlayExplode(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.5));
            var ease = new ExponentialEase { Exponent = 4, EasingMode = EasingMode.EaseOut };
            
            // Exponent 4 with EaseOut makes most of the growth to 4x, and most of the fade, happen
            // early in the 0.5 s.
            var scaleAnim = new DoubleAnimation(1, 4.0, duration) { EasingFunction = ease };
            var fadeAnim = new DoubleAnimation(_baseOpacity, 0, duration) { EasingFunction = ease };
            fadeAnim.Completed += (s, e) => { ResetTransforms(0); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim.Clone());
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// MeltDown: Avatar melts downward and squishes like melting wax.
        /// </summary>
        private void PlayMeltDown(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(1.2));
            var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
            
            // Width grows linearly to 1.8 while height shrinks to 0.05 with CubicEase EaseIn, so
            // the squash speeds up late. Because scaling pivots on the center, the 150-unit slide
            // is what moves Root downward.
            var stretchX = new DoubleAnimation(1, 1.8, duration);
            var squishY = new DoubleAnimation(1, 0.05, duration) { EasingFunction = ease };
            var slideDown = new DoubleAnimation(0, 150, duration) { EasingFunction = ease };
            var fadeAnim = new DoubleAnimation(_baseOpacity, 0, duration) { EasingFunction = ease };
            fadeAnim.Completed += (s, e) => { ResetTransforms(0); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, stretchX);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, squishY);
            _animTranslate.BeginAnimation(TranslateTransform.YProperty, slideDown);
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// Shatter: Avatar breaks apart and scatters like glass.
        /// </summary>
        private void PlayShatter(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.8));
            var ease = new ExponentialEase { Exponent = 3, EasingMode = EasingMode.EaseIn };
            
            // Skew angles are in degrees: X shears to 35 and Y to -25, both with the exponential
            // EaseIn, so the distortion builds late. The -15 degree turn is linear, and the scale
            // ends at 0.1.
            var skewAnimX = new DoubleAnimation(0, 35, duration) { EasingFunction = ease };
            var skewAnimY = new DoubleAnimation(0, -25, duration) { EasingFunction = ease };
            var rotateAnim = new DoubleAnimation(0, -15, duration);
            var scaleDown = new DoubleAnimation(1, 0.1, duration) { EasingFunction = ease };
            var fadeAnim = new DoubleAnimation(_baseOpacity, 0, duration) { EasingFunction = ease };
            fadeAnim.Completed += (s, e) => { ResetTransforms(0); tcs.TrySetResult(true); };
            
            _animSkew.BeginAnimation(SkewTransform.AngleXProperty, skewAnimX);
            _animSkew.BeginAnimation(SkewTransform.AngleYProperty, skewAnimY);
            _animRotate.BeginAnimation(RotateTransform.AngleProperty, rotateAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleDown);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleDown.Clone());
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// Dematerialize: Avatar fades and shrinks away.
        /// </summary>
        private void PlayDematerialize(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.8));
            var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
            
            // Root only shrinks to half size; the fade to 0 over the same 0.8 s makes it
            // disappear.
            var scaleDown = new DoubleAnimation(1, 0.5, duration) { EasingFunction = ease };
            var fadeAnim = new DoubleAnimation(_baseOpacity, 0, duration) { EasingFunction = ease };
            fadeAnim.Completed += (s, e) => { ResetTransforms(0); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleDown);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleDown.Clone());
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// FallAway: Avatar falls downward with rotation and fades.
        /// </summary>
        private void PlayFallAway(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.9));
            var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
            
            // Positive Y moves down, so Root drops 500 units while turning 45 degrees and
            // shrinking to 0.3. Every part shares the cubic EaseIn, starting slow and speeding up.
            var fallAnim = new DoubleAnimation(0, 500, duration) { EasingFunction = ease };
            var rotateAnim = new DoubleAnimation(0, 45, duration) { EasingFunction = ease };
            var scaleDown = new DoubleAnimation(1, 0.3, duration) { EasingFunction = ease };
            var fadeAnim = new DoubleAnimation(_baseOpacity, 0, duration) { EasingFunction = ease };
            fadeAnim.Completed += (s, e) => { ResetTransforms(0); tcs.TrySetResult(true); };
            
            _animTranslate.BeginAnimation(TranslateTransform.YProperty, fallAnim);
            _animRotate.BeginAnimation(RotateTransform.AngleProperty, rotateAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleDown);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleDown.Clone());
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        /// <summary>
        /// FlipOut: Avatar narrows horizontally and fades (like flipping away).
        /// </summary>
        private void PlayFlipOut(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.6));
            var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
            
            // Only the width collapses to 0, the reverse of FlipIn. The fade runs for the same 0.6
            // s and carries completion.
            var flipAnim = new DoubleAnimation(1, 0, duration) { EasingFunction = ease };
            var fadeAnim = new DoubleAnimation(_baseOpacity, 0, duration) { EasingFunction = ease };
            fadeAnim.Completed += (s, e) => { ResetTransforms(0); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, flipAnim);
            Root.BeginAnimation(OpacityProperty, fadeAnim);
        }

        // ==================== EMPHASIS ANIMATIONS ====================

        /// <summary>
        /// Earthquake: Intense shaking for alerts or warnings.
        /// </summary>
        private void PlayEarthquake(TaskCompletionSource<bool> tcs)
        {
            // new TimeSpan(0, 0, 0, 0, 800) is 800 ms.
            var duration = new TimeSpan(0, 0, 0, 0, 800);
            
            var shakeX = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration) };
            double[] xValues = { 0, 20, -18, 15, -12, 8, -5, 3, 0 };
            // Key times are spread evenly: 9 values give i/8, so the fourth value (15) sits at
            // 37.5 %, 300 ms in. Linear key frames interpolate between neighbors, and the
            // shrinking amplitudes damp the shake back to 0.
            for (int i = 0; i < xValues.Length; i++)
            {
                shakeX.KeyFrames.Add(new LinearDoubleKeyFrame(xValues[i], KeyTime.FromPercent((double)i / (xValues.Length - 1))));
            }
            
            var shakeY = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration) };
            double[] yValues = { 0, -12, 10, -14, 8, -5, 4, -2, 0 };
            // Y uses the same even spacing with different values, so the horizontal and vertical
            // jolts do not mirror each other.
            for (int i = 0; i < yValues.Length; i++)
            {
                shakeY.KeyFrames.Add(new LinearDoubleKeyFrame(yValues[i], KeyTime.FromPercent((double)i / (yValues.Length - 1))));
            }
            
            // Both axes last 800 ms, so waiting on X alone is enough. Opacity is not animated
            // here, and the reset restores the base value.
            shakeX.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animTranslate.BeginAnimation(TranslateTransform.XProperty, shakeX);
            _animTranslate.BeginAnimation(TranslateTransform.YProperty, shakeY);
        }

        /// <summary>
        /// Pulse: Gentle pulsing emphasis that repeats (like an impact).
        /// </summary>
        private void PlayPulse(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.3));
            
            // ElasticEase with one oscillation gives each rise a springy swing around 1.35.
            var pulse = new ElasticEase { Oscillations = 1, Springiness = 5, EasingMode = EasingMode.EaseOut };
            
            // AutoReverse makes one iteration go up and back in 0.6 s, and RepeatBehavior(3) runs
            // three iterations, so the pulse lasts 1.8 s before Completed fires.
            var scaleAnim = new DoubleAnimation(1, 1.35, duration) 
            { 
                EasingFunction = pulse, 
                AutoReverse = true, 
                RepeatBehavior = new RepeatBehavior(3) 
            };
            // A separate, identically configured animation drives ScaleY so both axes stay in
            // step.
            var scaleAnimY = new DoubleAnimation(1, 1.35, duration) 
            { 
                EasingFunction = pulse, 
                AutoReverse = true, 
                RepeatBehavior = new RepeatBehavior(3) 
            };
            
            scaleAnim.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimY);
        }

        /// <summary>
        /// Glitch: Digital glitch effect - rapid random jitter with opacity flicker.
        /// </summary>
        private void PlayGlitch(TaskCompletionSource<bool> tcs)
        {
            var duration = new TimeSpan(0, 0, 0, 0, 800);
            
            // Random jitter pattern
            var glitchX = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration) };
            // Discrete key frames jump to each value at its key time instead of interpolating. Ten
            // values give a step every 1/9 of 800 ms (about 89 ms), while the eight skew values
            // below step every 1/7 (about 114 ms), so jitter and skew change at different moments.
            double[] jitterX = { 0, 25, -18, 0, 30, -12, 0, -22, 15, 0 };
            for (int i = 0; i < jitterX.Length; i++)
            {
                glitchX.KeyFrames.Add(new DiscreteDoubleKeyFrame(jitterX[i], KeyTime.FromPercent((double)i / (jitterX.Length - 1))));
            }
            
            var glitchSkew = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration) };
            double[] skewValues = { 0, 20, -15, 25, 0, -18, 10, 0 };
            for (int i = 0; i < skewValues.Length; i++)
            {
                glitchSkew.KeyFrames.Add(new DiscreteDoubleKeyFrame(skewValues[i], KeyTime.FromPercent((double)i / (skewValues.Length - 1))));
            }
            
            // Opacity flicker
            var flicker = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration) };
            double baseOp = _baseOpacity;
            // Multiples of the base opacity make bright flashes, and Math.Min below caps each at
            // 1. With _baseOpacity 0.2 the sequence is 0.2, 0, 0.6, 0, 0.2, 0.8, 0, 0.4, 0, 0.2.
            // With 0.5, the 1.5 and 2.0 entries become 1.
            double[] opacities = { baseOp, 0, baseOp * 3, 0, baseOp, baseOp * 4, 0, baseOp * 2, 0, baseOp };
            for (int i = 0; i < opacities.Length; i++)
            {
                flicker.KeyFrames.Add(new DiscreteDoubleKeyFrame(Math.Min(opacities[i], 1), KeyTime.FromPercent((double)i / (opacities.Length - 1))));
            }
            
            // Completion follows the flicker; all three tracks last 800 ms.
            flicker.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            Root.BeginAnimation(OpacityProperty, flicker);
            _animTranslate.BeginAnimation(TranslateTransform.XProperty, glitchX);
            _animSkew.BeginAnimation(SkewTransform.AngleXProperty, glitchSkew);
        }

        /// <summary>
        /// Lightning: Quick strobe flash effect like a lightning strike.
        /// </summary>
        private void PlayLightning(TaskCompletionSource<bool> tcs)
        {
            // The strobe lasts 600 ms, and the discrete steps below fall at 48, 96, 198, 270 and
            // 360 ms.
            var duration = new TimeSpan(0, 0, 0, 0, 600);
            
            // Strobe opacity
            var strobe = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration) };
            // The fixed levels 0.7, 0.85 and 1 do not depend on _baseOpacity, so with a low base
            // they read as flashes. Only the last frame is linear, easing from 1 back to the base
            // over the final 240 ms.
            strobe.KeyFrames.Add(new DiscreteDoubleKeyFrame(_baseOpacity, KeyTime.FromPercent(0)));
            strobe.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.7, KeyTime.FromPercent(0.08)));
            strobe.KeyFrames.Add(new DiscreteDoubleKeyFrame(_baseOpacity, KeyTime.FromPercent(0.16)));
            strobe.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.85, KeyTime.FromPercent(0.33)));
            strobe.KeyFrames.Add(new DiscreteDoubleKeyFrame(_baseOpacity, KeyTime.FromPercent(0.45)));
            strobe.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromPercent(0.6)));
            strobe.KeyFrames.Add(new LinearDoubleKeyFrame(_baseOpacity, KeyTime.FromPercent(1)));
            
            // Scale flash
            var scaleFlash = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration) };
            // Scale jumps in step with the strobe, peaking at 1.08, 1.12 and 1.18, then eases
            // linearly back to 1.
            scaleFlash.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromPercent(0)));
            scaleFlash.KeyFrames.Add(new DiscreteDoubleKeyFrame(1.08, KeyTime.FromPercent(0.08)));
            scaleFlash.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromPercent(0.16)));
            scaleFlash.KeyFrames.Add(new DiscreteDoubleKeyFrame(1.12, KeyTime.FromPercent(0.33)));
            scaleFlash.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromPercent(0.45)));
            scaleFlash.KeyFrames.Add(new DiscreteDoubleKeyFrame(1.18, KeyTime.FromPercent(0.6)));
            scaleFlash.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(1)));
            // The clone is made after all key frames are added, so ScaleY gets the same frames as
            // ScaleX.
            var scaleFlashY = scaleFlash.Clone();
            
            strobe.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            Root.BeginAnimation(OpacityProperty, strobe);
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleFlash);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleFlashY);
        }

        /// <summary>
        /// Heartbeat: Double-pump scale pulse like a heartbeat.
        /// </summary>
        private void PlayHeartbeat(TaskCompletionSource<bool> tcs)
        {
            // Each 1.2 s beat pumps twice: 1.2 at 120 ms, back to 1 at 264 ms, 1.35 at 408 ms,
            // back to 1 at 624 ms, then rest. RepeatBehavior(2) plays it twice, 2.4 s in all.
            var duration = TimeSpan.FromSeconds(1.2);
            
            // Two-pump pattern
            var scaleAnim = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration), RepeatBehavior = new RepeatBehavior(2) };
            scaleAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0)));
            // KeySpline(0.4, 0, 0.6, 1) eases each segment in and out, so every pump starts and
            // stops gently.
            scaleAnim.KeyFrames.Add(new SplineDoubleKeyFrame(1.2, KeyTime.FromPercent(0.1), new KeySpline(0.4, 0, 0.6, 1)));
            scaleAnim.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromPercent(0.22), new KeySpline(0.4, 0, 0.6, 1)));
            scaleAnim.KeyFrames.Add(new SplineDoubleKeyFrame(1.35, KeyTime.FromPercent(0.34), new KeySpline(0.4, 0, 0.6, 1)));
            scaleAnim.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromPercent(0.52), new KeySpline(0.4, 0, 0.6, 1)));
            scaleAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(1)));
            
            // ScaleY gets its own identical key frames so both axes pulse together.
            var scaleAnimY = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration), RepeatBehavior = new RepeatBehavior(2) };
            scaleAnimY.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(0)));
            scaleAnimY.KeyFrames.Add(new SplineDoubleKeyFrame(1.2, KeyTime.FromPercent(0.1), new KeySpline(0.4, 0, 0.6, 1)));
            scaleAnimY.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromPercent(0.22), new KeySpline(0.4, 0, 0.6, 1)));
            scaleAnimY.KeyFrames.Add(new SplineDoubleKeyFrame(1.35, KeyTime.FromPercent(0.34), new KeySpline(0.4, 0, 0.6, 1)));
            scaleAnimY.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromPercent(0.52), new KeySpline(0.4, 0, 0.6, 1)));
            scaleAnimY.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromPercent(1)));
            
            scaleAnim.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimY);
        }

        /// <summary>
        /// Wobble: Rotational wobble effect like jelly or unsteady motion.
        /// </summary>
        private void PlayWobble(TaskCompletionSource<bool> tcs)
        {
            var duration = TimeSpan.FromSeconds(0.8);
            
            var wobble = new DoubleAnimationUsingKeyFrames { Duration = new Duration(duration) };
            // Eight angles spaced at i/7 of 800 ms, about 114 ms apart, swing from side to side
            // with shrinking amplitude and end at 0. Only rotation is animated.
            double[] angles = { 0, 12, -10, 8, -6, 4, -2, 0 };
            for (int i = 0; i < angles.Length; i++)
            {
                wobble.KeyFrames.Add(new LinearDoubleKeyFrame(angles[i], KeyTime.FromPercent((double)i / (angles.Length - 1))));
            }
            
            wobble.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animRotate.BeginAnimation(RotateTransform.AngleProperty, wobble);
        }

        /// <summary>
        /// Throb: A single throb of opacity and scale.
        /// </summary>
        private void PlayThrob(TaskCompletionSource<bool> tcs)
        {
            var duration = new Duration(TimeSpan.FromSeconds(0.5));
            
            // Each 0.5 s rise to 1.5 reverses, so the throb lasts 1.0 s. Completion follows this
            // ScaleX animation.
            var scaleUp = new DoubleAnimation(1, 1.5, duration) 
            { 
                AutoReverse = true, 
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } 
            };
            var scaleUpY = new DoubleAnimation(1, 1.5, duration) 
            { 
                AutoReverse = true, 
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } 
            };
            // The opacity target is three times the base, capped at 0.6: a base of 0.15 goes to
            // 0.45, and a base of 0.3 goes to 0.6 instead of 0.9. With a base above 0.6 the target
            // is lower, so the throb dims instead.
            var opacityPulse = new DoubleAnimation(_baseOpacity, Math.Min(_baseOpacity * 3, 0.6), duration) 
            { 
                AutoReverse = true, 
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } 
            };
            
            scaleUp.Completed += (s, e) => { ResetTransforms(_baseOpacity); tcs.TrySetResult(true); };
            
            _animScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleUp);
            _animScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleUpY);
            Root.BeginAnimation(OpacityProperty, opacityPulse);
        }

        // ==================== HELPER METHODS ====================

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A null root yields nothing.
            if (depObj != null)
            {
                // The walk is depth-first: each matching child is yielded before any of its own
                // descendants, and the search continues into a match's children, so nested matches
                // are yielded too. depObj itself is never yielded.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion runs for every child, matching or not. Because this is an
                    // iterator, the walk is repeated on each enumeration.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
