/*
 * Records a part leaving the line and coming back. AddUnloadRecord inserts a row stamped with the
 * unload time, and AddReUploadRecord later fills the reload time on the newest open row for the
 * same part code.
 */
using Core.Models;

using Data.SqlSugar;

using SqlSugar;

namespace Core.BizServices
{
    public class RepairService
    {
        private readonly Sugar _sugar;

        public RepairService(Sugar sugar)
        {
            this._sugar = sugar;
        }

        public async Task AddUnloadRecord(string serialNo)
        {
            await _sugar.GetDb().Insertable(new RepairRecord
            {
                SerialNo = serialNo,
                UnloadTime = DateTime.Now
            }).ExecuteCommandAsync();
        }

        public async Task AddReUploadRecord(string serialNo)
        {
            // 先查出最近的未关闭记录（ReloadTime 为空）
            var record = await _sugar.GetDb().Queryable<RepairRecord>()
                .Where(r => r.SerialNo == serialNo && r.ReloadTime == null)
                .OrderBy(r => r.UnloadTime, OrderByType.Desc)   // 取最近的一条
                .FirstAsync();

            // A reload with no open unload row throws and writes nothing. This includes a second
            // reload after the row is already closed.
            if (record == null)
            {
                throw new Exception($"未找到零件码 {serialNo} 的下件记录，无法添加重新上件时间");
            }

            record.ReloadTime = DateTime.Now;
            await _sugar.GetDb().Updateable(record).ExecuteCommandAsync();
        }


    }
}
