/*
 * Builds the app's WPF controls in code and holds a small snow-and-pieces model for a play area.
 * ApplyTheme writes one of two colour palettes into the application resources, or system brushes
 * under high contrast, and returns whether the dark palette is active so PaintCaption can colour
 * the window frame to match. Each builder reads those resource brushes and named styles when it is
 * called, so ApplyTheme must run before any control is built. Visible text and automation names go
 * through Localizer.Translate. SnowPlay keeps snow depth in 64 columns across a 0–1 width; pieces
 * take snow to be rolled and can be stacked up to size 3.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SyvaVel
{
    static class UiBuilder
    {
        /// <summary>
        /// P/Invoke into dwmapi; the returned status is ignored, and PaintCaption catches a missing
        /// DLL or entry point.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

        /// <summary>
        /// The ResourceDictionary indexer returns null for a missing key, so the result is null in
        /// that case rather than an exception.
        /// </summary>
        public static Brush Brush(string name)
        {
            return (Brush)Application.Current.Resources[name];
        }

        /// <summary>
        /// Gray is the fallback both for a missing key and for a brush that is not a
        /// SolidColorBrush.
        /// </summary>
        public static Color ColorOf(string name)
        {
            SolidColorBrush b = Brush(name) as SolidColorBrush;
            return b == null ? Colors.Gray : b.Color;
        }

        /// <summary>
        /// Frozen so that one unmodifiable brush instance can be shared by every control that reads
        /// the resource.
        /// </summary>
        static SolidColorBrush Solid(string hex)
        {
            SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Alpha is expected in 0–1: for example .14 gives Math.Round(35.7) = 36 for the alpha
        /// byte, while the RGB comes from the named resource.
        /// </summary>
        public static Brush Tint(string name, double alpha)
        {
            Color c = ColorOf(name);
            SolidColorBrush b = new SolidColorBrush(Color.FromArgb((byte)Math.Round(255 * alpha), c.R, c.G, c.B));
            b.Freeze();
            return b;
        }

        /// <summary>
        /// Theme 1 means light and theme 2 follows the Windows setting; any other value means dark.
        /// </summary>
        public static bool ApplyTheme(int theme)
        {
            bool dark = theme != 1;
            // AppsUseLightTheme = 0 means dark, and a missing value defaults to 1 (light); a
            // missing key returns null, which Convert.ToInt32 turns into 0, so dark.
            if (theme == 2)
                dark = Convert.ToInt32(Microsoft.Win32.Registry.GetValue(
                    @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                    "AppsUseLightTheme", 1)) == 0;
            // keys, darkColors and lightColors are parallel arrays, so a new key needs an entry at
            // the same index in both palettes.
            string[] keys =
            {
                "Base", "Sidebar", "Surface", "Field", "Line", "Ink", "Muted",
                "Accent", "AccentInk", "Selection", "Off", "Focus"
            };
            string[] darkColors = { "#102920", "#0F251F", "#18362D", "#172F28", "#415B50",
                            "#F5F4E3", "#C0D0C4", "#98E0B3", "#103426", "#294B3F",
                            "#68786F", "#A8EBC5" };
            string[] lightColors = { "#F6F3E9", "#FAF8EF", "#FFFDF6", "#F3F3E8", "#A2B5A6",
                            "#253F32", "#4E6758", "#347754", "#FFFFFF", "#DDECE1",
                            "#768179", "#245F43" };
            ResourceDictionary resources = Application.Current.Resources;
            for (int i = 0; i < keys.Length; i++)
                resources[keys[i]] = Solid((dark ? darkColors : lightColors)[i]);
            // Under high contrast the palette just written is overwritten with system brushes, but
            // the return value still reports the chosen palette.
            if (SystemParameters.HighContrast)
            {
                foreach (string key in new[] { "Base", "Sidebar", "Surface", "Field" })
                    resources[key] = SystemColors.WindowBrush;
                foreach (string key in new[] { "Ink", "Muted", "Line", "Off", "Focus" })
                    resources[key] = SystemColors.WindowTextBrush;
                resources["Accent"] = SystemColors.HighlightBrush;
                resources["AccentInk"] = SystemColors.HighlightTextBrush;
                resources["Selection"] = SystemColors.ControlBrush;
            }
            return dark;
        }

        /// <summary>
        /// Has to run after the window's native handle exists, because the handle is zero before
        /// that and the method returns without doing anything.
        /// </summary>
        public static void PaintCaption(System.Windows.Window window, bool dark)
        {
            IntPtr h = new WindowInteropHelper(window).Handle;
            if (h == IntPtr.Zero)
                return;
            try
            {
                int on = dark ? 1 : 0;
                // The first attribute call receives the dark flag (1 or 0).
                DwmSetWindowAttribute(h, 20, ref on, sizeof(int));
                // Under high contrast the caption, text and border colours are left to the system.
                if (SystemParameters.HighContrast)
                    return;
                int caption = ColorRef(ColorOf("Sidebar"));
                int ink = ColorRef(ColorOf("Ink"));
                // The border is given the same Sidebar colour as the caption, so the frame blends
                // into the sidebar.
                int border = ColorRef(ColorOf("Sidebar"));
                DwmSetWindowAttribute(h, 35, ref caption, sizeof(int));
                DwmSetWindowAttribute(h, 36, ref ink, sizeof(int));
                DwmSetWindowAttribute(h, 34, ref border, sizeof(int));
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        /// <summary>
        /// Packs the colour as 0x00BBGGRR with red in the low byte; R=1, G=2, B=3 gives 0x030201.
        /// </summary>
        static int ColorRef(Color c)
        {
            return c.R | (c.G << 8) | (c.B << 16);
        }

        /// <summary>
        /// The automation id is always set. The name is set, translated, only when non-empty;
        /// callers pass untranslated text.
        /// </summary>
        public static T Tag<T>(T item, string id, string name) where T : FrameworkElement
        {
            AutomationProperties.SetAutomationId(item, id);
            if (!String.IsNullOrEmpty(name))
                AutomationProperties.SetName(item, Localizer.Translate(name));
            return item;
        }

        /// <summary>
        /// The bold flag chooses SemiBold rather than Bold.
        /// </summary>
        public static TextBlock Text(string value, double size = TypeScale.Body, string color = "Ink", bool bold = false)
        {
            return Text(value, size, color, bold ? FontWeights.SemiBold : FontWeights.Normal);
        }

        public static TextBlock Text(string value, double size, string color, FontWeight weight)
        {
            return RawText(Localizer.Translate(value), size, color, weight);
        }

        /// <summary>
        /// Takes already-translated text, whereas Text translates first.
        /// </summary>
        public static TextBlock RawText(string value, double size, string color, FontWeight weight)
        {
            TextBlock block = new TextBlock { Text = value, FontFamily = TypeScale.Face, Foreground = Brush(color),
                FontSize = size, FontWeight = weight, TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center };
            // The line height is picked by the first threshold the size reaches, checked from Page
            // down to Body; anything below Body gets 18.
            block.LineHeight = size >= TypeScale.Page ? 36 : size >= TypeScale.Section ? 24 : size >= TypeScale.Body ? 22 : 18;
            // BlockLineHeight makes LineHeight apply exactly, whatever font metrics the text has.
            block.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            return block;
        }

        public static TextBlock Line(string value, double size, string color, FontWeight weight = default(FontWeight))
        {
            return RawLine(Localizer.Translate(value), size, color, weight);
        }

        /// <summary>
        /// Single line: overflow is cut with an ellipsis instead of wrapping.
        /// </summary>
        public static TextBlock RawLine(string value, double size, string color, FontWeight weight)
        {
            TextBlock block = RawText(value, size, color, weight);
            block.TextWrapping = TextWrapping.NoWrap;
            block.TextTrimming = TextTrimming.CharacterEllipsis;
            return block;
        }

        public static System.Windows.Controls.Image Image(string key, double width, double height)
        {
            System.Windows.Controls.Image image = new System.Windows.Controls.Image {
                Source = ArtCatalog.Get(key), Width = width, Height = height,
                Stretch = Stretch.Uniform, SnapsToDevicePixels = true };
            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
            return image;
        }

        /// <summary>
        /// UniformToFill fills the whole box and crops the overflow, and the border's rounded
        /// corners clip the image.
        /// </summary>
        public static Border Cover(string key, double width, double height, double radius)
        {
            Border b = new Border { Width = width, Height = height, CornerRadius = new CornerRadius(radius),
                Background = new ImageBrush(ArtCatalog.Get(key)) { Stretch = Stretch.UniformToFill } };
            RenderOptions.SetBitmapScalingMode(b, BitmapScalingMode.HighQuality);
            return b;
        }

        /// <summary>
        /// Path data is written for a 24×24 coordinate space; the Viewbox scales that canvas to
        /// size. With fill set, the shape is filled and has no stroke; otherwise it is only
        /// stroked.
        /// </summary>
        public static FrameworkElement Glyph(string data, double size, string color = "Ink",
                                             double stroke = 2, bool fill = false)
        {
            Path path = new Path { Data = Geometry.Parse(data), StrokeThickness = stroke,
                StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                Stroke = fill ? null : Brush(color), Fill = fill ? Brush(color) : null };
            Canvas canvas = new Canvas { Width = 24, Height = 24 };
            canvas.Children.Add(path);
            // Hit testing is off so that clicks on the icon reach the button or row containing it.
            return new Viewbox { Width = size, Height = size, Child = canvas,
                IsHitTestVisible = false, VerticalAlignment = VerticalAlignment.Center };
        }

        /// <summary>
        /// FindResource throws when the style key is missing, unlike the Brush lookup.
        /// </summary>
        static Style Style(string key)
        {
            return (Style)Application.Current.FindResource(key);
        }

        /// <summary>
        /// String content is translated and, when no label is given, also becomes the automation
        /// name. Non-string content with no label leaves the name unset.
        /// </summary>
        public static Button Button(string id, object content, Action action, string label = null)
        {
            Button button = Tag(new Button { Content = content is string ? Localizer.Translate((string)content) : content, Style = Style("Action") }, id, label == null ? content as string : label);
            button.Click += delegate { action(); };
            return button;
        }

        /// <summary>
        /// Primary, Card and Bare build through Button and then replace its Action style.
        /// </summary>
        public static Button Primary(string id, object content, Action action, string label = null)
        {
            Button button = Button(id, content, action, label);
            button.Style = Style("Primary");
            return button;
        }

        public static Button Card(string id, object content, Action action, string label)
        {
            Button button = Button(id, content, action, label);
            button.Style = Style("Card");
            return button;
        }

        public static Button Bare(string id, object content, Action action, string label = null)
        {
            Button button = Button(id, content, action, label);
            button.Style = Style("Bare");
            return button;
        }

        /// <summary>
        /// The caption switches between Accent and Focus on hover; the untranslated text is the
        /// default automation label.
        /// </summary>
        public static Button Link(string id, string text, Action action, double size = TypeScale.Body, string label = null)
        {
            TextBlock caption = Line(text, size, "Accent", FontWeights.SemiBold);
            Button link = Bare(id, caption, action, label == null ? text : label);
            link.Padding = new Thickness(2);
            link.MouseEnter += delegate { caption.Foreground = Brush("Focus"); };
            link.MouseLeave += delegate { caption.Foreground = Brush("Accent"); };
            return link;
        }

        public static StackPanel IconCaption(string glyph, string text, double size = TypeScale.Body,
                                            bool fill = true, double glyphSize = 14, string color = "Ink")
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            FrameworkElement icon = Glyph(glyph, glyphSize, color, 2, fill);
            icon.Margin = new Thickness(0, 0, 8, 0);
            row.Children.Add(icon);
            TextBlock caption = Line(text, size, color, FontWeights.SemiBold);
            row.Children.Add(caption);
            return row;
        }

        /// <summary>
        /// Height and MinHeight are both pinned to 32, so styles cannot make the button taller.
        /// </summary>
        public static Button Small(Button b)
        {
            b.MinHeight = 32;
            b.Height = 32;
            b.FontSize = TypeScale.Hint;
            b.Padding = new Thickness(12, 0, 12, 0);
            return b;
        }

        /// <summary>
        /// Unselected buttons get a transparent background instead of Selection.
        /// </summary>
        public static void Selected(Button b, bool selected)
        {
            b.Background = selected ? Brush("Selection") : Brushes.Transparent;
        }

        public static Border Box(UIElement child, double radius = 14, bool line = true, string fill = "Surface")
        {
            return new Border { Child = child, Background = Brush(fill),
                BorderBrush = Brush("Line"), BorderThickness = new Thickness(line ? 1 : 0),
                CornerRadius = new CornerRadius(radius), SnapsToDevicePixels = true };
        }

        /// <summary>
        /// Each argument adds one column in order, so Columns(Star(1), GridLength.Auto) makes a
        /// flexible column and then a fitted one.
        /// </summary>
        public static Grid Columns(params GridLength[] widths)
        {
            Grid g = new Grid();
            foreach (GridLength width in widths)
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            return g;
        }

        public static GridLength Star(double value = 1)
        {
            return new GridLength(value, GridUnitType.Star);
        }

        public static GridLength Px(double value)
        {
            return new GridLength(value);
        }

        public static void Put(Grid g, UIElement v, int col, int row = 0)
        {
            Grid.SetColumn(v, col);
            Grid.SetRow(v, row);
            g.Children.Add(v);
        }

        /// <summary>
        /// Item columns and rows are interleaved with fixed gap tracks, so items sit at even
        /// indexes. For example, 5 items in 2 columns give rows = (5+1)/2 = 3, a grid of
        /// star/gap/star columns and 5 row tracks, and item 4 at column 0, row 4. columns must be
        /// positive.
        /// </summary>
        public static Grid Cells(int columns, double gap, double rowGap, IList<UIElement> items, double rowHeight = Double.NaN)
        {
            Grid g = new Grid();
            for (int i = 0; i < columns; i++)
            {
                if (i > 0)
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(gap) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = Star(1) });
            }
            int rows = (items.Count + columns - 1) / columns;
            for (int r = 0; r < rows; r++)
            {
                if (r > 0)
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(rowGap) });
                // A NaN rowHeight gives auto-sized rows.
                g.RowDefinitions.Add(new RowDefinition {
                    Height = Double.IsNaN(rowHeight) ? GridLength.Auto : new GridLength(rowHeight) } );
            }
            for (int i = 0; i < items.Count; i++)
                Put(g, items[i], (i % columns) * 2, (i / columns) * 2);
            return g;
        }

        public static StackPanel Label(string title, string hint = null, double size = TypeScale.Body, double hintSize = TypeScale.Hint)
        {
            StackPanel col = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            TextBlock name = Text(title, size, "Ink", true);
            // Overrides the height set by RawText so the title sits tighter: 24 from Section size
            // upward, 20 below.
            name.LineHeight = size >= TypeScale.Section ? 24 : 20;
            col.Children.Add(name);
            // Null, empty or whitespace hints add no second line.
            if (!String.IsNullOrWhiteSpace(hint))
            {
                TextBlock note = Text(hint, hintSize, "Muted", false);
                note.Margin = new Thickness(0, 2, 0, 0);
                col.Children.Add(note);
            }
            return col;
        }

        /// <summary>
        /// Only rows that are not first get a top border, so a stack of rows shows one separator
        /// between each pair and none on top.
        /// </summary>
        public static Border Row(UIElement element, bool first = false, double height = 64)
        {
            return new Border { MinHeight = height, Padding = new Thickness(18, 12, 18, 12),
                BorderBrush = Brush("Line"), BorderThickness = new Thickness(0, first ? 0 : 1, 0, 0),
                Child = element };
        }

        /// <summary>
        /// ok shows accent text on a 14% accent tint with no visible border; otherwise muted text
        /// on the Field colour with a Line border.
        /// </summary>
        public static Border Pill(string text, bool ok = false)
        {
            TextBlock caption = Line(text, TypeScale.Hint, ok ? "Accent" : "Muted", FontWeights.SemiBold);
            caption.LineHeight = 18;
            return new Border { Child = caption, Height = 22, Padding = new Thickness(8, 0, 8, 0),
                CornerRadius = new CornerRadius(6), VerticalAlignment = VerticalAlignment.Center,
                Background = ok ? Tint("Accent", .14) : Brush("Field"),
                BorderBrush = ok ? Brushes.Transparent : Brush("Line"), BorderThickness = new Thickness(1) };
        }

        public static System.Windows.Controls.Primitives.ToggleButton Switch(
            string id, string label, bool value, Action<bool> change, bool enabled = true)
        {
            // IsChecked is set before the handlers are attached, so the initial value does not
            // call change.
            System.Windows.Controls.Primitives.ToggleButton check =
                Tag(new System.Windows.Controls.Primitives.ToggleButton { Style = Style("Switch"), IsChecked = value, IsEnabled = enabled }, id, label);
            // Checked and Unchecked share one handler that reports the new state.
            RoutedEventHandler handler = delegate { change(check.IsChecked == true); };
            check.Checked += handler;
            check.Unchecked += handler;
            return check;
        }

        /// <summary>
        /// selected must be a valid index into choices. The automation name is "label, choice", and
        /// each menu item gets the id "id-index".
        /// </summary>
        public static Button Choice(string id, string label, string[] choices, int selected,
                                    Action<int> change, double minWidth = 210)
        {
            Grid content = Columns(Star(1), GridLength.Auto);
            TextBlock caption = Line(choices[selected], TypeScale.Body, "Ink", FontWeights.Medium);
            Put(content, caption, 0, 0);
            FrameworkElement chevron = Glyph(Glyphs.ChevronDown, 14, "Muted", 2.5, false);
            chevron.Margin = new Thickness(12, 0, 0, 0);
            Put(content, chevron, 1, 0);
            Button button = Tag(new Button { Content = content, Style = Style("Action"),
                MinWidth = minWidth, HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(14, 0, 12, 0), FontWeight = FontWeights.Medium }, id,
                Localizer.Translate(label) + ", " + Localizer.Translate(choices[selected]));
            ContextMenu menu = Flyout();
            menu.PlacementTarget = button;
            // Keeps the menu at least as wide as the button, and never narrower than 169.
            button.SizeChanged += delegate { menu.MinWidth = Math.Max(169, button.ActualWidth); };
            for (int index = 0; index < choices.Length; index++)
            {
                // The loop variable is copied because every click handler would otherwise see its
                // final value.
                int selectedIndex = index;
                MenuItem item = Tag(new MenuItem { Header = Localizer.Translate(choices[index]), IsChecked = index == selected },
                                    id + "-" + index, choices[index]);
                // Clicking moves the check mark to this item, updates the caption and automation
                // name, and only then calls change.
                item.Click += delegate
                {
                    foreach (MenuItem other in menu.Items)
                        other.IsChecked = false;
                    item.IsChecked = true;
                    caption.Text = Localizer.Translate(choices[selectedIndex]);
                    AutomationProperties.SetName(button, Localizer.Translate(label) + ", " +
                                                         Localizer.Translate(choices[selectedIndex]));
                    change(selectedIndex);
                };
                menu.Items.Add(item);
            }
            button.ContextMenu = menu;
            button.Click += delegate { menu.IsOpen = true; };
            // Down arrow opens the menu as a click does, and is marked handled so focus does not
            // move.
            button.PreviewKeyDown += delegate(object sender, KeyEventArgs e) {
                if (e.Key == Key.Down) { menu.IsOpen = true; e.Handled = true; }
            };
            return button;
        }

        public static ContextMenu Flyout()
        {
            return new ContextMenu { Style = Style("Flyout"),
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                MinWidth = 169, VerticalOffset = 4 };
        }

        public static TextBox Input(string id, string label, string placeholder, double width = Double.NaN)
        {
            // The translated placeholder is stored in Tag, and input is limited to 120 characters.
            TextBox b = Tag(new TextBox { Style = Style("StudioInput"), Tag = Localizer.Translate(placeholder), MaxLength = 120 }, id, label);
            if (!Double.IsNaN(width))
                b.Width = width;
            return b;
        }
    }

    /// <summary>
    /// Positions are fractions of the play width from 0 to 1. Snow depth is kept in Columns
    /// buckets; pieces take snow from the buckets to be rolled and can be stacked to size 3.
    /// </summary>
    sealed class SnowPlay
    {
        internal const int Columns = 64;
        /// <summary>
        /// Size 1 is a single rolled piece. Stack raises it to 2 and then 3, and Hero is set when
        /// it first grows.
        /// </summary>
        internal sealed class Piece
        {
            public double X;
            public string Hero;
            public int Size = 1;
        }

        internal readonly List<Piece> Items = new List<Piece>();
        readonly double[] snow = new double[Columns];
        /// <summary>
        /// Total supply already added, so Replenish only adds the difference.
        /// </summary>
        double lastSupply;

        internal SnowPlay() { Replenish(12); }

        internal void Clear()
        {
            Items.Clear();
            Array.Clear(snow, 0, Columns);
            lastSupply = 0;
            Replenish(12);
        }

        /// <summary>
        /// Indexes outside the range are clamped to the edge columns instead of throwing.
        /// </summary>
        internal double Depth(int column)
        {
            return snow[Math.Max(0, Math.Min(Columns - 1, column))];
        }

        /// <summary>
        /// Truncates x·64 and clamps the result: x=0.5 gives 32, and x=1 would give 64, clamped to
        /// 63.
        /// </summary>
        static int Column(double x)
        {
            return Math.Max(0, Math.Min(Columns - 1, (int)(x * Columns)));
        }

        /// <summary>
        /// Supply is a running total. A lower value clears all snow and adds the new total again;
        /// an equal value does nothing. Each column gets the increase scaled by a fixed wave, so
        /// from 0 to 12 column 0 gets 12·1.14 = 13.68.
        /// </summary>
        internal void Replenish(double supply)
        {
            if (supply == lastSupply)
                return;
            if (supply < lastSupply)
            {
                Array.Clear(snow, 0, Columns);
                lastSupply = 0;
            }
            for (int i = 0; i < Columns; i++)
            {
                double wave = 1 + 0.23 * Math.Sin(i * .48) + 0.14 * Math.Cos(i * .91);
                snow[i] += (supply - lastSupply) * wave;
            }
            lastSupply = supply;
        }

        /// <summary>
        /// Collects up to limit from the column under x, then its two neighbours, then the columns
        /// two away, stopping at the edges. It returns the amount taken, which may be below limit
        /// when snow is thin.
        /// </summary>
        internal double Take(double x, double limit)
        {
            int c = Column(x);
            double total = 0;
            for (int r = 0; r <= 2 && total < limit; r++)
                for (int i = c - r; i <= c + r; i += Math.Max(1, 2*r))
                {
                    if (i < 0 || i >= Columns) continue;
                    double amount = Math.Min(snow[i], limit - total);
                    snow[i] -= amount;
                    total += amount;
                }
            return total;
        }

        /// <summary>
        /// Spreads the amount over five columns with weights 1,2,3,2,1 out of 9; 9 units at c add 3
        /// to c, 2 to each neighbour and 1 to each outer column. At an edge, the clamped shares
        /// pile onto the last column, so the total is kept.
        /// </summary>
        internal void Deposit(double x, double amount)
        {
            if (amount <= 0)
                return;
            int c = Column(x);
            for (int i = -2; i <= 2; i++)
                snow[Math.Max(0, Math.Min(Columns - 1, c + i))] +=
                    amount * (3 - Math.Abs(i)) / 9.0;
        }

        /// <summary>
        /// At most 16 pieces; x is kept within .035–.965 so a piece is never placed at the very
        /// edge.
        /// </summary>
        internal void Roll(double x)
        {
            if (Items.Count < 16)
                Items.Add(new Piece { X = Math.Max(.035, Math.Min(.965, x)) });
        }

        /// <summary>
        /// Columns/4 limits both the piece count and the attempts to 16.
        /// </summary>
        internal bool TryRollNext()
        {
            if (Items.Count >= Columns / 4)
                return false;
            for (int tries = 0; tries < Columns / 4; tries++)
            {
                // The spot index is (5·tries + 3·count) mod 16, giving x from .09 to .915 in .055
                // steps; with no pieces, try 0 is .09 and try 1 is .365.
                double x = .09 + 0.055 * ((tries * 5 + Items.Count * 3) % 16);
                // Skips spots within one step of an existing piece, so rolled pieces never
                // overlap; the margin keeps a neighbouring spot, one step away, from rounding into it.
                if (!Items.Exists(delegate(Piece p){ return Math.Abs(p.X - x) < .055 - 1e-9; }))
                {
                    double got = Take(x, 15);
                    // A piece needs at least 12 units. Anything short of that is put back around
                    // the spot, spread by Deposit's weights rather than to the columns it came
                    // from.
                    if (got >= 12)
                    {
                        Roll(x);
                        return true;
                    }
                    Deposit(x, got);
                }
            }
            return false;
        }

        /// <summary>
        /// Only a single piece can go onto a different piece below size 3, and both must still be
        /// in Items. When the target is single, outfit must return a non-empty Hero or nothing
        /// changes; on success the target grows by one and the source is removed.
        /// </summary>
        internal bool Stack(Piece source, Piece target, Func<string> outfit)
        {
            if (source == null || target == null || source == target || source.Size != 1 ||
                target.Size >= 3 || !Items.Contains(source) || !Items.Contains(target))
                return false;
            if (target.Size == 1)
            {
                string member = outfit();
                if (String.IsNullOrEmpty(member))
                    return false;
                target.Hero = member;
            }
            target.Size++;
            Items.Remove(source);
            return true;
        }

        /// <summary>
        /// The target is another piece within .001 of x and below size 3. If stacking fails, the
        /// source moves beside that target, or to x when there is none. It returns true only when
        /// the pieces stacked.
        /// </summary>
        internal bool Drop(Piece source, double x, Func<string> outfit)
        {
            Piece target = Items.Find(delegate(Piece item) {
                return item != source && Math.Abs(item.X - x) < .001 && item.Size < 3;
            });
            if (Stack(source, target, outfit))
                return true;
            if (target != null)
                x = Beside(target);
            Place(source, x);
            return false;
        }

        /// <summary>
        /// Offsets .065 to the right, or to the left for pieces past .9 so that the result stays in
        /// range.
        /// </summary>
        internal static double Beside(Piece piece)
        {
            return piece.X + (piece.X > .9 ? -.065 : .065);
        }

        /// <summary>
        /// Pieces no longer in Items, such as a source removed by Stack, are left unchanged.
        /// </summary>
        internal void Place(Piece source, double x)
        {
            if (source != null && Items.Contains(source))
                source.X = Math.Max(.035, Math.Min(.965, x));
        }
    }
}
