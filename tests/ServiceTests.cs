using System.Collections.ObjectModel;
using System.Reflection;

using Core.BizServices;
using Core.Models;
using Data.SqlSugar;
using SqlSugar;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeldStation.Tests;

public class ServiceTests {
    private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    private Sugar Database(string file, string schema) {
        var sugar = new Sugar($"Data Source={Path.Combine(_folder, file)}");
        sugar.GetDb().Ado.ExecuteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, schema)));
        return sugar;
    }

    private static void AddWeld(Sugar dce, long id, DateTime time) =>
        dce.GetDb().Ado.ExecuteCommand("INSERT INTO Welds VALUES (@id, @time, 500, 30, 22, 1.5)",
            new SugarParameter("@id", id), new SugarParameter("@time", time.ToString("yyyy-MM-dd HH:mm:ss")));

    // The timer calls this every two minutes once the service is started.
    private static void Tick(DceService service) =>
        typeof(DceService).GetMethod("QueryDataAsync", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(service, [null]);

    private static List<T> Rows<T>(Sugar sugar) where T : new() => sugar.GetDb().Ado.SqlQuery<T>($"SELECT * FROM {typeof(T).Name}", []);

    [Fact]
    public async Task DceServiceStoresAndReportsTheNewestWeldAfterTheProcessEnd() {
        Sugar local = Database("local.db", "Data/schema.sql"), dce = Database("dce.db", "dce-welds.sql");
        var service = new DceService(local, dce) { ProductCode = "P-1" };
        var received = new List<(DceStudRecord Latest, ObservableCollection<DceStudRecord> All)>();
        service.OnDataReceived += (latest, all) => received.Add((latest, all));
        await service.StartAsync();
        await Task.Delay(500); // the timer's first tick, at start, finds nothing queued
        await service.StopAsync();
        service.ProductCode = "P-2"; // the next part is set before the queued process is read
        var now = DateTime.Now;
        AddWeld(dce, 1, now.AddHours(-1));
        AddWeld(dce, 2, now.AddSeconds(10));
        AddWeld(dce, 3, now.AddSeconds(20));
        AddWeld(dce, 4, now.AddMinutes(5));
        Tick(service);

        var stored = Assert.Single(Rows<DceStudRecord>(local));
        Assert.Equal((3L, "P-1", now.AddSeconds(20).ToString("s")), (stored.WeldID, stored.SerialNo, stored.Timew.ToString("s")));
        var (latest, all) = Assert.Single(received);
        Assert.Equal(3, latest.WeldID);
        Assert.Equal(new long[] { 2, 3 }, all.Select(w => w.WeldID));
    }

    [Fact]
    public async Task DceServiceSkipsAnEmptyQueueAnEmptyWindowAndAWeldAlreadyStoredAndOutlastsFailures() {
        Sugar local = Database("local.db", "Data/schema.sql"), dce = Database("dce.db", "dce-welds.sql");
        var service = new DceService(local, dce) { ProductCode = "P-2" };
        var received = 0;
        service.OnDataReceived += (latest, all) => received++;
        AddWeld(dce, 1, DateTime.Now.AddSeconds(-30));
        Tick(service);
        await service.StopAsync();
        Tick(service);
        Assert.Empty(Rows<DceStudRecord>(local));
        Assert.Equal(0, received);

        AddWeld(dce, 2, DateTime.Now.AddSeconds(30));
        await service.StopAsync();
        Tick(service);
        await service.StopAsync();
        Tick(service);
        Assert.Equal(2, Assert.Single(Rows<DceStudRecord>(local)).WeldID);
        Assert.Equal(1, received);

        // A failed query keeps the process queued for the next tick; a failed insert is logged.
        dce.GetDb().Ado.ExecuteCommand("ALTER TABLE Welds RENAME TO Offline");
        await service.StopAsync();
        Tick(service);
        dce.GetDb().Ado.ExecuteCommand("ALTER TABLE Offline RENAME TO Welds");
        AddWeld(dce, 3, DateTime.Now.AddSeconds(30));
        local.GetDb().Ado.ExecuteCommand("ALTER TABLE DceStudRecord RENAME TO Offline");
        var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", $"{DateTime.Now:yyyy-MM-dd}.log");
        var logged = File.ReadAllText(log).Length;
        Tick(service);
        Assert.Equal(2, received);
        Assert.Contains("插入DCE Link数据失败", File.ReadAllText(log).Substring(logged));
    }

    [Fact]
    public async Task RivetServiceStoresARowWithDefaults() {
        var local = Database("local.db", "Data/schema.sql");
        await new RivetService(local).AddRivetRecord("R-1");
        var row = Assert.Single(Rows<RivetRecord>(local));
        Assert.Equal(("R-1", 0d, 0d, "OK"), (row.SerialNo, row.Force, row.Offset, row.Quality));
    }

    [Fact]
    public async Task RepairServiceClosesTheNewestOpenRemovalOfThePart() {
        var local = Database("local.db", "Data/schema.sql");
        var repair = new RepairService(local);
        await repair.AddUnloadRecord("A");
        await Task.Delay(20);
        await repair.AddUnloadRecord("A");
        await repair.AddUnloadRecord("B");
        await repair.AddReUploadRecord("A");

        var rows = Rows<RepairRecord>(local);
        Assert.Equal(new[] { false, true, false }, rows.Select(r => r.ReloadTime.HasValue));
        Assert.Equal(new[] { "A", "A", "B" }, rows.Select(r => r.SerialNo));
        await Assert.ThrowsAsync<Exception>(() => repair.AddReUploadRecord("C"));
    }
}
