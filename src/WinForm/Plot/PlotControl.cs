using System.Collections.ObjectModel;
using System.Drawing.Drawing2D;

namespace WinForm.Plot;

/// <summary>
/// A line chart: each series is drawn over one pair of axes and redrawn when its collection
/// changes; an upper and a lower limit are drawn as red lines.
/// </summary>
public class PlotControl : UserControl {
    private static readonly Color[] Palette = [Color.DeepSkyBlue, Color.Orange, Color.LimeGreen, Color.Violet, Color.Gold];
    private readonly List<(string Label, ObservableCollection<double> Data)> _series = [];
    private string _xLabel = string.Empty, _yLabel = string.Empty;
    private double? _upper, _lower;

    public string Title { get; set; } = string.Empty;

    public PlotControl() {
        DoubleBuffered = true;
        ResizeRedraw = true;
        BackColor = Color.FromArgb(0, 23, 65);
        ForeColor = Color.White;
    }

    public void SetLabels(string x, string y) {
        _xLabel = x;
        _yLabel = y;
        Invalidate();
    }

    public void AddPlotData(string label, ObservableCollection<double> data) {
        _series.Add((label, data));
        data.CollectionChanged += (sender, e) => Invalidate();
        Invalidate();
    }

    /// <summary>
    /// A bound given as an extreme of double leaves that limit as it was.
    /// </summary>
    public void SetLimits(double max, double min, bool refresh) {
        if (max != double.MaxValue && max != double.MinValue) _upper = max;
        if (min != double.MaxValue && min != double.MinValue) _lower = min;
        if (refresh) Refresh();
    }

    /// <summary>
    /// Empties every series; the series and the limits stay.
    /// </summary>
    public void Reset() {
        foreach (var (_, data) in _series) data.Clear();
    }

    protected override void OnPaint(PaintEventArgs e) {
        var g = e.Graphics;
        using var font = new Font(Font.FontFamily, 9f);
        using var brush = new SolidBrush(ForeColor);
        g.DrawString(Title, font, brush, 4, 2);
        var area = new Rectangle(56, 22, Width - 70, Height - 44);
        if (area.Width <= 0 || area.Height <= 0) return;
        using (var axis = new Pen(Color.Gray)) g.DrawRectangle(axis, area);
        g.DrawString(_xLabel, font, brush, area.Right - g.MeasureString(_xLabel, font).Width, area.Bottom + 2);
        g.DrawString(_yLabel, font, brush, 4, area.Top + 18);

        var limits = new[] { _upper, _lower }.OfType<double>().ToList();
        var values = _series.SelectMany(s => s.Data).Concat(limits).ToList();
        if (values.Count == 0) return;
        double top = values.Max(), bottom = values.Min();
        var margin = top == bottom ? 1 : (top - bottom) * 0.05;
        top += margin;
        bottom -= margin;
        float Y(double v) => (float)(area.Bottom - (v - bottom) / (top - bottom) * area.Height);
        g.DrawString(top.ToString("0.##"), font, brush, 4, area.Top);
        g.DrawString(bottom.ToString("0.##"), font, brush, 4, area.Bottom - font.Height);

        using (var limitPen = new Pen(Color.Red) { DashStyle = DashStyle.Dash })
            foreach (var limit in limits) g.DrawLine(limitPen, area.Left, (int)Y(limit), area.Right, (int)Y(limit));

        g.SmoothingMode = SmoothingMode.AntiAlias;
        var count = Math.Max(2, _series.Max(s => s.Data.Count));
        for (var i = 0; i < _series.Count; i++) {
            var (label, data) = _series[i];
            var color = Palette[i % Palette.Length];
            var points = data.Select((v, n) => new PointF(area.Left + n * area.Width / (float)(count - 1), Y(v))).ToArray();
            using var pen = new Pen(color, 2);
            if (points.Length > 1) g.DrawLines(pen, points);
            else if (points.Length == 1) g.FillEllipse(pen.Brush, points[0].X - 3, points[0].Y - 3, 6, 6);
            using var legend = new SolidBrush(color);
            g.DrawString(label, font, legend, area.Right - 80 * (_series.Count - i), 4);
        }
    }
}
