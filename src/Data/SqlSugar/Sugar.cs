using SqlSugar;

namespace Data.SqlSugar
{
    /// <summary>
    /// One database connection: the station's local database is one Sugar, the welders' DCE
    /// database another.
    /// </summary>
    public class Sugar
    {
        private readonly SqlSugarClient _db;

        public Sugar(string connectionString)
        {
            _db = new SqlSugarClient(new ConnectionConfig { ConnectionString = connectionString });
        }

        public SqlSugarClient GetDb() => _db;

        public Task<int> InsertAsync<T>(T entity) where T : class, new()
        {
            return _db.Insertable(entity).ExecuteCommandAsync();
        }
    }
}
