using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;

using Components;
using Core.Components;
using WinForm.Controls;
using WinForm.Plot;
using Xunit;

namespace WeldStation.Tests;

public class ControlTests {
    private static WeldControlDisplayConfig Config(string title, double max = double.MaxValue, double min = double.MinValue) =>
        new() { Title = title, MaxValue = max, MinValue = min };

    private static ValueDisplayControl? Tile(WeldControl weld, string name) {
        ValueDisplayControl? tile = null;
        weld.UpdateDisplayConfig(name, t => tile = t);
        return tile;
    }

    // The tiles sit in the area docked at the top, the plots in the one that fills the rest.
    private static FlowLayoutPanel Area(WeldControl weld, DockStyle dock) =>
        weld.ContentPanel.Controls.OfType<FlowLayoutPanel>().Single(f => f.Dock == dock);

    private static List<PlotControl> Plots(WeldControl weld) => Area(weld, DockStyle.Fill).Controls.OfType<PlotControl>().ToList();

    private static Bitmap Paint(Control control) {
        var bitmap = new Bitmap(control.Width, control.Height);
        using var g = Graphics.FromImage(bitmap);
        control.GetType().GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(control, [new PaintEventArgs(g, new Rectangle(Point.Empty, control.Size))]);
        return bitmap;
    }

    private static int LimitLines(PlotControl plot) {
        using var bitmap = Paint(plot);
        return Enumerable.Range(0, bitmap.Height).Count(y => Enumerable.Range(0, bitmap.Width).Any(x => bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()));
    }

    [Fact]
    public void TilesAreAddedSetUpdatedAndRemoved() {
        var weld = new WeldControl();
        weld.AddDisplay("current", Config("电流"));
        weld.AddDisplays(new Dictionary<string, WeldControlDisplayConfig> { ["current"] = Config("taken"), ["time"] = Config("时间") });
        weld.AddDisplays(("voltage", Config("电压")), ("time", Config("taken")));
        Assert.Equal(new[] { "电流", "时间", "电压" }, Area(weld, DockStyle.Top).Controls.OfType<ValueDisplayControl>().Select(t => t.Title));

        weld.SetDisplay("current", 512).SetDisplay("voltage", null!).SetDisplay("depth", 2, Config("熔深"));
        Assert.Equal(("512", "", "2"), (Tile(weld, "current")!.Value, Tile(weld, "voltage")!.Value, Tile(weld, "depth")!.Value));
        Assert.Throws<ArgumentNullException>(() => weld.SetDisplay("unknown", 1));

        weld.UpdateDisplayConfig("time", new WeldControlDisplayConfig { Title = "焊接时间", Unit = "ms", Width = 200, MaxValue = 40 });
        var time = Tile(weld, "time")!;
        Assert.Equal(("焊接时间", "ms", 200, 40d), (time.Title, time.Unit, time.Width, time.MaxValue));
        weld.UpdateDisplayConfig("unknown", Config("x"));
        Assert.Null(Tile(weld, "unknown"));

        weld.RemoveDisplay("time");
        Assert.Null(Tile(weld, "time"));
        Assert.DoesNotContain(time, Area(weld, DockStyle.Top).Controls.OfType<ValueDisplayControl>());
    }

    [Fact]
    public void LimitsReportOutOfRangeValuesAndReachThePlots() {
        var weld = new WeldControl();
        var messages = new List<string>();
        weld.OnOverLimit += (title, message) => messages.Add($"{title}|{message}");
        weld.AddDisplays(("current", Config("电流", 600, 400)), ("time", Config("时间", 40)));
        weld.SetDisplay("current", 500).SetDisplay("current", 650).SetDisplay("current", 300).SetDisplay("time", 50);
        Assert.Equal(new[] { "电流|电流采集值650高于阈值设置: 600", "电流|电流采集值300低于阈值设置: 400" }, messages);

        weld.SetThreshold("time", 40, 20).SetDisplay("time", 10);
        Assert.Equal("时间|时间采集值10低于阈值设置: 20", messages.Last());

        weld.AddPlots(("force", [5, 7, 6], new WeldControlPlotConfig()), ("offset", [1, 2], new WeldControlPlotConfig()));
        var plots = Plots(weld);
        Assert.Equal(0, LimitLines(plots[0]));
        weld.SetThreshold("force", 9, 3);
        Assert.Equal(2, LimitLines(plots[0]));
        weld.SetPlotThreshold("offset", 3);
        Assert.Equal(1, LimitLines(plots[1]));
        weld.SetPlotThreshold("offset", min: 0);
        Assert.Equal(2, LimitLines(plots[1]));
    }

    [Fact]
    public void PlotsShareKeysStackUpToFiveAndTakeTwoColumnsFromSix() {
        var weld = new WeldControl();
        weld.Height += 100; // laid out before any plot: the tiles take the whole height
        Assert.Equal(weld.ContentPanel.Height, Area(weld, DockStyle.Top).Height);
        var config = new WeldControlPlotConfig();
        weld.AddPlot("a", [1, 2], config);
        weld.AddPlot("a", [3, 4], config with { Label = "second" });
        Assert.Equal(2, ((ICollection)typeof(PlotControl).GetField("_series", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Plots(weld).Single())).Count);

        weld.AddPlots(new Dictionary<string, (ObservableCollection<double>, WeldControlPlotConfig)> { ["b"] = ([1], config), ["c"] = ([2], config) });
        weld.AddPlots(("d", [1], config), ("e", [2], config));
        var width = weld.ContentPanel.Width;
        Assert.All(Plots(weld), p => Assert.Equal(width - 40, p.Width));
        weld.AddPlot("f", [1], config);
        Assert.All(Plots(weld), p => Assert.Equal(width / 2 - 25, p.Width));
        weld.RemovePlot("f");
        Assert.Equal(5, Plots(weld).Count);
        Assert.All(Plots(weld), p => Assert.Equal(width - 40, p.Width));
        weld.Height -= 100; // with plots, a resize gives the tiles their share again
        Assert.Equal((int)(weld.ContentPanel.Height * 0.25) - 10, Area(weld, DockStyle.Top).Height);

        weld.ChangeDisplayAreaSize(0.5);
        var height = weld.ContentPanel.Height;
        Assert.Equal(height / 2, Area(weld, DockStyle.Top).Height);
        Assert.Equal(height - height / 2, Area(weld, DockStyle.Fill).Height);
        Assert.All(Plots(weld), p => Assert.Equal((height - height / 2) / 5 - 15, p.Height));
    }

    [Fact]
    public void LoadingStartsTheControlAndStoppingEmptiesTilesAndPlots() {
        var weld = new WeldControl { Title = "焊接模块2" };
        var data = new ObservableCollection<double> { 1, 2 };
        weld.AddPlot("current", data, new WeldControlPlotConfig());
        weld.SetDisplay("current", 512, Config("电流"));
        using var form = new Form();
        form.Controls.Add(weld);
        form.Show();
        Application.DoEvents();
        var header = weld.HeaderPanel.Controls.OfType<HeaderPartControl>().Single();
        Assert.Equal(("焊接模块2", true), (header.Title, header.IsRunning));

        weld.ChangeStatus(ControlStatus.Stopped);
        Assert.False(header.IsRunning);
        Assert.Equal("", Tile(weld, "current")!.Value);
        Assert.Empty(data);
    }

    [Fact]
    public void HeaderPaintsItsRunningLight() {
        var header = new HeaderPartControl { Title = "焊接模块1", Code = "P-1", Size = new Size(400, 40) };
        // At 96 DPI the first bar is 14 wide and 6 high, centred in the first 40 pixels, 5.5 from the top.
        Assert.Equal(Color.FromArgb(30, 120, 1).ToArgb(), Paint(header).GetPixel(20, 8).ToArgb());
        header.IsRunning = true;
        Assert.Equal(Color.FromArgb(46, 192, 2).ToArgb(), Paint(header).GetPixel(20, 8).ToArgb());
    }
}
