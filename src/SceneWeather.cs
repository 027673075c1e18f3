using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SyvaVel
{
    /// <summary>
    /// Falling weather of the season's leading material, drawn in OnRender. The share Profile.Work
    /// of the particles passes over the windows inside BeforeWindows; the rest stays inside
    /// BehindWindows. A null clip lets its particles fall over the whole element.
    /// </summary>
    internal sealed class SceneWeather : FrameworkElement
    {
        /// <summary>Particles at an amount of 100 %.</summary>
        private const int Most = 160;
        private static readonly Dictionary<string, Brush> Colors = new Dictionary<string, Brush>
        {
            { "snow", Frozen(Color.FromRgb(255, 255, 255)) }, { "leaves", Frozen(Color.FromRgb(217, 130, 43)) },
            { "petals", Frozen(Color.FromRgb(244, 194, 208)) }, { "grass", Frozen(Color.FromRgb(243, 240, 220)) },
            { "rain", Frozen(Color.FromRgb(159, 195, 224)) }
        };
        private readonly Random dice = new Random();
        private readonly double[] x = new double[Most], y = new double[Most], speed = new double[Most],
            sway = new double[Most], size = new double[Most];
        private string material = "snow";
        private int count, work;
        /// <summary>Shortest time between frames in seconds; 0 follows the monitor.</summary>
        private double frameTime;
        private bool running;
        private TimeSpan last;

        internal Geometry BehindWindows { get; set; }
        internal Geometry BeforeWindows { get; set; }

        internal SceneWeather()
        {
            IsHitTestVisible = false;
            for (int i = 0; i < Most; i++) Seed(i, dice.NextDouble());
        }

        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>Places particle i at a random column and the given height, as a share of the element.</summary>
        private void Seed(int i, double top)
        {
            x[i] = dice.NextDouble();
            y[i] = top;
            speed[i] = .6 + dice.NextDouble() * .8;
            sway[i] = dice.NextDouble() * Math.PI * 2;
            size[i] = .6 + dice.NextDouble() * .8;
        }

        internal void Configure(Profile p, bool idle, bool running)
        {
            material = Profile.Materials[Profile.MainMaterial[p.SeasonIndex]];
            count = Most * (idle ? p.Idle : p.Density) / 100;
            work = p.Work;
            frameTime = p.FrameRate == 0 ? 1 / 30.0 : p.FrameRate == 1 ? 1 / 60.0 : 0;
            SetRunning(running);
            InvalidateVisual();
        }

        internal void SetRunning(bool run)
        {
            if (run == running) return;
            running = run;
            last = TimeSpan.Zero;
            if (run) CompositionTarget.Rendering += Tick;
            else CompositionTarget.Rendering -= Tick;
        }

        private void Tick(object sender, EventArgs e)
        {
            TimeSpan now = ((RenderingEventArgs)e).RenderingTime;
            double seconds = (now - last).TotalSeconds;
            // The first frame only takes the time; a frame sooner than the rate allows is skipped.
            if (last == TimeSpan.Zero) { last = now; return; }
            if (seconds <= 0 || seconds < frameTime) return;
            last = now;
            // Heights of the element per second; a long pause does not make the weather jump.
            double fall = Math.Min(.1, seconds) * (material == "rain" ? .9 : material == "snow" ? .12 : .09);
            for (int i = 0; i < count; i++)
            {
                y[i] += fall * speed[i];
                sway[i] += seconds * 1.3;
                if (y[i] > 1.02) Seed(i, -.02);
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (ActualWidth < 1 || ActualHeight < 1 || count == 0) return;
            int over = count * work / 100;
            Draw(dc, BeforeWindows, 0, over);
            Draw(dc, BehindWindows, over, count);
        }

        private void Draw(DrawingContext dc, Geometry clip, int from, int to)
        {
            if (from >= to) return;
            if (clip != null) dc.PushClip(clip);
            Brush brush = Colors[material];
            Pen streak = material == "rain" ? new Pen(brush, 1.2) : null;
            for (int i = from; i < to; i++)
            {
                var at = new Point((x[i] + Math.Sin(sway[i]) * .01) * ActualWidth, y[i] * ActualHeight);
                double s = size[i];
                if (streak != null) dc.DrawLine(streak, at, new Point(at.X - 1.5 * s, at.Y + 10 * s));
                else if (material == "snow") dc.DrawEllipse(brush, null, at, 2.2 * s, 2.2 * s);
                else dc.DrawEllipse(brush, null, at, 4 * s, 2.2 * s);
            }
            if (clip != null) dc.Pop();
        }
    }
}
