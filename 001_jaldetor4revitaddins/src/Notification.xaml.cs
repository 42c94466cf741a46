/*
 * Transient message window that appears 10 pixels right of and below the mouse cursor and fades in
 * over 300 ms. It stays for the given number of seconds, then fades out over 500 ms and closes
 * itself; with 1.5 seconds it is gone about 2 seconds after loading.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Animation;
using Point = System.Drawing.Point;

namespace PointStreamRevit
{
	public partial class Notification : Window
	{
		private readonly string mMessage;
		private readonly float mFadeOutAfterSec;

		[DllImport("user32.dll")]
		public static extern bool GetCursorPos(out Point lpPoint);
		public Notification(string message, float fadeOutAfterSec)
		{
			mMessage = message;
			mFadeOutAfterSec = fadeOutAfterSec;
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			MessageText.Text = mMessage;
			// GetCursorPos gives the cursor position in screen coordinates.
			GetCursorPos(out Point cursorPos);
			this.Left = cursorPos.X + 10;
			this.Top = cursorPos.Y + 10;

			var fadeInAnimation = new DoubleAnimation
			{
				From = 0,
				To = 1,
				Duration = TimeSpan.FromMilliseconds(300)
			};
			this.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);

			var timer = new System.Windows.Threading.DispatcherTimer();
			timer.Interval = TimeSpan.FromSeconds(mFadeOutAfterSec);
			timer.Tick += (s, args) =>
			{
				// Stopped on the first tick so the fade-out starts only once.
				timer.Stop();
				var fadeOutAnimation = new DoubleAnimation
				{
					From = 1,
					To = 0,
					Duration = TimeSpan.FromMilliseconds(500)
				};
				fadeOutAnimation.Completed += (s2, e2) => this.Close(); // close after fade-out
				this.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
			};
			timer.Start();
		}
	}
}
