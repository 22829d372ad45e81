using System.Collections.ObjectModel;

using Components;
using Core.BizServices;
using Data.SqlSugar;

// A window with one WeldControl showing the welds that DceService reads from the DCE database
// given as the first argument; the station's own database is station.db in the current folder.
var dcePath = args.Length > 0 ? args[0] : "dce.db";
var local = new Sugar("Data Source=station.db");
local.GetDb().Ado.ExecuteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "schema.sql")));
var dce = new DceService(local, new Sugar($"Data Source={dcePath}")) { ProductCode = "DEMO-001" };

var weld = new WeldControl();
weld.AddDisplays(
    ("current", new WeldControlDisplayConfig { Title = "焊接电流", Unit = "A", Width = 260, MaxValue = 600, MinValue = 400 }),
    ("time", new WeldControlDisplayConfig { Title = "焊接时间", Unit = "ms", Width = 260, MaxValue = 40, MinValue = 20 }),
    ("voltage", new WeldControlDisplayConfig { Title = "电弧电压", Unit = "V", Width = 260, MaxValue = 30, MinValue = 15 }),
    ("penetration", new WeldControlDisplayConfig { Title = "熔深", Unit = "mm", Width = 260, MaxValue = 2, MinValue = 0.5 }));
var currents = new ObservableCollection<double>();
weld.AddPlot("current", currents, new WeldControlPlotConfig { Title = "焊接电流", Label = "电流", YLabel = "A", XLabel = "Weld", MaxValue = 600, MinValue = 400 });
weld.OnOverLimit += (title, message) => Console.WriteLine(message);

var form = new Form { Text = "Weld station example", Size = new Size(1200, 800) };
form.Controls.Add(weld);
weld.Dock = DockStyle.Fill;
dce.OnDataReceived += (latest, welds) => form.BeginInvoke(new Action(() => {
    weld.SetDisplay("current", latest.ActualWeldCurrent1).SetDisplay("time", latest.ActualWeldTime)
        .SetDisplay("voltage", latest.MainArcVoltage1).SetDisplay("penetration", latest.Penetration);
    currents.Clear();
    foreach (var w in welds) currents.Add(w.ActualWeldCurrent1);
}));
form.Shown += async (sender, e) => {
    // A process of part DEMO-001 ends now: the first poll, at once, reads the welds stamped
    // within the next two minutes.
    await dce.StopAsync();
    await dce.StartAsync();
};
Application.Run(form);
