using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace EllaFen
{
	/// <summary>
	/// Binds an overlay window to a main window. While they share a monitor, moves, resizes and
	/// state changes on either are copied to the other. On different monitors they act separately.
	/// Also hides the cursor after inactivity.
	/// </summary>
	public class OverlayWindowHelper
	{
		private Window OverlayWindow; // The new overlay window to be drawn
		private Window WindowToOverlay; // The original window you overlayed
		private bool treatBothWindowsAsOne;
		private bool TreatBothWindowsAsOne
		{
			get
			{
				return treatBothWindowsAsOne;
			}
			set
			{
				treatBothWindowsAsOne = value;
			}
		}

		// Independent mode: overlay is a standalone window on a different monitor.
		// Sizing/positioning/state events are ignored.
		private bool _independentMode = false;

		// Methods required for hiding mouse cursor when no movement occurs within window for specified amount of time
		private bool cursorHidden = false;

		private DispatcherTimer inactivityTimer;

		private TimeSpan activityThreshold = TimeSpan.FromSeconds(3);

		// Methods for finding a named window
		[DllImport("user32.dll", EntryPoint = "FindWindow")]
		public static extern int FindWindow(String lpClassName, String lpWindowName);

		// Handle process messages in Windows
		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		public static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Pass 2 Windows, a Control Window and a new Overlay window
		/// </summary>
		/// <param name="overlayWindow">New Overlay that goes over the top. Put the controls you want on the overlay window</param>
		/// <param name="windowToOverlay">Control Window. Put the controls you won't to move in the control window</param>
		/// <param name="bTreatBothWindowsAsOne">If true the windows will be treated with some special binding. What happens to 1 window happens to the other. 
		/// If they are on diffent monitors the setting are overriden. If false then the windows function as completely independent windows.</param>
		public OverlayWindowHelper(Window overlayWindow, Window windowToOverlay, bool bTreatBothWindowsAsOne = true)
		{
			OverlayWindow = overlayWindow;
			WindowToOverlay = windowToOverlay;

			// If the windows are on different screens, force independent mode
			WpfScreen screenOverlay = WpfScreen.GetScreenFrom(overlayWindow);
			WpfScreen screenMain = WpfScreen.GetScreenFrom(windowToOverlay);
			if (!screenOverlay.Equals(screenMain))
			{
				// Different monitors always means independent
				bTreatBothWindowsAsOne = false;
			}

			TreatBothWindowsAsOne = bTreatBothWindowsAsOne;
			// Independent mode is decided only here. treatBothWindowsAsOne is later flipped by the
			// location and screen checks.
			_independentMode = !bTreatBothWindowsAsOne;

			// Only set initial window chrome on first setup, not on re-attach
			bool bFirstSetup = !OverlayWindow.IsLoaded;

			// Do this regardless (safety)
			OverlayWindow.ShowInTaskbar = false;
			// A linked overlay takes its size from the main window, so it cannot be resized
			// itself. An independent overlay has no border, so it gets a grip.
			OverlayWindow.ResizeMode = (bTreatBothWindowsAsOne ? ResizeMode.NoResize : ResizeMode.CanResizeWithGrip);

			if (bFirstSetup)
			{
				// WPF rejects changes to AllowsTransparency once a window has been shown, and
				// transparency needs WindowStyle.None. That is why both are set only before the
				// first Show, with the style set first.
				OverlayWindow.WindowStyle = WindowStyle.None;
				OverlayWindow.AllowsTransparency = bTreatBothWindowsAsOne;
			}

			OverlayWindow.Background = Brushes.Transparent;
			OverlayWindow.WindowState = WindowToOverlay.WindowState;

			// If they want only 1 window, when they move / resize one, the other will follow.
			OverlayWindow.SizeChanged += OverlayWindow_SizeChanged;
			OverlayWindow.LocationChanged += OverlayWindow_LocationChanged;
			OverlayWindow.MouseDoubleClick += OverlayWindow_MouseDoubleClick;
			OverlayWindow.StateChanged += OverlayWindow_StateChanged;
			OverlayWindow.MouseDown += OverlayWindow_MouseDown;

			WindowToOverlay.Activated += WindowToOverlay_Activated;
			WindowToOverlay.IsVisibleChanged += new DependencyPropertyChangedEventHandler(WindowToOverlay_IsVisibleChanged);
			WindowToOverlay.SizeChanged += WindowToOverlay_SizeChanged;
			WindowToOverlay.LocationChanged += WindowToOverlay_LocationChanged;
			WindowToOverlay.StateChanged += WindowToOverlay_StateChanged;
			WindowToOverlay.MouseLeftButtonDown += WindowToOverlay_MouseLeftButtonDown;

			// Manual startup location keeps the Top and Left values copied from the main window.
			OverlayWindow.WindowStartupLocation = WindowStartupLocation.Manual;

			// Owned windows stay above their owner and minimise with it.
			OverlayWindow.Owner = WindowToOverlay;
			OverlayWindow.Closed += OverlayWindow_Closed;

			SizeToWindowToOverlay();

			WindowControlBox cbox = OverlayWindow.FindName("ControlBox") as WindowControlBox;
			if (cbox != null)
			{
				cbox.StateChange += ControlBox_StateChange;
				cbox.SetState(WindowToOverlay.WindowState);
			}

			if (bFirstSetup)
			{
				OverlayWindow.Show();
				// Sized again after Show, then twice more at Loaded and Background priority, so
				// the last copy runs after layout has settled.
				SizeToWindowToOverlay();

				// Reapply after layout/render pipeline has had a chance to update actual rendered size on fullscreen second display.
				OverlayWindow.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => { SizeToWindowToOverlay(); }));
				OverlayWindow.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { SizeToWindowToOverlay(); }));

			}

			// With a 1 second tick and a 3 second threshold, the cursor hides between 3 and 4
			// seconds after the last input.
			inactivityTimer = new DispatcherTimer();
			inactivityTimer.Interval = new TimeSpan(0, 0, 1);
			inactivityTimer.Tick += Timer_Tick;
			inactivityTimer.Start();

		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			try
			{
				// If the owner window moved monitors, update accordingly
				CheckScreens();

				// GetLastInputInfo is session-wide, so input to any application resets this.
				TimeSpan timeSinceLastOurOwnInput = User32Interop.GetLastInput();

				// Action the inactivity timeout if we need to
				bool shouldHideCursor = timeSinceLastOurOwnInput > activityThreshold;
				// Acts only on a change, so OverrideCursor and HandleAction run once per
				// transition rather than on every tick.
				if (cursorHidden != shouldHideCursor)
				{
					WindowInteropHelper lvWindow = new WindowInteropHelper(OverlayWindow);
					IOverlayWindow overlay = OverlayWindow as IOverlayWindow;

					if (shouldHideCursor)
					{
						Mouse.OverrideCursor = Cursors.None;
						SendMessage(lvWindow.Handle, 0x02A3, IntPtr.Zero, IntPtr.Zero);

						if (overlay != null)
							overlay.HandleAction("inactivity", null);
					}
					else
					{
						Mouse.OverrideCursor = null;

						if (overlay != null)
							overlay.HandleAction("activity", null);
					}

					cursorHidden = shouldHideCursor;
				}
			}
			catch (Exception)
			{
				// Safety: if something throws, make sure we restore the cursor
				if (cursorHidden)
				{
					Mouse.OverrideCursor = null;
					cursorHidden = false;
				}
			}
		}

		private void OverlayWindow_Closed(object sender, EventArgs e)
		{
			// Safety: stop the timer and restore the cursor when the overlay closes
			if (inactivityTimer != null)
			{
				inactivityTimer.Stop();
				inactivityTimer.Tick -= Timer_Tick;
				// Clearing the field makes a repeated Closed event do nothing.
				inactivityTimer = null;
			}

			if (cursorHidden)
			{
				Mouse.OverrideCursor = null;
				cursorHidden = false;
			}
		}

		private void OverlayWindow_MouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void OverlayWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		}

		private void WindowToOverlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Measured from the overlay's origin. A click at X 60 drags the main window and
				// one at X 80 does not. DragMove throws if the left button is no longer pressed,
				// which the catch absorbs.
				Point aPoint = e.GetPosition(OverlayWindow);

				double fX = aPoint.X;
				double fY = aPoint.Y;
				if (fX > 75)
					return;

				WindowToOverlay.DragMove(); // allow dragging of the parent form
			}
			catch (Exception)
			{
				// Don't really care about errors here since it's only used for user dragging of the parent control window
			}
		}

		private void OverlayWindow_StateChanged(object sender, EventArgs e)
		{
			// In independent mode, overlay state changes never reach the main window.
			if (_independentMode)
				return;

			WindowToOverlay.WindowState = OverlayWindow.WindowState;
		}

		private void SizeToOverlay()
		{
			WindowToOverlay.Top = OverlayWindow.Top;
			WindowToOverlay.Left = OverlayWindow.Left;
			WindowToOverlay.Width = OverlayWindow.Width;
			WindowToOverlay.Height = OverlayWindow.Height;
		}

		private void SizeToWindowToOverlay()
		{
			OverlayWindow.Top = WindowToOverlay.Top;
			OverlayWindow.Left = WindowToOverlay.Left;
			OverlayWindow.Width = WindowToOverlay.Width;
			OverlayWindow.Height = WindowToOverlay.Height;
		}

		private void WindowToOverlay_StateChanged(object sender, EventArgs e)
		{
			if (!treatBothWindowsAsOne)
				return;

			// Minimising is copied to the overlay only when both share a screen. Other states are
			// always copied.
			if (WindowToOverlay.WindowState == WindowState.Minimized)
			{
				WpfScreen overlayScreen = WpfScreen.GetScreenFrom(OverlayWindow);
				WpfScreen controlBoxScreen = WpfScreen.GetScreenFrom(WindowToOverlay);
				if (overlayScreen != null && controlBoxScreen != null && overlayScreen.Equals(controlBoxScreen))
				{
					OverlayWindow.WindowState = WindowToOverlay.WindowState;
				}
			}
			else
			{
				OverlayWindow.WindowState = WindowToOverlay.WindowState;
			}
		}

		private void ControlBox_StateChange(string strState, ref bool bCancel)
		{
			// A handler that sets bCancel stops the state change.
			if (bCancel == false)
			{
				SetState(strState);
			}
		}

		/// <summary>
		/// Accepts "min", "max", "windowed" or "normal", and "close". Other strings are ignored.
		/// States are applied to the main window, and its StateChanged handler passes them on to
		/// the overlay when linked. "close" closes the main window only when linked, and always
		/// closes the overlay.
		/// </summary>
		public void SetState(string strState)
		{
			switch (strState)
			{
				case "min":
					{
						WindowToOverlay.WindowState = WindowState.Minimized;
						break;
					}
				case "max":
					{
						WindowToOverlay.WindowState = WindowState.Maximized;
						break;
					}
				case "windowed":
				case "normal":
					{
						WindowToOverlay.WindowState = WindowState.Normal;
						break;
					}
				case "close":
					{
						if (treatBothWindowsAsOne)
							WindowToOverlay.Close();

						OverlayWindow.Close();
						break;
					}
				default:
					{
						break;
					}
			}

		}

		private void OverlayWindow_LocationChanged(object sender, EventArgs e)
		{
			// Checked before the link flag, because independent mode has that flag false and would
			// otherwise return before the owner update.
			if (_independentMode)
			{
				// In independent mode, just fix the owner if we crossed monitors
				UpdateOwnerForScreen();
				return;
			}

			// If "one window mode" is on, then we update the other window's position to match our own
			if (!treatBothWindowsAsOne)
				return;

			WpfScreen overlayScreen = WpfScreen.GetScreenFrom(OverlayWindow);
			WpfScreen windowToOverlayScreen = WpfScreen.GetScreenFrom(WindowToOverlay);
			if (!overlayScreen.Equals(windowToOverlayScreen))
			{
				// Dragging the overlay onto another monitor unlinks the windows. CheckScreens
				// relinks them on a later tick once they share a screen again.
				treatBothWindowsAsOne = false;
				return;
			}

			// Only position is copied here. Size is kept in step by the SizeChanged handlers.
			WindowToOverlay.Left = OverlayWindow.Left;
			WindowToOverlay.Top = OverlayWindow.Top;
		}

		/// <summary>
		/// In independent mode, ensure the Owner relationship matches whether
		/// the overlay is on the same screen as the main window. This handles
		/// the case where WindowStartupLocation.Manual + Owner pulls the
		/// overlay to the wrong monitor on initial creation.
		/// </summary>
		private void UpdateOwnerForScreen()
		{
			try
			{
				WpfScreen overlayScreen = WpfScreen.GetScreenFrom(OverlayWindow);
				WpfScreen mainScreen = WpfScreen.GetScreenFrom(WindowToOverlay);

				bool sameScreen = overlayScreen != null && mainScreen != null && overlayScreen.Equals(mainScreen);

				// An unowned overlay shows in the taskbar so it can be reached on its own. An
				// owned one relies on its owner's entry.
				if (!sameScreen && OverlayWindow.Owner != null)
				{
					OverlayWindow.Owner = null;
					OverlayWindow.ShowInTaskbar = true;
				}
				else if (sameScreen && OverlayWindow.Owner == null)
				{
					OverlayWindow.Owner = WindowToOverlay;
					OverlayWindow.ShowInTaskbar = false;
				}
			}
			catch (Exception)
			{
				// Ignore screen detection errors
			}
		}

		private void OverlayWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (!treatBothWindowsAsOne)
				return;

			WindowToOverlay.Width = OverlayWindow.Width;
			WindowToOverlay.Height = OverlayWindow.Height;
		}

		private void WindowToOverlay_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (!treatBothWindowsAsOne)
				return;

			OverlayWindow.Width = WindowToOverlay.Width;
			OverlayWindow.Height = WindowToOverlay.Height;
		}

		private void CheckScreens()
		{
			WpfScreen screenOverlay = WpfScreen.GetScreenFrom(OverlayWindow);
			WpfScreen screenMain = WpfScreen.GetScreenFrom(WindowToOverlay);
			bool bSame = screenOverlay.Equals(screenMain);

			// In independent mode, don't flip back to "one window" when they're
			// on the same screen - that's the whole point of independent mode.
			if (_independentMode && bSame)
				return;

			// If the window was moved to a different monitor since we last checked
			if (bSame != TreatBothWindowsAsOne)
			{

				TreatBothWindowsAsOne = bSame;

				// Only force the sizing if true, because it's a pretty big change
				if (bSame)
				{
					SizeToWindowToOverlay();
				}
			}
		}

		/// <summary>
		/// The Window being overlayed has moved, update the position of the overlay window to match
		/// </summary>
		private void WindowToOverlay_LocationChanged(object sender, EventArgs e)
		{
			if (_independentMode)
				return;

			WpfScreen overlayScreen = WpfScreen.GetScreenFrom(OverlayWindow);
			WpfScreen windowToOverlayScreen = WpfScreen.GetScreenFrom(WindowToOverlay);
			if (!overlayScreen.Equals(windowToOverlayScreen))
			{
				treatBothWindowsAsOne = false;
				return;
			}
			else
			{
				// Moving the main window back onto the overlay's screen relinks at once, without
				// waiting for the timer.
				if (treatBothWindowsAsOne == false)
				{
					treatBothWindowsAsOne = true;
				}
			}

			if (treatBothWindowsAsOne)
			{
				OverlayWindow.Left = WindowToOverlay.Left;
				OverlayWindow.Top = WindowToOverlay.Top;
			}
		}

		/// <summary>
		/// Used for making the overlay window visible again after the window being overlayed has been closed, hidden, and then shown again
		/// </summary>
		private void WindowToOverlay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// Only showing is mirrored. Hiding the main window does not hide the overlay here.
				if ((bool)e.NewValue == true)
				{
					OverlayWindow.Visibility = Visibility.Visible;
				}
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// If the main window is opened, make sure the overlay window is also active / in front of it
		/// </summary>
		private void WindowToOverlay_Activated(object sender, EventArgs e)
		{
			try
			{
				if (_independentMode) // Don't include the modal window if independent mode is on
					return;

				// Reassigned on each activation so the overlay stays in front of the main window.
				OverlayWindow.Owner = WindowToOverlay;
			}
			catch (Exception)
			{
			}
		}
	}

	public static class User32Interop
	{
		private struct LASTINPUTINFO
		{
			public uint cbSize;
			public uint dwTime;
		}

		[DllImport("user32.dll", EntryPoint = "GetLastInputInfo", SetLastError = true)]
		private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

		public static TimeSpan GetLastInput()
		{
			LASTINPUTINFO plii = new LASTINPUTINFO();
			// GetLastInputInfo fails unless cbSize holds the structure size, 8 bytes.
			plii.cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>(plii);
			if (GetLastInputInfo(ref plii))
			{
				// Both values are millisecond tick counts that wrap. Casting dwTime to int keeps
				// the difference right across a wrap. For example, TickCount 1000 with dwTime
				// 4294966296 gives 1000 - (-1000) = 2000 ms.
				return TimeSpan.FromMilliseconds(Environment.TickCount - (int)plii.dwTime);
			}

			// Timer_Tick catches this and restores the cursor.
			throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
		}
	}
}
