/*
 * Writes one rivet result row per call for a part code. Force and offset default to zero and
 * quality defaults to "OK" when the caller leaves them out.
 */
using Core.Models;

using Data.SqlSugar;

namespace Core.BizServices
{
    public class RivetService
    {
        private readonly Sugar _sugar;

        public RivetService(Sugar sugar)
        {
            this._sugar = sugar;
        }

        public async Task AddRivetRecord(string serialNo, double force = 0.0, double offset = 0.0, string? quality = "OK")
        {

            await _sugar.GetDb().Insertable(new RivetRecord
            {
                SerialNo = serialNo,
                Quality = quality,
                Force = force,
                Offset = offset
            }).ExecuteCommandAsync();

        }

    }
}
