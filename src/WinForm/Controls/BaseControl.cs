using Core.Components;

namespace WinForm.Controls;

public enum ControlStatus { Started, Stopped }

public static class Colors {
    public static readonly Color Info = Color.FromArgb(64, 158, 255);
}

/// <summary>
/// A station module: a header strip on top, showing the title and the status lights, and a
/// content panel below it that the module fills.
/// </summary>
public class BaseControl : UserControl {
    public virtual string Title { get; set; } = "模块";
    public Panel HeaderPanel { get; } = new() { Dock = DockStyle.Top, Height = 45 };
    public Panel ContentPanel { get; } = new() { Dock = DockStyle.Fill };
    private readonly HeaderPartControl header = new() { Dock = DockStyle.Fill };

    public event EventHandler? Started;
    public event EventHandler? Stopped;
    public event EventHandler? Resetted;

    public BaseControl() {
        HeaderPanel.Controls.Add(header);
        // The panel that fills goes in first, so the docking lays out the header before it.
        Controls.Add(ContentPanel);
        Controls.Add(HeaderPanel);
        header.Title = Title;
    }

    public void ChangeStatus(ControlStatus status) {
        header.Title = Title;
        header.IsRunning = status == ControlStatus.Started;
        (status == ControlStatus.Started ? Started : Stopped)?.Invoke(this, EventArgs.Empty);
    }

    public void Reset() => Resetted?.Invoke(this, EventArgs.Empty);
}
