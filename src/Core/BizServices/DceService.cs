/*
 * Collects stud-weld results per finished process through a queue shared by two paths. StartAsync
 * notes the start time and arms a timer that fires at once and then every two minutes, while
 * StopAsync enqueues a process record with the current part code and end time. On each tick the
 * oldest queued record gives a two-minute window of weld rows to read. The record leaves the queue
 * only once that read succeeds. The last row of the window is written locally unless its WeldID
 * matches the previous pass, and OnDataReceived then receives it with all rows of the window.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

using Core.Models;

using Data.SqlSugar;

using Logger;

using SqlSugar;

namespace Core.BizServices
{
    /// <summary>
    /// Polls a stud-welding database on a timer and stores only the newest weld of each finished
    /// process, tagged with the part code of that process.
    /// </summary>
    public class DceService
    {
        /// <summary>
        /// Source of weld rows read on each tick; the local inserts go through _localSugar instead.
        /// </summary>
        private readonly Sugar _dceSugar;
        /// <summary>
        /// Set by StartAsync and copied into each process record that StopAsync enqueues.
        /// </summary>
        private DateTime _startTime;

        private DateTime _endTime;

        public ObservableCollection<DceStudRecord> Data
        {
            get => _data;
        }

        private ObservableCollection<DceStudRecord> _data;

        /// <summary>
        /// Last weld row stored locally; its WeldID is compared on the next pass so the same row is
        /// not inserted twice.
        /// </summary>
        private DceStudRecord _currentRecord;

        private bool _isRunning;

        public string ProductCode { get; set; }
        public string ProcessCode { get; set; }

        private System.Threading.Timer _queryTimer;
        private readonly Sugar _localSugar;
        /// <summary>
        /// StopAsync adds to this queue and the timer callback takes from it, so processes are
        /// handled in the order they ended, at most one per tick.
        /// </summary>
        private ConcurrentQueue<DceProcessRecord> dceQueue = new ConcurrentQueue<DceProcessRecord>();

        public DceStudRecord CurrentRecord;

        public event Action<DceStudRecord, ObservableCollection<DceStudRecord>> OnDataReceived;

        public DceService(Sugar localSugar, Sugar dceSugar)
        {
            _localSugar = localSugar;
            _dceSugar = dceSugar;
            _data = new ObservableCollection<DceStudRecord>();
            _isRunning = false;
            // The timer is built idle, so nothing is read until StartAsync arms it.
            InitQueryDataTimer();
        }

        public async Task StartAsync()
        {
            // Without this guard a second call would reset the start time and restart the timer
            // schedule.
            if (_isRunning)
            {
                Log.Debug("[DceService]螺柱焊服务已经在运行中");
                return;
            }

            Log.Debug("[DceService]螺柱焊服务启动");
            _isRunning = true;
            _startTime = DateTime.Now;

            // A due time of 0 runs the first tick right away; later ticks come every 120000 ms,
            // which is two minutes.
            _queryTimer.Change(0, 120000);
        }

        public async Task StopAsync()
        {
            _endTime = DateTime.Now;

            //添加一条数据记录
            var processData = new DceProcessRecord()
            {
                ProductCode = this.ProductCode,
                StartTime = _startTime,
                EndTime = DateTime.Now
            };
            // The timer callback uses this record's EndTime as the start of its query window.
            dceQueue.Enqueue(processData);
        }

        private void InitQueryDataTimer()
        {
            _queryTimer = new System.Threading.Timer(
                callback: QueryDataAsync,
                state: null,
                dueTime: System.Threading.Timeout.Infinite, // 永久不执行
                period: 120000 // 周期：2分钟
            );
        }

        private async void QueryDataAsync(object state)
        {
            //当队列没有待处理的记录时直接返回不执行
            if (dceQueue.Count==0) return;
            //当队列有记录时读取最早的记录，查询成功后才将其出队

            DceProcessRecord data;
            // If another thread emptied the queue after the count check, TryPeek fails and data
            // stays null, which the next check handles.
            dceQueue.TryPeek(out data);

            //判断这条记录是否为空
            if (data == null)
            {
                Log.Debug("[DceService]没有待处理的螺柱焊过程记录");
                return;
            }
            DateTime startTime = data.EndTime;
            // An EndTime of 10:00:00 gives a window from 10:00:00 to 10:02:00, with both ends
            // included by the >= and <= in the query.
            DateTime endTime = startTime.AddMinutes(2);
            //取到这条记录的开始结束时间以查询数据
            Log.Debug($"[DceService]开始查询数据{startTime} - {endTime}");
            string sql =
    @"SELECT WeldID, Timew, ActualWeldCurrent1, ActualWeldTime, MainArcVoltage1, Penetration
FROM Welds
WHERE Timew >= @StartTime
  AND Timew <= @EndTime";

            var parameters = new List<SugarParameter>
{
    new SugarParameter("@StartTime", startTime),
    new SugarParameter("@EndTime", endTime)
};

            List<DceStudRecord> datas;
            try
            {
                // A throw here returns before the dequeue, so the same process is tried again on
                // the next tick.
                datas = _dceSugar.GetDb().Ado.SqlQuery<DceStudRecord>(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Error("查询DCE Link数据失败", ex);
                return;
            }
            // The record is removed even when the window has no rows, so such a process ends with
            // nothing stored.
            dceQueue.TryDequeue(out _);
            Log.Debug($"[DceService]{startTime} - {endTime}查询到{datas.Count}条数据");
            // The old collection is emptied before it is replaced, so anyone still holding it sees
            // it empty after this tick.
            _data.Clear();
            if (datas == null || datas.Count == 0)
            {
                Log.Debug("没有匹配到新的螺柱焊数据，结束查询流程");
                return;
            }

            // 构建新的 ObservableCollection
            // A new collection replaces the old one rather than being filled in place; holders of
            // the earlier reference keep the old contents.
            _data = new ObservableCollection<DceStudRecord>(datas);

            // 处理最新记录：避免重复处理
            var latestRecord = datas.Last();
            // A matching WeldID means the last row here was already stored on an earlier pass, so
            // it is neither inserted nor raised again.
            if (_currentRecord != null && _currentRecord.WeldID == latestRecord.WeldID)
            {
                return;
            }

            _currentRecord = latestRecord;
            // SerialNo takes the part code captured when the process ended.
            latestRecord.SerialNo = data.ProductCode;
            try
            {
                // If the insert fails, the event still fires. _currentRecord already points at
                // this row, so the insert is not retried.
                await _localSugar.InsertAsync<DceStudRecord>(latestRecord);
            }
            catch (Exception ex)
            {
                Log.Error("插入DCE Link数据失败", ex);
            }

            try
            {
                OnDataReceived?.Invoke(latestRecord, _data);
            }
            catch (Exception ex)
            {
                Log.Error("调用DCE服务的 OnDataReceived 事件失败", ex);
            }

        }
    }
    public class DceProcessRecord
    {
        /// <summary>
        /// 零件码
        /// </summary>
        public string ProductCode { get; set; } = string.Empty;

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
    }
}
