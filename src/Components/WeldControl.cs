/*
 * Shows named value tiles in a strip at the top of the content panel and named charts in the area
 * below it. Tiles and charts are kept in name-keyed dictionaries that the Add, Set and Remove
 * methods update together with the child controls. The split between the two areas comes from
 * _displayPercent and is reapplied on content-panel resize and in UpdatePlotLayout, which also
 * arranges the charts in one column (up to five) or two columns. Tile over-limit events are
 * forwarded as a single OnOverLimit(title, message) event. Loading moves the control to Started,
 * and on Stopped it calls Reset, whose Resetted handlers clear every tile and chart.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using WinForm.Controls;
using WinForm.Plot;

namespace Components;

/// <summary>
/// Settings that AddDisplay and UpdateDisplayConfig copy onto a ValueDisplayControl. MaxValue and
/// MinValue left at their double extremes mean no limit, and AddDisplay forwards over-limit events
/// only when both have been changed.
/// </summary>
public class WeldControlDisplayConfig() {
    public string Title { get; set; } = "显示项";
    public string? SubTitle { get; set; } = null;
    public string Unit { get; set; } = "N/A";
    public int Width { get; set; } = 380;
    public int Height { get; set; } = 80;
    public Color BorderColor { get; set; } = Colors.Info;
    public double MaxValue { get; set; } = double.MaxValue;
    public double MinValue { get; set; } = double.MinValue;
}
/// <summary>
/// Settings for a new chart. Each bound left at its double extreme is not applied. Because this is
/// a struct, callers pass a copy, so editing it after AddPlot has no effect.
/// </summary>
public struct WeldControlPlotConfig() {
    public string Label { get; set; } = "Data";
    public string Title { get; set; } = "Plot";
    public string XLabel { get; set; } = "Time (s)";
    public string YLabel { get; set; } = "Value";
    public double MaxValue { get; set; } = double.MaxValue;
    public double MinValue { get; set; } = double.MinValue;
}

public partial class WeldControl : BaseControl {
    public override string Title { get; set; } = "焊接模块1";
    /// <summary>
    /// The first argument is the tile title. The second is a Chinese message built from the tile's
    /// current value and the limit it crossed.
    /// </summary>
    public event Action<string, string>? OnOverLimit;
    private FlowLayoutPanel displayFlow;
    private FlowLayoutPanel plotFlow;
    private Dictionary<string, ValueDisplayControl> displayControlsDict = [];
    private Dictionary<string, PlotControl> plotControlsDict = [];
    /// <summary>
    /// Tiles whose OnOverLimit already has a forwarding handler, so AddDisplay and SetThreshold
    /// never subscribe to the same tile twice. RemoveDisplay takes a tile out of this set.
    /// </summary>
    private HashSet<ValueDisplayControl> overLimitForwarded = [];
    /// <summary>
    /// Fraction of ContentPanel height given to the tile strip, with the charts getting the rest.
    /// For example, 0.25 of 1158 px gives (int)289.5 = 289 px.
    /// </summary>
    private double _displayPercent = 0.25;
    private double _plotPercent => 1 - _displayPercent;

    /// <summary>
    /// InitializeComponent must run first, because it sets the panel sizes that InitComponentLayout
    /// reads for the initial heights.
    /// </summary>
    public WeldControl() {
        InitializeComponent();
        InitEvent();
        InitComponentLayout();

        this.Load += HandleControlLoad;
    }

    /// <summary>
    /// The exact comparison skips work only when the same fraction is passed again, and the value
    /// is not range-checked. For example, 0.4 on a 1158 px panel gives a 463 px strip before the
    /// charts are laid out again.
    /// </summary>
    public void ChangeDisplayAreaSize(double percent = 0.25) {
        if (percent == _displayPercent) return;
        SuspendLayout();

        _displayPercent = percent;
        displayFlow.Height = (int)(ContentPanel.Height * _displayPercent);
        UpdatePlotLayout();

        ResumeLayout();
    }

    private void InitEvent() {
        Started += (sender, e) => Debug.WriteLine("[WeldControl]Started");
        Stopped += (sender, e) => {
            this.Reset();
            Debug.WriteLine("[WeldControl]Ended");
        };
    }

    private void InitComponentLayout() {
        ContentPanel.BackColor = Color.FromArgb(0, 23, 65);

        InitDisplayLabels();
        InitPlots();
    }

    private void InitDisplayLabels() {
        displayFlow = new FlowLayoutPanel {
            Dock = DockStyle.Top,
            WrapContents = true,
            Padding = new Padding(10),
            BackColor = Color.FromArgb(36, 59, 118),
            Height = (int)(ContentPanel.Height * _displayPercent)
        };

        // After a resize the strip is 10 px shorter than its share. For example, 1158 × 0.25 =
        // 289, then minus 10 gives 279.
        ContentPanel.Resize += (sender, args) => displayFlow.Height = (int)(ContentPanel.Height * _displayPercent) - 10;

        foreach (UserControl c in displayFlow.Controls)
            c.Margin = new Padding(0, 0, 20, 0);

        ContentPanel.Controls.Add(displayFlow);

        // Reset clears each tile through this handler.
        Resetted += (sender, args) => {
            foreach (var display in displayControlsDict)
                display.Value.Reset();
        };
    }

    /// <summary>
    /// A duplicate name is logged and ignored, so the new config is not applied. A new tile starts
    /// with an empty value and is appended at the end of the strip.
    /// </summary>
    public void AddDisplay(string name, WeldControlDisplayConfig config) {
        if (displayControlsDict.ContainsKey(name)) {
            Debug.WriteLine($"[WeldControl] Display control with name {name} already exists.");
            return;
        }

        var control = new ValueDisplayControl {
            Title = config.Title,
            SubTitle = config.SubTitle,
            Value = string.Empty,
            Unit = config.Unit,
            Width = config.Width,
            Height = config.Height,
            BorderColor = config.BorderColor,
            BackColor = Color.Transparent,
            Margin = new Padding(10, 0, 10, 10),
            CornerRadius = 6,
            MaxValue = config.MaxValue,
            MinValue = config.MinValue,
            FontFamily = "Misans"
        };
        // Forwarding is set up only when both limits differ from the double extremes. A tile with
        // a single limit forwards nothing unless SetThreshold is called for it later.
        if(config.MaxValue != double.MaxValue && config.MinValue != double.MinValue) {
            overLimitForwarded.Add(control);
            control.OnOverLimit += () => {
                // The tile counts as above its limit only when the parsed value exceeds MaxValue.
                // Any other over-limit case is reported as below MinValue.
                bool isMax = Convert.ToDouble(control.Value) > control.MaxValue;
                // For example, title 电流, value 250 and MaxValue 200 give "电流采集值250高于阈值设置: 200".
                var msg = $"{control.Title}采集值{control.Value}{(isMax ? "高于" : "低于")}阈值设置: {(isMax ? control.MaxValue : control.MinValue)}";
                OnOverLimit?.Invoke(control.Title, msg);
            };
        }

        displayFlow.Controls.Add(control);
        displayControlsDict.Add(name, control);
    }

    /// <summary>
    /// A null dictionary is logged and ignored. Each entry goes through AddDisplay, so duplicate
    /// names are skipped.
    /// </summary>
    public void AddDisplays(Dictionary<string, WeldControlDisplayConfig> displays) {
        if (displays == null) {
            Debug.WriteLine("[WeldControl] Displays dictionary cannot be null.");
            return;
        }
        foreach (var (name, config) in displays) {
            AddDisplay(name, config);
        }
    }
    /// <summary>
    /// Same as the dictionary overload, but entries are taken in array order, so the tiles appear
    /// in that order.
    /// </summary>
    public void AddDisplays(params (string name, WeldControlDisplayConfig config)[] displays) {
        if (displays == null) {
            Debug.WriteLine("[WeldControl] Displays array cannot be null.");
            return;
        }
        foreach (var (name, config) in displays) {
            AddDisplay(name, config);
        }
    }

    /// <summary>
    /// Unknown names are ignored. The limits change, but over-limit forwarding is not added or
    /// removed here.
    /// </summary>
    public void UpdateDisplayConfig(string name, WeldControlDisplayConfig config) {
        displayControlsDict.TryGetValue(name, out ValueDisplayControl? display);
        if (display is null) return;
        display.MaxValue = config.MaxValue;
        display.MinValue = config.MinValue;

        display.Title = config.Title;
        display.SubTitle = config.SubTitle;
        display.Unit = config.Unit;
        display.Width = config.Width;
        display.Height = config.Height;
        display.BorderColor = config.BorderColor;
    }

    /// <summary>
    /// Gives the caller the tile itself for settings the config does not cover. For an unknown name
    /// the callback is never invoked.
    /// </summary>
    public void UpdateDisplayConfig(string name, Action<ValueDisplayControl> cb) {
        displayControlsDict.TryGetValue(name, out ValueDisplayControl? display);
        if (display is null) return;
        cb(display);
    }

    /// <summary>
    /// A null value becomes an empty string. For an existing name the config is ignored. For a new
    /// name a config is required, or ArgumentNullException is thrown. Returns this, so calls can be
    /// chained, as in SetDisplay("a", 1).SetDisplay("b", 2).
    /// </summary>
    public WeldControl SetDisplay(string name, object value, WeldControlDisplayConfig? config = null) {
        value ??= string.Empty;

        if (displayControlsDict.TryGetValue(name, out var display)) {
            display.Value = value.ToString();
        } else {
            if (config is null) {
                throw new ArgumentNullException(nameof(config), "Config is required when adding a new display control.");
            }
            AddDisplay(name, config);
            displayControlsDict[name].Value = value.ToString();
        }
        return this;
    }
    /// <summary>
    /// Applies to a tile, a chart, or both when they share the name. The decimal defaults are
    /// converted too, so an unset tile bound becomes about ±7.9e28 rather than a double extreme.
    /// </summary>
    public WeldControl SetThreshold(string name, decimal upper = decimal.MaxValue, decimal lower = decimal.MinValue) {
        if (displayControlsDict.TryGetValue(name, out var display)) {
            display.MaxValue = Convert.ToDouble(upper);
            display.MinValue = Convert.ToDouble(lower);
            // A display forwards its over-limit event once, however often its limits are set.
            if (overLimitForwarded.Add(display)) display.OnOverLimit += () => {
                bool isMax = Convert.ToDouble(display.Value) > display.MaxValue;
                var msg = $"{display.Title}采集值{display.Value}{(isMax ? "高于" : "低于")}阈值设置: {(isMax ? display.MaxValue : display.MinValue)}";
                OnOverLimit?.Invoke(display.Title, msg);
            };
        }

        // Each bound that was given is set in its own SetLimits call, with the other argument at
        // its double extreme, following the same convention AddPlot uses. Refresh then redraws the
        // chart.
        if (plotControlsDict.TryGetValue(name, out var plot)) {
            if(upper is not decimal.MaxValue){
                plot.SetLimits(Convert.ToDouble(upper), double.MinValue, false);
            }
            if (lower != decimal.MinValue){
                plot.SetLimits(double.MaxValue, Convert.ToDouble(lower), false);
            }
            plot.Refresh();
        }

        return this;
    }

    /// <summary>
    /// Unknown names do nothing. The tile leaves the strip, the dictionary and the forwarding set
    /// before it is disposed.
    /// </summary>
    public void RemoveDisplay(string name) {
        if (displayControlsDict.TryGetValue(name, out var display)) {
            displayFlow.Controls.Remove(display);
            displayControlsDict.Remove(name);
            overLimitForwarded.Remove(display);
            display.Dispose();
        }
    }

    private void InitPlots() {
        plotFlow = new FlowLayoutPanel {
            Dock = DockStyle.Fill,
            Padding = new Padding(0, 20, 0, 20),
            FlowDirection = FlowDirection.TopDown,
            WrapContents = true,
            Height = (int)(ContentPanel.Height * _plotPercent),
            BackColor = Color.FromArgb(36, 59, 118)
        };
        ContentPanel.Controls.Add(plotFlow);
        // Docking lays out the front control last, so the filling chart area goes below the tiles.
        plotFlow.BringToFront();
        // Recomputes the chart area's share and re-fits the charts on every resize of the content
        // panel.
        ContentPanel.Resize += (sender, e) => {
            plotFlow.Height = (int)(ContentPanel.Height * _plotPercent);
            UpdatePlotLayout();
        };

        // Reset clears each chart through this handler.
        Resetted += (sender, args) => {
            foreach (var plot in plotControlsDict) plot.Value.Reset();
        };
    }

    /// <summary>
    /// An existing key gets another series, labelled plotConfig.Label, in the same chart, and the
    /// rest of the config is ignored. The initial 95%-wide, 300 px size of a new chart is replaced
    /// by UpdatePlotLayout.
    /// </summary>
    public void AddPlot(string key, ObservableCollection<double> datas, WeldControlPlotConfig plotConfig) {
        if (plotControlsDict.ContainsKey(key)) {
            plotControlsDict[key].AddPlotData(plotConfig.Label, datas);
            return;
        }

        var plot = new PlotControl() {
            Title = plotConfig.Title,
            Height = 300,
            Width = (int)(ContentPanel.Width * 0.95),
        };
        plot.SetLabels(plotConfig.XLabel, plotConfig.YLabel);
        plot.AddPlotData(plotConfig.Label, datas);
        if (plotConfig.MaxValue != double.MaxValue) {
            plot.SetLimits(plotConfig.MaxValue, double.MinValue, false);
        }
        if (plotConfig.MinValue != double.MinValue) {
            plot.SetLimits(double.MaxValue, plotConfig.MinValue, false);
        }
        

        plotFlow.Controls.Add(plot);
        plot.Margin = new Padding(20);
        plotControlsDict.Add(key, plot);

        UpdatePlotLayout();
    }
    /// <summary>
    /// min defaults to double.MaxValue, so the check below treats both extremes as unset. Unknown
    /// keys are ignored.
    /// </summary>
    public void SetPlotThreshold(string key, double max = double.MaxValue, double min = double.MaxValue) {
        plotControlsDict.TryGetValue(key, out var plot);
        if (plot is null) return;
        if (max != double.MaxValue) {
            plot.SetLimits(max, double.MinValue, false);
        }
        if (min != double.MinValue && min != double.MaxValue) {
            plot.SetLimits(double.MaxValue, min, false);
        }
    }

    /// <summary>
    /// A null dictionary is logged and ignored. Keys that already exist add a series to their
    /// chart.
    /// </summary>
    public void AddPlots(Dictionary<string, (ObservableCollection<double> Data, WeldControlPlotConfig PlotConfig)> plots) {
        if (plots == null) {
            Debug.WriteLine("[WeldControl] Plots dictionary cannot be null.");
            return;
        }
        foreach (var (key, (data, plotConfig)) in plots) {
            AddPlot(key, data, plotConfig);
        }
    }
    /// <summary>
    /// Same as the dictionary overload, with entries taken in array order.
    /// </summary>
    public void AddPlots(params (string key, ObservableCollection<double> Data, WeldControlPlotConfig PlotConfig)[] plots) {
        if (plots == null) {
            Debug.WriteLine("[WeldControl] Plots array cannot be null.");
            return;
        }
        foreach (var (key, data, plotConfig) in plots) {
            AddPlot(key, data, plotConfig);
        }
    }

    /// <summary>
    /// Sizes the charts from the panel width and the current height of the chart area. For example,
    /// with a height of 868 and 3 charts, each chart is 868 / 3 − 15 = 274 px tall.
    /// </summary>
    private void UpdatePlotLayout() {
        SuspendLayout();
        var cnt = plotControlsDict.Count;
        var width = ContentPanel.Width;
        var height = plotFlow.Height;

        // With no plots the chart area is hidden and the display area takes the whole height; its
        // share is kept and given back when a plot comes.
        if(cnt == 0) {
            plotFlow.Visible = false;
            displayFlow.Height = ContentPanel.Height;
        } else {
            // The strip is reset to its share only when it was stretched to the full height while
            // no charts existed.
            if (displayFlow.Height >= ContentPanel.Height) displayFlow.Height = (int)(ContentPanel.Height * _displayPercent);
            plotFlow.Visible = true;
            if (cnt <= 5) {
                plotFlow.FlowDirection = FlowDirection.TopDown;
                plotFlow.WrapContents = false;
                foreach (var c in plotControlsDict.Values) {
                    c.Width = width - 40;
                    c.Height = (height / Math.Max(1, cnt)) - 15;
                    c.Margin = new Padding(20, 0, 20, 10);
                }
            } else {
                plotFlow.FlowDirection = FlowDirection.LeftToRight;
                plotFlow.WrapContents = true;
                // For example, 7 charts give ceil(3.5) = 4 rows. A 2149 px width gives 1074 px per
                // column, so each chart is 1049 px wide and 868 / 4 − 20 = 197 px tall.
                var rows = (int)Math.Ceiling(cnt / 2.0);
                var widthStd = width / 2;
                var heightStd = height / rows - 20;
                foreach (var c in plotControlsDict.Values) {
                    c.Width = widthStd - 25;
                    c.Height = heightStd;
                    c.Margin = new Padding(10, 0, 10, 10);
                }
            }
        }
        ResumeLayout();
    }

    /// <summary>
    /// Unknown names do nothing. The layout is redone, so removing the last chart hides the chart
    /// area and gives the strip the full height.
    /// </summary>
    public void RemovePlot(string name) {
        if (plotControlsDict.TryGetValue(name, out var plot)) {
            plotFlow.Controls.Remove(plot);
            plotControlsDict.Remove(name);
            plot.Dispose();
            UpdatePlotLayout();
        }
    }

    /// <summary>
    /// Runs once the control is loaded and switches its status to Started.
    /// </summary>
    private void HandleControlLoad(object sender, EventArgs e) {
        this.ChangeStatus(ControlStatus.Started);
        Debug.WriteLine($"ContentPanel w: {ContentPanel.Width}, h: {ContentPanel.Height}");
    }
}
