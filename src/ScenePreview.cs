/*
 * Draws a small seasonal scene as stacked layers and turns mouse gestures into edits of a SnowPlay
 * model. The layers, from bottom to top, are a tinted atmosphere wash, weather, ground, decor
 * sprites and hint cues. Draw stores the profile and flags, then Paint rebuilds ground and decor
 * from scratch. In winter the ground is a drift contour built from game.Depth, and the decor
 * sprites are keyed by model pieces. A press either picks up a piece, starts rolling a ball or
 * starts brushing snow. DragTo then takes snow from the model along the path, and FinishGesture
 * rolls, deposits, stacks or places before CancelDrag returns any leftover load. Paint is skipped
 * while the mouse is captured, so sprites being dragged are not rebuilt mid-gesture.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SyvaVel
{
    internal sealed class ScenePreview : Grid
    {
        /// <summary>
        /// Rebuilt on every Paint and cleared by ClearLayer. Its hit testing is off, so mouse input
        /// lands on the grid itself, whose transparent background makes it hit-testable.
        /// </summary>
        private readonly Canvas decor = new Canvas { IsHitTestVisible = false };
        /// <summary>
        /// Holds only what PaintGround draws: the drift path or the meadow and leaf sprites. It is
        /// cleared and redrawn on each call.
        /// </summary>
        private readonly Canvas ground = new Canvas { IsHitTestVisible = false };
        internal readonly SceneWeather Weather = new SceneWeather();
        private readonly SnowPlay game;
        private readonly Func<string> outfit;
        private readonly Action changed, sweep;
        private readonly Func<Cursor> shovelAtPointer;
        /// <summary>
        /// Maps each drawn winter piece to its image. PieceAt, StackTarget, UpdateSnowHint and the
        /// drag code read positions from these images, so a picked or target piece must have an
        /// entry here. Paint clears and refills it.
        /// </summary>
        private readonly Dictionary<SnowPlay.Piece, Image> sprites = new Dictionary<SnowPlay.Piece, Image>();
        private readonly Border atmosphere = new Border { IsHitTestVisible = false };
        private readonly Canvas cues = new Canvas { IsHitTestVisible = false };
        private Ellipse targetRing;
        private TextBlock snowHint;
        /// <summary>
        /// When true, the left button rolls a ball on the drift instead of brushing snow.
        /// </summary>
        private bool sculpt;
        internal bool CanBuild { get; private set; }
        /// <summary>
        /// Null when the pointer has left the control without capture. The hint then ignores
        /// hovering.
        /// </summary>
        private Point? pointer;
        /// <summary>
        /// Offset from the picked sprite's top-left corner to the press point, so the sprite does
        /// not jump to the cursor when dragging begins.
        /// </summary>
        private Point grip;
        /// <summary>
        /// Only releasing this same button ends the gesture in Lift.
        /// </summary>
        private MouseButton heldButton;
        private readonly bool landscape;
        /// <summary>
        /// Infinite by default. That makes topEdge in Paint equal max(0, h - ∞ + 2) = 0, so the
        /// whole height is usable until a real height is set.
        /// </summary>
        private double playAreaHeight = double.PositiveInfinity;
        internal void SetPlayAreaHeight(double height)
        {
            // Ignores changes under half a pixel, which avoids repainting on layout jitter. Only
            // the landscape layout uses a play-area limit.
            if (!landscape || double.IsNaN(height) || Math.Abs(height - playAreaHeight) < 0.5) return;
            playAreaHeight = Math.Max(0, height);
            Paint();
        }
        /// <summary>
        /// randomHero is later passed to game.Stack, which may call it when two balls are joined.
        /// </summary>
        internal ScenePreview(SnowPlay model, Func<string> randomHero,
                              Func<Cursor> preparedShovel,
                              Action onChange, Action onSweep, bool showLandscape = false)
        {
            game = model;
            outfit = randomHero;
            changed = onChange;
            sweep = onSweep;
            landscape = showLandscape;
            shovelAtPointer = preparedShovel;
            UiBuilder.Tag(this, "window-playground", "Игровой край окна Dralavex");
            Background = Brushes.Transparent;
            ClipToBounds = true;
            Weather.Opacity = 0.79;
            // The order of these adds sets the z-order: the atmosphere is at the back and the cues
            // are in front of all sprites.
            Children.Add(atmosphere);
            Children.Add(Weather);
            Children.Add(ground);
            Children.Add(decor);
            Children.Add(cues);
            SizeChanged += (s, e) => Paint();
            MouseLeftButtonDown += Press;
            MouseRightButtonDown += Press;
            MouseMove += Move;
            MouseLeftButtonUp += Lift;
            MouseRightButtonUp += Lift;
            // If capture is lost mid-gesture, CancelDrag returns any taken snow and drops the
            // ghost. Capture is gone by then, so Paint is no longer blocked and restores the
            // sprites.
            LostMouseCapture += (s, e) => { if (picked != null || rolling || brushing) { CancelDrag(); Paint(); } };
            // During a captured drag the pointer position keeps updating through DragTo, so it is
            // only cleared when there is no capture.
            MouseLeave += (s, e) => { if (!IsMouseCaptured) { pointer = null; UpdateSnowHint(); } };
            Unloaded += (s, e) => Stop();
        }

        /// <summary>
        /// Until this runs, snowHint and targetRing are null, and UpdateSnowHint returns before
        /// touching either.
        /// </summary>
        internal void ShowSnowHints(bool rollWithLeft, bool canBuild)
        {
            sculpt = rollWithLeft;
            CanBuild = canBuild;
            targetRing = UiBuilder.Tag(new Ellipse {
                Stroke = UiBuilder.Brush("Accent"),
                StrokeThickness = 2,
                Visibility = Visibility.Collapsed
            }, "practice-snow-target", "");
            cues.Children.Add(targetRing);
            snowHint = UiBuilder.Tag(UiBuilder.Text("", TypeScale.Body, "Ink", false), "practice-snow-hint", "");
            snowHint.TextAlignment = TextAlignment.Center;
            Border bubble = UiBuilder.Box(snowHint, 10, true, "Surface");
            bubble.Padding = new Thickness(10, 5, 10, 5);
            bubble.HorizontalAlignment = HorizontalAlignment.Center;
            bubble.VerticalAlignment = VerticalAlignment.Top;
            bubble.Margin = new Thickness(12, 65, 12, 0);
            bubble.IsHitTestVisible = false;
            Children.Add(bubble);
        }

        internal string ActiveSeason { get { return season; } }
        internal double DepositedMass { get { return mass; } }

        private Profile profile;
        private bool tool, clean;
        private bool truck, play, paused;
        private string season;
        private double mass;
        private Point previous, press;
        private double travel, load, groundTravel;
        private SnowPlay.Piece picked;
        private Image ghost;
        private bool rolling, brushing;
        /// <summary>
        /// play is true only when the scene is moving and not paused. It gates every looping
        /// animation: Pose, the bird bob, the butterfly and the vehicle run.
        /// </summary>
        public void Draw(Profile p, bool stopped, bool hasTool, bool swept, bool vehicle, bool idle, bool moving)
        {
            profile = p; paused = stopped; tool = hasTool; clean = swept; truck = vehicle;
            play = moving && !paused;
            season = p.EffectiveSeason;
            Weather.Configure(p, idle, play);
            if (landscape)
            {
                // Indexed by p.SeasonIndex, so that index must lie in 0..3.
                string[] tints = { "#538D9B", "#A78991", "#85964A", "#B17A57" };
                Color tint = (Color)ColorConverter.ConvertFromString(tints[p.SeasonIndex]);
                // The wash is centred slightly below the bottom edge and right of centre. It fades
                // from alpha 115 at the centre to fully transparent at the radius.
                RadialGradientBrush wash = new RadialGradientBrush {
                    Center = new Point(.67, 1.04), GradientOrigin = new Point(.67, 1.04),
                    RadiusX = .66, RadiusY = .68
                };
                wash.GradientStops.Add(new GradientStop(Color.FromArgb(115, tint.R, tint.G, tint.B), 0));
                wash.GradientStops.Add(new GradientStop(Color.FromArgb(0, tint.R, tint.G, tint.B), 1));
                atmosphere.Background = wash;
            }
            RefreshToolCursor();
            Paint();
        }
        internal void RefreshToolCursor()
        {
            // A winter tool shows the prepared shovel cursor, any other season shows the hand, and
            // no tool shows the arrow. The cursor is set only on change, so the callback's cursor
            // is not re-applied needlessly.
            Cursor cursor = !tool ? Cursors.Arrow :
                            (season == "winter" ? shovelAtPointer() : Cursors.Hand);
            if (Cursor != cursor) Cursor = cursor;
        }
        public void Stop()
        {
            Weather.SetRunning(false);
            if (IsMouseCaptured) ReleaseMouseCapture();
            CancelDrag();
            ClearLayer(decor);
        }
        /// <summary>
        /// Detaches animations before clearing, so running clocks stop driving the removed images.
        /// </summary>
        private static void ClearLayer(Canvas layer)
        {
            // Passing null to BeginAnimation removes the animation on that property, and the base
            // value shows again.
            foreach (UIElement child in layer.Children)
            {
                child.BeginAnimation(Canvas.LeftProperty, null);
                child.BeginAnimation(Canvas.TopProperty, null);
                Image frames = child as Image;
                if (frames != null) frames.BeginAnimation(Image.SourceProperty, null);
            }
            layer.Children.Clear();
        }
        /// <summary>
        /// mass drives the winter floor offset, meadow height and leaf count in later paints. Only
        /// winter also refills the model's drift.
        /// </summary>
        public void SetBuildup(string key, double amount)
        {
            mass = amount;
            if (key == "winter") game.Replenish(amount);
            PaintGround();
        }
        private Image restingBird;
        /// <summary>
        /// Hides the perched bird and flies an animated one in from off-screen left (-64) to 77% of
        /// the width. Over the same 1.8 s its top moves from 28% of the height to h - 75, but never
        /// above 15. A later Paint recreates the perched bird.
        /// </summary>
        internal void BirdVisit()
        {
            if (profile == null || ActualWidth < 10 || !profile.HeroEnabled("bullfinch")) return;
            double w = ActualWidth, h = ActualHeight;
            if (restingBird != null) restingBird.Visibility = Visibility.Hidden;
            Image actor = Sprite(decor, "bird-flight-level", 0, h * .46, 62, 51);
            ObjectAnimationUsingKeyFrames wings = new ObjectAnimationUsingKeyFrames {
                Duration = TimeSpan.FromSeconds(1.8)
            };
            string[] sequence = { "up", "level", "down", "fold", "level" };
            // Eighteen frames, 0.1 s apart, cycle through the five wing poses. A last key at 1.8 s
            // swaps to the resting image, which the default HoldEnd fill then keeps.
            for (int i = 0; i < 18; i++)
                wings.KeyFrames.Add(new DiscreteObjectKeyFrame(ArtCatalog.Get("bird-flight-" + sequence[i % sequence.Length]), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * .1))));
            wings.KeyFrames.Add(new DiscreteObjectKeyFrame(ArtCatalog.Get("bird"), KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.8))));
            actor.BeginAnimation(Image.SourceProperty, wings);
            Travel(actor, Canvas.LeftProperty, -64, w * .77, 1.8, false);
            Travel(actor, Canvas.TopProperty, h * .28, Math.Max(15, h - 75), 1.8, false);
        }
        /// <summary>
        /// Shows frame 0 still. When playing, it loops the ping-pong order 0-4-0, with each of the
        /// eight keys lasting period/8; for example, period 4 gives a new frame every 0.5 s.
        /// </summary>
        private void Pose(Image actor, string prefix, double period)
        {
            actor.Source = ArtCatalog.Get("live-" + prefix + "-0");
            if (!play) return;
            ObjectAnimationUsingKeyFrames frames = new ObjectAnimationUsingKeyFrames {
                Duration = TimeSpan.FromSeconds(period),
                RepeatBehavior = RepeatBehavior.Forever
            };
            int[] order = { 0, 1, 2, 3, 4, 3, 2, 1 };
            for (int i = 0; i < order.Length; i++)
                frames.KeyFrames.Add(new DiscreteObjectKeyFrame(ArtCatalog.Get("live-" + prefix + "-" + order[i]),
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(period * i / order.Length))));
            actor.BeginAnimation(Image.SourceProperty, frames);
        }
        private static Image Sprite(Canvas layer, string key, double x, double y, double w, double h)
        {
            Image image = UiBuilder.Image(key, w, h);
            Canvas.SetLeft(image, x); Canvas.SetTop(image, y);
            layer.Children.Add(image);
            return image;
        }
        /// <summary>
        /// Runs one pass from from to to, held at the end by default. With repeat, it swings back
        /// and forth forever. The desired frame rate is 30 to limit rendering work.
        /// </summary>
        private static void Travel(UIElement sprite, DependencyProperty dp,
                                   double from, double to, double seconds, bool repeat)
        {
            DoubleAnimation drift = new DoubleAnimation(from, to, TimeSpan.FromSeconds(seconds));
            if (repeat) { drift.AutoReverse = true; drift.RepeatBehavior = RepeatBehavior.Forever; }
            Timeline.SetDesiredFrameRate(drift, 30);
            sprite.BeginAnimation(dp, drift);
        }
        private void PaintGround()
        {
            ground.Children.Clear();
            double w = ActualWidth, h = ActualHeight;
            if (profile == null || w < 2 || h < 2) return;
            if (season == "winter")
            {
                var contour = new StreamGeometry();
                using (var g = contour.Open())
                {
                    // Columns-1 gaps span the width, so column 0 sits at x = 0 and the last column
                    // at x = w.
                    double step = w / (SnowPlay.Columns - 1.0);
                    double prevY = h - game.Depth(0);
                    // The figure starts one pixel below the bottom edge and is closed and filled,
                    // so the fill covers the bottom edge fully.
                    g.BeginFigure(new Point(0, h + 1), true, true);
                    g.LineTo(new Point(0, prevY), true, false);
                    for (int col = 1; col < SnowPlay.Columns; col++)
                    {
                        double y = h - game.Depth(col);
                        // Each segment uses the previous column's point as its control and ends
                        // halfway to the next column, which smooths the steps between column
                        // depths. The final LineTo reaches the last column's height at the right
                        // edge.
                        g.QuadraticBezierTo(new Point((col - 1) * step, prevY),
                                            new Point((col - .5) * step, (prevY + y) * .5), true, false);
                        prevY = y;
                    }
                    g.LineTo(new Point(w, prevY), true, false);
                    g.LineTo(new Point(w, h + 1), true, false);
                }
                contour.Freeze();
                // The 90-degree angle runs the gradient top to bottom: near-white at the top of
                // the drift, bluish lower down.
                var top = new LinearGradientBrush(Color.FromRgb(253, 254, 255), Color.FromRgb(196, 216, 231), 90);
                ground.Children.Add(new System.Windows.Shapes.Path { Data = contour, Fill = top });
            }
            else
            {
                string material = season == "summer" ? "material-green-leaf" :
                                  season == "spring" ? "material-blossom" : "material-autumn-leaf";
                if (season == "summer" || season == "spring")
                {
                    // One meadow per 104 px, with at least 3. Height is mass × 2.7 clamped to
                    // 6..56; for example, mass 10 gives 27 px.
                    int meadows = Math.Max(3, (int)(w / 104));
                    double meadowHeight = Math.Min(56, Math.Max(6, mass * 2.7));
                    for (int i = 0; i < meadows; i++)
                        Sprite(ground, "live-" + season + "-meadow-" + i % 3,
                               w * (i + .2) / meadows, h - meadowHeight + 2, 88, meadowHeight);
                    // Summer shows meadows only. Spring goes on to add blossoms, and autumn
                    // reaches here directly for leaves.
                    if (season == "summer") return;
                }
                // Count is ceil(min(44, mass × 1.4)); for example, mass 5 gives 7 items.
                int leaves = (int)Math.Ceiling(Math.Min(44, mass * 1.4));
                for (int i = 0; i < leaves; i++)
                {
                    double size = season == "spring" ? 23 : 26;
                    Image leaf = Sprite(ground, material,
                        (.015 + (i * .618033 + .11) % 1 * .965) * w - size / 2,
                        h - size + 3 + i % 4, size, size);
                    leaf.RenderTransformOrigin = new Point(.5, .8);
                    leaf.RenderTransform = new RotateTransform(i * 21 % 80 - 40);
                }
            }
        }
        private void Paint()
        {
            // Skipped while capture is held, so an active drag keeps its live sprites and ghost.
            if (profile == null || ActualWidth < 10 || ActualHeight < 10 || IsMouseCaptured) return;
            ClearLayer(decor);
            restingBird = null;
            sprites.Clear();
            PaintGround();
            double w = ActualWidth, h = ActualHeight;
            // The floor rises with mass by 0.3 px per unit, up to 12 px.
            double floor = h - Math.Min(12, mass * .3);
            // In landscape, only the bottom playAreaHeight pixels are drawn. For example, h = 400
            // and playAreaHeight = 150 give topEdge 252, and stage is the room between that edge
            // and the floor.
            double topEdge = landscape ? Math.Max(0, h - playAreaHeight + 2) : 0;
            double stage = Math.Max(1, floor - topEdge);
            if (landscape)
            {
                // The same frozen clip hides decor and ground above the play area.
                var clip = new RectangleGeometry(new Rect(0, topEdge, w, Math.Max(0, h - topEdge)));
                clip.Freeze(); decor.Clip = clip;
                ground.Clip = clip;
            }
            if (season == "winter")
            {
                if (landscape)
                {
                    // The tree height is clamped to 26% of the height within 70..135, yet never
                    // taller than stage allows once scaled by 1.18.
                    double firHeight = Math.Min(stage / 1.18, Math.Max(70, Math.Min(135, h * .26)));
                    if (profile.Festive)
                        Sprite(decor, "material-fir-tree", w * .79, floor - firHeight * 1.18 + 4, firHeight * 1.16, firHeight * 1.18);
                }
                if (profile.Festive && profile.HeroEnabled("bullfinch"))
                {
                    double size = Math.Min(62, Math.Max(1, stage - 3));
                    // Kept in restingBird so BirdVisit can hide it while the flying bird is shown.
                    Image ornament = restingBird =
                        Sprite(decor, "bird", w * (landscape ? .72 : .8), floor - size, size * 68 / 62, size);
                    // Bobs 3 px up and back every 1.4 s while playing.
                    if (play) Travel(ornament, Canvas.TopProperty, floor - size, floor - size - 3, 1.4, true);
                }
                foreach (SnowPlay.Piece ball in game.Items)
                {
                    // Pieces whose hero is disabled get no sprite, so they cannot be hovered,
                    // picked or stacked onto.
                    if (ball.Hero != null && !profile.HeroEnabled(ball.Hero)) continue;
                    // Sits at 75% of the drift depth under the piece's column, so it looks partly
                    // sunk into the snow.
                    double baseline = h - game.Depth((int)(ball.X * (SnowPlay.Columns - 1))) * .75;
                    double bodyMaximum = landscape ? Math.Min(112, Math.Max(78, h * .21)) : 70;
                    // Base size is 35 for a single ball, bodyMaximum for size 2 and 1.34 ×
                    // bodyMaximum for size 3 (portrait: 70 × 1.34 = 93.8). It is capped so the
                    // sprite fits between topEdge and the baseline.
                    double size = Math.Min(Math.Max(1, baseline - topEdge) / 1.16,
                                           ball.Size == 1 ? 35 : bodyMaximum * (ball.Size == 2 ? 1 : 1.34));
                    // This hero uses a wider, animated sprite whose frames are named with the
                    // "red" prefix.
                    if (ball.Hero == "hero-red")
                    {
                        sprites[ball] = Sprite(decor, "live-red-0",
                            w * ball.X - size * 0.61, baseline - size * 1.13 + 3,
                            size * 1.22, size * 1.16);
                        Pose(sprites[ball], "red", 4);
                    }
                    else
                        sprites[ball] = Sprite(decor, ball.Hero ?? "material-snowball",
                            w * ball.X - size / 2, baseline - size, size, size);
                }
                // Sprites were just rebuilt, so the hint and target ring are recomputed against
                // the new images.
                UpdateSnowHint();
            }
            else if ((season == "autumn" || season == "spring") && landscape)
            {
                // Scale factor of h/180 clamped to 1.8..3.2, and kept small enough that 42 × size
                // fits the stage.
                double size = Math.Min(stage / 42, Math.Min(3.2, Math.Max(1.8, h / 180)));
                string animal = season == "spring" ? "rabbit" : "fox";
                Image actor = Sprite(decor, "live-" + animal + "-0",
                    w * .68 - 34 * size, floor - 42 * size, 74 * size, 45 * size);
                Pose(actor, animal, 3.7);
            }
            if (season == "summer" && !clean)
            {
                double butterflySize = Math.Min(40, stage * .45);
                Image butterfly = Sprite(decor, "material-butterfly", w * .62,
                    floor - Math.Min(100, stage), butterflySize * 51 / 40, butterflySize);
                if (play)
                {
                    Travel(butterfly, Canvas.LeftProperty, w * .54, w * .87, 4, true);
                    Travel(butterfly, Canvas.TopProperty, floor - Math.Min(147, stage),
                           floor - Math.Min(80, stage * .65), 1.7, true);
                }
            }
            if (truck)
            {
                // Height is capped at 54 px with width scaled by 80/54. When playing, it crosses
                // once from -74 to w + 12 in 1.38 s per Paint.
                double vehicle = Math.Min(54, stage);
                Image snowplow = Sprite(decor, season == "summer" ? "live-mower-0" : "material-snowplow",
                         6, floor - vehicle, vehicle * 80 / 54, vehicle);
                if (season == "summer") Pose(snowplow, "mower", .5);
                if (play) Travel(snowplow, Canvas.LeftProperty, -74, w + 12, 1.38, false);
            }
        }
        /// <summary>
        /// A point counts as on snow when its column's depth exceeds 0.1 and it lies no higher than
        /// 9 px above the drift surface. Points left, right or below the control never count.
        /// </summary>
        private bool OnSnow(Point p)
        {
            if (p.X < 0 || p.X > ActualWidth || p.Y > ActualHeight) return false;
            double depth = game.Depth((int)(p.X / Math.Max(1, ActualWidth) * (SnowPlay.Columns - 1)));
            return depth > .1 && p.Y >= ActualHeight - depth - 9;
        }
        private static Rect Bounds(Image image)
        {
            return new Rect(Canvas.GetLeft(image), Canvas.GetTop(image), image.Width, image.Height);
        }
        /// <summary>
        /// Checks every sprite's rectangle, and the last match found wins.
        /// </summary>
        private SnowPlay.Piece PieceAt(Point p)
        {
            SnowPlay.Piece found = null;
            foreach (var pair in sprites)
                if (Bounds(pair.Value).Contains(p)) found = pair.Key;
            return found;
        }
        /// <summary>
        /// Only a single ball (Size 1) that has travelled at least 5 px can be stacked, and never
        /// onto a size-3 piece. The centres must be within half the lower width plus 6 px. The
        /// lifted bottom must be between 24 px above the lower top and min(26, 68% of the lifted
        /// height) below it; for example, a 35 px ball may overlap up to 23.8 px.
        /// </summary>
        private SnowPlay.Piece StackTarget()
        {
            if (picked == null || picked.Size != 1 || travel < 5) return null;
            Rect lifted = Bounds(sprites[picked]);
            foreach (var pair in sprites)
            {
                if (ReferenceEquals(pair.Key, picked) || pair.Key.Size >= 3) continue;
                Rect lower = Bounds(pair.Value);
                double overlap = lifted.Bottom - lower.Top;
                if (Math.Abs(lifted.Left + lifted.Width / 2 - (lower.Left + lower.Width / 2)) < lower.Width / 2 + 6
                    && overlap >= -24 && overlap <= Math.Min(26, lifted.Height * .68))
                    return pair.Key;
            }
            return null;
        }
        private void UpdateSnowHint()
        {
            // Also returns early outside winter, so other seasons never update the hint or ring.
            if (snowHint == null || season != "winter") return;
            SnowPlay.Piece over = pointer.HasValue ? PieceAt(pointer.Value) : null;
            SnowPlay.Piece mergeTarget = picked == null ? over : StackTarget();
            string message;
            // Messages go by priority: a carried piece, then rolling, then brushing, then
            // hovering, then the overall count and size of pieces.
            if (picked != null)
            {
                if (mergeTarget != null)
                    message = CanBuild || mergeTarget.Size == 2
                        ? Localizer.Choose("Отпустите левую кнопку, чтобы соединить комья.", "Release the left button to stack the snowballs.")
                        : Localizer.Choose("Чтобы слепить снеговика, включите хотя бы одного в коллекциях.", "Enable a snowman in Collections to build one.");
                else if (picked.Size == 1 && game.Items.Count > 1)
                    message = Localizer.Choose("Поднимите ком над другим, пока тот не подсветится.", "Lift this ball over another until the lower one lights up.");
                else message = Localizer.Choose("Отпустите левую кнопку, чтобы поставить на снег.", "Release the left button to set it down.");
            }
            else if (rolling)
                message = load >= 8 && groundTravel >= 20
                    ? Localizer.Choose("Ком готов. Отпустите кнопку.", "Your snowball is ready. Release the button.")
                    : Localizer.Choose("Ведите вдоль сугроба, удерживая кнопку.", "Keep holding the button and drag along the snowdrift.");
            else if (brushing)
                message = Localizer.Choose("Проведите лопатой по сугробу.", "Drag the shovel along the snowdrift.");
            else if (over != null)
                message = over.Size == 1
                    ? Localizer.Choose("Зажмите левую кнопку на коме и поднимите его.", "Hold the left button on the ball and lift it.")
                    : Localizer.Choose("Зажмите левую кнопку, чтобы передвинуть снеговика.", "Hold the left button to move the snowman.");
            else if (game.Items.Exists(p => p.Size > 1))
                message = Localizer.Choose("Снеговик готов!", "Your snowman is ready!");
            else if (game.Items.Count >= 2)
                message = Localizer.Choose("Зажмите левую кнопку на коме и поднимите его над другим.", "Hold the left button on one ball and lift it over the other.");
            else if (game.Items.Count == 1)
                message = sculpt
                    ? Localizer.Choose("Скатайте второй ком рядом, удерживая левую кнопку.", "Hold the left button and roll a second ball nearby.")
                    : Localizer.Choose("Скатайте второй ком рядом, удерживая правую кнопку.", "Hold the right button and roll a second ball nearby.");
            else message = sculpt
                ? Localizer.Choose("Зажмите левую кнопку и тяните вдоль сугроба.", "Hold the left button and drag along the snowdrift.")
                : Localizer.Choose("Тяните по сугробу. Левой кнопкой можно сдвинуть снег, правой — скатать ком.", "Drag along the snowdrift. Left-drag to move snow, right-drag to roll a ball.");
            if (snowHint.Text != message) snowHint.Text = message;
            // The ring is hidden when there is no target, or when a single ball would be joined to
            // another single ball while building is not allowed.
            if (mergeTarget == null || (picked != null && !CanBuild && mergeTarget.Size == 1))
            {
                targetRing.Visibility = Visibility.Collapsed;
            }
            else
            {
                Rect b = Bounds(sprites[mergeTarget]);
                Canvas.SetLeft(targetRing, b.Left - 3);
                Canvas.SetTop(targetRing, b.Top - 3);
                targetRing.Width = b.Width + 6;
                targetRing.Height = b.Height + 6;
                targetRing.Visibility = Visibility.Visible;
            }
        }
        private void Press(object sender, MouseButtonEventArgs e)
        {
            // Starts only when no capture is held and BeginGesture actually began something. If
            // capture then fails, the drag state is reset so nothing stays half-started.
            if (IsMouseCaptured || !BeginGesture(e.GetPosition(this), e.ChangedButton)) return;
            if (CaptureMouse()) e.Handled = true;
            else CancelDrag();
        }

        internal bool BeginGesture(Point pos, MouseButton button)
        {
            // Returns false, with no state changed, while paused, before the first Draw, or
            // without a tool.
            if (paused || profile == null || !tool) return false;
            if (season == "winter")
            {
                // Only the left button picks up a piece. A right press over a piece falls through
                // to the drift checks.
                if (button == MouseButton.Left) picked = PieceAt(pos);
                if (picked != null)
                {
                    Rect bounds = Bounds(sprites[picked]);
                    grip = new Point(pos.X - bounds.Left, pos.Y - bounds.Top);
                }
                else if (OnSnow(pos))
                {
                    // Rolling is refused once 16 pieces exist, so such a press may start nothing.
                    rolling = (button == MouseButton.Right ||
                               (button == MouseButton.Left && sculpt)) &&
                              game.Items.Count < 16;
                    brushing = button == MouseButton.Left && !sculpt;
                }
            }
            else brushing = button == MouseButton.Left && pos.Y >= ActualHeight - 45;
            heldButton = button;
            pointer = pos;
            press = previous = pos;
            // Per-gesture counters restart here. CancelDrag relies on load starting at zero to
            // return only snow taken in this gesture.
            travel = groundTravel = load = 0;
            UpdateSnowHint();
            return rolling || brushing || picked != null;
        }

        private void Move(object sender, MouseEventArgs e)
        {
            Point pos = e.GetPosition(this);
            if (IsMouseCaptured) DragTo(pos);
            else Hover(pos);
        }

        internal void Hover(Point pos)
        {
            pointer = pos;
            UpdateSnowHint();
        }

        internal void DragTo(Point pos)
        {
            Vector pull = pos - previous;
            // travel is the total path length. Below 4 px nothing moves, which lets a plain click
            // pass without dragging.
            travel += (pos - previous).Length;
            if (picked != null && travel >= 4)
            {
                Image sprite = sprites[picked];
                Canvas.SetLeft(sprite, pos.X - grip.X);
                Canvas.SetTop(sprite, pos.Y - grip.Y);
            }
            else if (season == "winter" && (rolling || brushing) && travel >= 4)
            {
                // The step is split into parts of at most 8 px, up to 100, so fast moves still
                // sample the drift; for example, a 30 px pull gives 4 parts of 7.5 px.
                int parts = Math.Max(1, Math.Min(100, (int)Math.Ceiling(pull.Length / 8)));
                for (int i = 1; i <= parts; i++)
                {
                    Point point = previous + pull * (i / (double)parts);
                    if (OnSnow(point))
                    {
                        // Only horizontal motion counts toward groundTravel. Rolling asks for 0.8
                        // per horizontal pixel and brushing for 1.5 per pixel of path. The request
                        // is cut so load never passes 35, and load adds what game.Take returns.
                        double groundPart = Math.Abs(pull.X) / parts;
                        groundTravel += groundPart;
                        double amount = rolling ? groundPart * .8 : pull.Length / parts * 1.5;
                        load += game.Take(point.X / Math.Max(1, ActualWidth),
                                          Math.Max(0, Math.Min(35 - load, amount)));
                    }
                }
                if (load > .1)
                {
                    if (ghost == null)
                        ghost = Sprite(decor, "material-snowball", 0, 0, 8, 8);
                    // The size grows with the square root of the load: 16 units give 9 + 4 × 3 =
                    // 21 px. A brushed heap is flattened to 63% height.
                    double size = 9 + Math.Sqrt(load) * 3;
                    ghost.Width = size;
                    ghost.Height = rolling ? size : size * .63;
                    Canvas.SetLeft(ghost, pos.X - ghost.Width * .55);
                    Canvas.SetTop(ghost, pos.Y - ghost.Height - 2);
                    // Redraws the drift so the snow just removed disappears under the pointer.
                    PaintGround();
                }
            }
            pointer = previous = pos;
            UpdateSnowHint();
        }

        private void Lift(object sender, MouseButtonEventArgs e)
        {
            if (!IsMouseCaptured || e.ChangedButton != heldButton) return;
            // The gesture is finished before capture is released. The callbacks run after release,
            // so any Paint they trigger is not skipped by the capture check.
            bool hadSnow = FinishGesture(e.GetPosition(this));
            ReleaseMouseCapture();
            if (hadSnow) sweep();
            else changed();
            e.Handled = true;
        }

        /// <summary>
        /// Returns true only for a non-winter brush that travelled at least 12 px. Winter outcomes
        /// change the model directly.
        /// </summary>
        internal bool FinishGesture(Point pos)
        {
            DragTo(pos);
            double center = pos.X / Math.Max(1, ActualWidth);
            bool swept = season != "winter" && brushing && travel >= 12;
            // A ball needs at least 20 px of horizontal drift contact, a load of 8 and fewer than
            // 16 pieces. Load is zeroed after Roll so CancelDrag does not also deposit it.
            if (rolling && groundTravel >= 20 && load >= 8 && game.Items.Count < 16)
            {
                game.Roll(center);
                load = 0;
            }
            else if (brushing && season == "winter") { game.Deposit(center, load); load = 0; }
            else if (picked != null && travel >= 5)
            {
                SnowPlay.Piece onto = StackTarget();
                Rect b = Bounds(sprites[picked]);
                double x = (b.Left + b.Width / 2) / Math.Max(1, ActualWidth);
                // If Stack refuses, the piece is placed at its sprite's centre, or beside the
                // target when one was found.
                if (!game.Stack(picked, onto, outfit))
                    game.Place(picked, onto == null ? x : SnowPlay.Beside(onto));
            }
            CancelDrag();
            return swept;
        }
        /// <summary>
        /// Any snow still carried goes back at the press point, so a failed roll or cancelled
        /// gesture returns what it took from the drift.
        /// </summary>
        private void CancelDrag()
        {
            if (load > 0) { game.Deposit(press.X / Math.Max(1, ActualWidth), load); load = 0; PaintGround(); }
            picked = null; rolling = brushing = false;
            if (ghost != null) { decor.Children.Remove(ghost); ghost = null; }
        }
    }
}
