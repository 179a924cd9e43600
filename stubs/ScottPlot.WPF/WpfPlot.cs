// Stand-in for ScottPlot.WPF 4 (not served by any registry; the served ScottPlot 5 has another API and
// no WPF control): WpfPlot with the calls the recorder makes, a small control that draws its signals
// on a grid within the axis limits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ScottPlot.Plottable;
using DrawingColor = System.Drawing.Color;

namespace ScottPlot
{
    public enum LineStyle
    {
        Solid,
        Dash
    }

    /// <summary>Colours of a plot: background, text and the default grid.</summary>
    public sealed class Style
    {
        public static readonly Style Black = new Style(DrawingColor.Black, DrawingColor.White, DrawingColor.FromArgb(60, DrawingColor.White));

        private Style(DrawingColor background, DrawingColor text, DrawingColor grid)
        {
            Background = background;
            Text = text;
            Grid = grid;
        }

        public DrawingColor Background { get; }
        public DrawingColor Text { get; }
        public DrawingColor Grid { get; }
    }

    public sealed class Axis
    {
        internal DrawingColor? GridColor;
        internal double GridLineWidth = 1;
        internal LineStyle GridLineStyle;
        internal double[] TickPositions = new double[0];
        internal string[] TickLabels = new string[0];
        internal double? Min, Max;

        public void MajorGrid(DrawingColor? color = null, double lineWidth = 1, LineStyle lineStyle = LineStyle.Solid)
        {
            GridColor = color;
            GridLineWidth = lineWidth;
            GridLineStyle = lineStyle;
        }

        public void ManualTickPositions(double[] positions, string[] labels)
        {
            TickPositions = positions;
            TickLabels = labels;
        }
    }

    public sealed class Plot
    {
        internal readonly List<SignalPlot> Signals = new List<SignalPlot>();
        internal ScottPlot.Style CurrentStyle = ScottPlot.Style.Black;
        internal string TitleText = "", XLabelText = "", YLabelText = "";

        public Axis XAxis { get; } = new Axis();
        public Axis YAxis { get; } = new Axis();

        public void Style(ScottPlot.Style style) => CurrentStyle = style;

        public SignalPlot AddSignal(double[] ys, double sampleRate = 1, DrawingColor? color = null)
        {
            // With no colour given, ScottPlot takes the next colour of its palette; this stub
            // always uses blue.
            var signal = new SignalPlot(ys, sampleRate, color ?? DrawingColor.Blue);
            Signals.Add(signal);
            return signal;
        }

        /// <summary>
        /// The bold argument is ignored here; ScottPlot draws the title bold when it is true.
        /// </summary>
        public void Title(string label, bool bold = false) => TitleText = label ?? "";
        public void XLabel(string label) => XLabelText = label ?? "";
        public void YLabel(string label) => YLabelText = label ?? "";

        public void SetAxisLimitsY(double yMin, double yMax)
        {
            YAxis.Min = yMin;
            YAxis.Max = yMax;
        }
    }

    /// <summary>
    /// Unlike ScottPlot's WpfPlot, this control takes no mouse input, so there is no panning or
    /// zooming.
    /// </summary>
    public class WpfPlot : FrameworkElement
    {
        public Plot Plot { get; } = new Plot();

        public void Refresh() => InvalidateVisual();

        /// <summary>Redraws on the next layout pass, picking up values changed in the signal arrays.</summary>
        public void RefreshRequest() => InvalidateVisual();

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            dc.DrawRectangle(Brush(Plot.CurrentStyle.Background), null, new Rect(0, 0, w, h));
            if (w <= 0 || h <= 0) return;

            double xMax = Plot.Signals.Count == 0 ? 1 : Plot.Signals.Max(s => (s.Ys.Length - 1) / s.SampleRate);
            double xMin = Plot.XAxis.Min ?? 0;
            xMax = Plot.XAxis.Max ?? (xMax > xMin ? xMax : xMin + 1);
            var ys = Plot.Signals.SelectMany(s => s.Ys).Where(v => !double.IsNaN(v)).DefaultIfEmpty(0).ToList();
            double yMin = Plot.YAxis.Min ?? ys.Min();
            double yMax = Plot.YAxis.Max ?? ys.Max();
            if (yMax <= yMin) { yMin -= 1; yMax += 1; }
            Func<double, double> px = x => (x - xMin) / (xMax - xMin) * w;
            Func<double, double> py = y => h - (y - yMin) / (yMax - yMin) * h;

            // Only grid lines at manually set ticks are drawn: ScottPlot also works out ticks
            // itself and draws their labels, while this stub never shows TickLabels and draws no
            // grid when no positions were set.
            foreach (double x in Plot.XAxis.TickPositions)
                dc.DrawLine(GridPen(Plot.XAxis), new Point(px(x), 0), new Point(px(x), h));
            foreach (double y in Plot.YAxis.TickPositions)
                dc.DrawLine(GridPen(Plot.YAxis), new Point(0, py(y)), new Point(w, py(y)));

            foreach (var signal in Plot.Signals)
            {
                if (signal.Ys.Length < 2) continue;
                var geometry = new StreamGeometry();
                using (var ctx = geometry.Open())
                {
                    ctx.BeginFigure(new Point(px(0), py(signal.Ys[0])), false, false);
                    for (int i = 1; i < signal.Ys.Length; i++)
                        ctx.LineTo(new Point(px(i / signal.SampleRate), py(signal.Ys[i])), true, false);
                }
                dc.DrawGeometry(null, new Pen(Brush(signal.Color), 1), geometry);
            }

            DrawText(dc, Plot.TitleText, new Point(w / 2, 2), true);
            DrawText(dc, Plot.XLabelText, new Point(w / 2, h - 16), false);
            // The Y label is drawn horizontally, where ScottPlot turns it upright along the axis.
            DrawText(dc, Plot.YLabelText, new Point(2, h / 2), false);
        }

        private void DrawText(DrawingContext dc, string text, Point at, bool centered)
        {
            if (string.IsNullOrEmpty(text)) return;
            var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 12, Brush(Plot.CurrentStyle.Text), 1.0);
            dc.DrawText(formatted, centered ? new Point(at.X - formatted.Width / 2, at.Y) : at);
        }

        private Pen GridPen(Axis axis)
        {
            var pen = new Pen(Brush(axis.GridColor ?? Plot.CurrentStyle.Grid), axis.GridLineWidth);
            if (axis.GridLineStyle == LineStyle.Dash) pen.DashStyle = DashStyles.Dash;
            return pen;
        }

        private static Brush Brush(DrawingColor c) => new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));
    }
}

namespace ScottPlot.Plottable
{
    public class SignalPlot
    {
        public SignalPlot(double[] ys, double sampleRate, System.Drawing.Color color)
        {
            Ys = ys;
            SampleRate = sampleRate;
            Color = color;
        }

        public double[] Ys { get; }
        public double SampleRate { get; }
        public System.Drawing.Color Color { get; }
    }
}
