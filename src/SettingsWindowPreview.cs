using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SyvaVel
{
	/// <summary>
	/// Scene control: a fixed 305-unit-high canvas, filled into a Viewbox, holds two window
	/// pictures with seasonal trim plus a SceneWeather layer. SetRules clips that weather layer so
	/// it can draw behind or in front of each window, and the canvas is widened on resize to keep
	/// the control's aspect ratio.
	/// </summary>
	internal sealed class SettingsWindowPreview : Grid
	{
		/// <summary>
		/// Scene-space rectangle of the first window picture in the unshifted 820-wide layout;
		/// SetRules offsets it by the same horizontal shift the resize handler applies to the
		/// windows canvas.
		/// </summary>
		private static readonly Rect explorerBounds = new Rect(105.0, 50.0, 351.0, 195.0);

		private static readonly Rect chromeBounds = new Rect(346.0, 85.0, 383.0, 203.0);

		private readonly Canvas canvas;

		private readonly Canvas windows;

		private readonly SceneWeather weather;

		private readonly Canvas explorerTrim;

		private readonly Canvas chromeTrim;

		private readonly Image floor;

		/// <summary>
		/// Last flags passed to SetRules, replayed on every resize so the clip geometries follow
		/// the new canvas width.
		/// </summary>
		private bool showExplorer;

		private bool showChrome;

		private readonly Profile profile;

		/// <summary>
		/// Found on Loaded and kept so their handlers can be detached on Unloaded.
		/// </summary>
		private System.Windows.Window host;

		private ScrollViewer scroller;

		internal SettingsWindowPreview(Profile p, bool compact)
		{
			canvas = new Canvas
			{
				Width = 820.0,
				Height = 305.0,
				ClipToBounds = true
			};
			windows = new Canvas();
			weather = new SceneWeather();
			profile = p;
			// Only the height is fixed here; the width comes from layout, and the SizeChanged
			// handler adapts the canvas to it.
			Height = compact ? 190 : 260;
			Background = new ImageBrush(ArtCatalog.Get("scene-wallpaper"))
			{
				Stretch = Stretch.UniformToFill
			};
			Children.Add(new Viewbox
			{
				Child = canvas,
				Stretch = Stretch.Fill
			});
			RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
			// Added before weather and caption, so the weather layer and the caption draw over the
			// window pictures.
			canvas.Children.Add(windows);
			explorerTrim = Window("explorer", explorerBounds);
			chromeTrim = Window("chrome", chromeBounds);
			// floor stays null outside winter, which the resize handler checks for.
			if (profile.EffectiveSeason == "winter")
			{
				floor = Picture(canvas, "scene-snow-edge", new Rect(-7.0, 290.0, 834.0, 18.0));
			}
			TextBlock caption = new TextBlock
			{
				Text = Localizer.Translate(profile.Festive ? "Праздничная зима" : profile.EffectiveName),
				Foreground = Brushes.White,
				FontFamily = TypeScale.Face,
				FontSize = 18.0,
				FontWeight = FontWeights.SemiBold,
				Effect = new DropShadowEffect
				{
					BlurRadius = 4.0,
					ShadowDepth = 1.3,
					Color = Colors.Black
				}
			};
			// Only the width is updated later, because the canvas height stays 305.
			weather.Width = canvas.Width;
			weather.Height = canvas.Height;
			canvas.Children.Add(weather);
			canvas.Children.Add(caption);
			Canvas.SetLeft(caption, 16.0);
			Canvas.SetTop(caption, 12.0);
			SizeChanged += delegate
			{
				// Skips zero-size layout passes, which would otherwise divide by an ActualHeight
				// of zero.
				if (!(ActualWidth <= 0.0) && !(ActualHeight <= 0.0))
				{
					// Keeps the height at 305 and matches the control's aspect ratio, so the Fill
					// Viewbox scales evenly. Example: a 610x190 control gives 610*305/190 ≈ 979.2,
					// and the windows move right by (979.2-820)/2 ≈ 79.6.
					canvas.Width = ActualWidth * canvas.Height / ActualHeight;
					Canvas.SetLeft(windows, (canvas.Width - 820.0) * 0.5);
					weather.Width = canvas.Width;
					if (floor != null)
					{
						floor.Width = canvas.Width + 14.0;
					}
					Clip = new RectangleGeometry(new Rect(RenderSize), 10.0, 10.0);
					SetRules(showExplorer, showChrome);
				}
			};
			Loaded += delegate
			{
				// Hooking StateChanged lets minimizing the window stop the weather animation.
				host = System.Windows.Window.GetWindow(this);
				if (host != null)
				{
					host.StateChanged += RefreshAnimation;
				}
				// Walks up the visual tree to the nearest ScrollViewer, so scrolling the preview
				// out of view also stops the animation.
				DependencyObject parent = VisualTreeHelper.GetParent(this);
				while (parent != null)
				{
					scroller = parent as ScrollViewer;
					if (scroller != null)
					{
						scroller.ScrollChanged += ScrollChanged;
						break;
					}
					parent = VisualTreeHelper.GetParent(parent);
				}
				// First evaluation, since none of the hooked events has fired yet.
				RefreshAnimation(this, EventArgs.Empty);
			};
			IsVisibleChanged += delegate
			{
				RefreshAnimation(this, EventArgs.Empty);
			};
			Unloaded += delegate
			{
				if (host != null)
				{
					host.StateChanged -= RefreshAnimation;
				}
				if (scroller != null)
				{
					scroller.ScrollChanged -= ScrollChanged;
				}
				host = null;
				scroller = null;
				weather.SetRunning(false);
			};
		}

		private void ScrollChanged(object sender, ScrollChangedEventArgs args)
		{
			RefreshAnimation(this, EventArgs.Empty);
		}

		/// <summary>
		/// Animates only while loaded, visible and in a window that is not minimized; inside a
		/// scroller, the control must also overlap the viewport.
		/// </summary>
		private void RefreshAnimation(object sender, EventArgs args)
		{
			bool animate = IsLoaded && IsVisible && host != null && host.WindowState != WindowState.Minimized;
			if (animate && scroller != null && scroller.IsAncestorOf(this) && scroller.ViewportHeight > 0.0)
			{
				// Bounds in scroller coordinates; with ViewportHeight 400, a rect whose Top is 420
				// fails the overlap test and pauses the weather.
				Rect rect = TransformToAncestor(scroller).TransformBounds(new Rect(RenderSize));
				animate = rect.Bottom > 0.0 && rect.Top < scroller.ViewportHeight;
			}
			weather.Configure(profile, false, animate);
		}

		/// <summary>
		/// Places a non-hit-testable image stretched to bounds at its canvas position and returns
		/// it.
		/// </summary>
		private static Image Picture(Canvas target, string key, Rect bounds)
		{
			Image image = UiBuilder.Image(key, bounds.Width, bounds.Height);
			image.Stretch = Stretch.Fill;
			image.IsHitTestVisible = false;
			target.Children.Add(image);
			Canvas.SetLeft(image, bounds.X);
			Canvas.SetTop(image, bounds.Y);
			return image;
		}

		/// <summary>
		/// The window picture itself always stays visible; only the returned trim canvas holds the
		/// seasonal decorations, so SetRules can toggle them alone.
		/// </summary>
		private Canvas Window(string id, Rect bounds)
		{
			Picture(windows, "scene-" + id, bounds);
			Canvas trim = UiBuilder.Tag(new Canvas
			{
				IsHitTestVisible = false
			}, "preview-frame-" + id, "Украшения рамы");
			windows.Children.Add(trim);
			double left = bounds.Left;
			double top = bounds.Top;
			double width = bounds.Width;
			// Any season other than winter, spring or summer falls through to the final branch.
			if (profile.EffectiveSeason == "winter")
			{
				if (profile.Festive)
				{
					Picture(trim, "scene-garland", new Rect(left + 3.0, top - 1.0, width - 6.0, 16.0));
				}
				Picture(trim, "scene-snow-edge", new Rect(left, top - 7.0, width, 9.0));
				if (profile.Festive && id == "explorer")
				{
					// Centres the 50-wide image at 65% of the window width; for the first window
					// that is 105+351*0.65-25 ≈ 308.2.
					Picture(trim, "material-candles", new Rect(left + width * 0.65 - 25.0, top - 36.0, 50.0, 33.0));
				}
				if (profile.Festive && id == "chrome" && profile.HeroEnabled("bullfinch"))
				{
					Picture(trim, "bird", new Rect(left + width * 0.68 - 19.0, top - 38.0, 38.0, 33.0));
				}
			}
			else if (profile.EffectiveSeason == "spring")
			{
				Picture(trim, "scene-spring-branch", new Rect(left - 7.0, top - 31.0, 60.0, 46.0));
				Picture(trim, "material-blossom", new Rect(left + width * 0.78, top - 15.0, 23.0, 20.0));
			}
			else if (profile.EffectiveSeason == "summer")
			{
				Picture(trim, "material-green-leaf", new Rect(left + 5.0, top - 19.0, 34.0, 22.0));
				Picture(trim, "material-butterfly", new Rect(left + width * 0.7, top - 33.0, 39.0, 35.0));
			}
			else
			{
				Picture(trim, "material-oak-leaf", new Rect(left - 2.0, top - 22.0, 35.0, 26.0));
				Picture(trim, "material-autumn-leaf", new Rect(left + 40.0, top - 25.0, 30.0, 27.0));
			}
			return trim;
		}

		/// <summary>
		/// Also called from the resize handler with the stored flags, so all geometry is rebuilt in
		/// the current shifted coordinates.
		/// </summary>
		internal void SetRules(bool explorer, bool chrome)
		{
			showExplorer = explorer;
			showChrome = chrome;
			explorerTrim.Visibility = explorer ? Visibility.Visible : Visibility.Collapsed;
			chromeTrim.Visibility = chrome ? Visibility.Visible : Visibility.Collapsed;
			double shift = (canvas.Width - 820.0) * 0.5;
			RectangleGeometry scene = new RectangleGeometry(new Rect(0.0, 0.0, canvas.Width, canvas.Height));
			RectangleGeometry explorerArea = new RectangleGeometry(Rect.Offset(explorerBounds, shift, 0.0), 7.0, 7.0);
			RectangleGeometry chromeArea = new RectangleGeometry(Rect.Offset(chromeBounds, shift, 0.0), 7.0, 7.0);
			// The scene minus both window areas, whatever the flags; weather drawn here appears
			// behind the windows.
			PathGeometry behind = Geometry.Combine(Geometry.Combine(scene, explorerArea, GeometryCombineMode.Exclude, null), chromeArea, GeometryCombineMode.Exclude, null);
			// Frozen geometries cannot be modified afterwards.
			behind.Freeze();
			weather.BehindWindows = behind;
			// A window's area ends up in the front geometry only when its flag is true: explorer's
			// area is cut out when it is off, and chrome's is united (no change, since the scene
			// already covers it) or cut out.
			Geometry front = scene;
			if (!explorer)
			{
				front = Geometry.Combine(scene, explorerArea, GeometryCombineMode.Exclude, null);
			}
			front = Geometry.Combine(front, chromeArea, chrome ? GeometryCombineMode.Union : GeometryCombineMode.Exclude, null);
			front.Freeze();
			weather.BeforeWindows = front;
			// Forces the weather layer to repaint with the new geometries.
			weather.InvalidateVisual();
		}
	}

	/// <summary>
	/// Plain settable data with no logic of its own.
	/// </summary>
	internal sealed class DesktopProgramInfo
	{
		public string name
		{
			get;
			set;
		}

		public string executable
		{
			get;
			set;
		}

		public string iconPath
		{
			get;
			set;
		}

		public bool serviceOverlay
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Mutable state holder with no behaviour here.
	/// </summary>
	internal sealed class ProgramServiceState
	{
		/// <summary>
		/// Nullable, so it can hold no value as well as true or false.
		/// </summary>
		public bool? startupEnabled
		{
			get;
			set;
		}

		public string startupStatus
		{
			get;
			set;
		}

		public int startupAck
		{
			get;
			set;
		}

		public int updateAck
		{
			get;
			set;
		}

		public int supportAck
		{
			get;
			set;
		}

		public string updateStatus
		{
			get;
			set;
		}

		public bool updateBusy
		{
			get;
			set;
		}

		public bool updateInstallable
		{
			get;
			set;
		}

		public bool exitForUpdate
		{
			get;
			set;
		}

		public string updateVersion
		{
			get;
			set;
		}

		public int updateProgress
		{
			get;
			set;
		}

		public Dictionary<string, string> updateNotes
		{
			get;
			set;
		}

		public string channel
		{
			get;
			set;
		}

		public bool supportAllowed
		{
			get;
			set;
		}

		public bool storeBusy
		{
			get;
			set;
		}

		public string supportRequest
		{
			get;
			set;
		}

		public string supportStatus
		{
			get;
			set;
		}

		public string ticket
		{
			get;
			set;
		}
	}
}
