using SqlSugar;

namespace Core.Models
{
    /// <summary>
    /// One removal of a part; ReloadTime stays null until the part is put back.
    /// </summary>
    public class RepairRecord
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public long Id { get; set; }
        public string SerialNo { get; set; } = string.Empty;
        public DateTime UnloadTime { get; set; }
        public DateTime? ReloadTime { get; set; }
    }
}
