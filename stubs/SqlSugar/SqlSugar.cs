// Stand-in for the ORM package SqlSugar, which the NuGet registry here does not serve. It holds
// only the members that the station's code calls and hands the work to SQLite through
// Microsoft.Data.Sqlite: rows map to properties by column name, a table is named like its class.
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

using Microsoft.Data.Sqlite;

namespace SqlSugar;

public enum OrderByType { Asc, Desc }

public class SugarParameter(string name, object? value) {
    public string ParameterName { get; } = name;
    public object? Value { get; } = value;
}

public class ConnectionConfig {
    public string ConnectionString { get; set; } = string.Empty;
}

/// <summary>Marks the primary key; an identity column is left to the database on insert.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class SugarColumn : Attribute {
    public bool IsPrimaryKey { get; set; }
    public bool IsIdentity { get; set; }
}

public class SqlSugarClient(ConnectionConfig config) {
    public AdoProvider Ado { get; } = new(config.ConnectionString);

    public Command<T> Insertable<T>(T entity) where T : class, new() {
        var columns = Columns<T>().Where(p => p.GetCustomAttribute<SugarColumn>()?.IsIdentity != true).ToList();
        var sql = $"INSERT INTO \"{typeof(T).Name}\" ({string.Join(", ", columns.Select(p => $"\"{p.Name}\""))}) " +
                  $"VALUES ({string.Join(", ", columns.Select(p => "@" + p.Name))})";
        return new Command<T>(Ado, sql, columns, entity);
    }

    /// <summary>Updates the row with the entity's primary key.</summary>
    public Command<T> Updateable<T>(T entity) where T : class, new() {
        var columns = Columns<T>();
        var keys = columns.Where(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true).ToList();
        var sql = $"UPDATE \"{typeof(T).Name}\" SET {string.Join(", ", columns.Except(keys).Select(p => $"\"{p.Name}\" = @{p.Name}"))} " +
                  $"WHERE {string.Join(" AND ", keys.Select(p => $"\"{p.Name}\" = @{p.Name}"))}";
        return new Command<T>(Ado, sql, columns, entity);
    }

    /// <summary>Reads the whole table; Where and OrderBy then work on the objects.</summary>
    public Queryable<T> Queryable<T>() where T : class, new() => new(Ado.SqlQuery<T>($"SELECT * FROM \"{typeof(T).Name}\"", []));

    internal static List<PropertyInfo> Columns<T>() =>
        typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToList();
}

public class Command<T>(AdoProvider ado, string sql, List<PropertyInfo> columns, T entity) {
    // Runs at once; a failure comes back in the task, as from a real asynchronous command.
    public async Task<int> ExecuteCommandAsync() =>
        ado.ExecuteCommand(sql, columns.Select(p => new SugarParameter("@" + p.Name, p.GetValue(entity))).ToArray());
}

public class Queryable<T>(IEnumerable<T> rows) {
    public Queryable<T> Where(Expression<Func<T, bool>> expression) => new(rows.Where(expression.Compile()));

    public Queryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc) {
        var key = expression.Compile();
        return new(type == OrderByType.Desc ? rows.OrderByDescending(key) : rows.OrderBy(key));
    }

    /// <summary>The first row, or null when none is left.</summary>
    public Task<T?> FirstAsync() => Task.FromResult<T?>(rows.FirstOrDefault());
}

public class AdoProvider(string connectionString) {
    public int ExecuteCommand(string sql, params SugarParameter[] parameters) {
        using var connection = Open(sql, parameters, out var command);
        return command.ExecuteNonQuery();
    }

    public List<T> SqlQuery<T>(string sql, List<SugarParameter> parameters) where T : new() {
        using var connection = Open(sql, parameters, out var command);
        using var reader = command.ExecuteReader();
        var properties = Enumerable.Range(0, reader.FieldCount)
            .Select(i => typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)).ToArray();
        var rows = new List<T>();
        while (reader.Read()) {
            var row = new T();
            for (var i = 0; i < reader.FieldCount; i++) {
                var property = properties[i];
                if (property is null || reader.IsDBNull(i)) continue;
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(row, Convert.ChangeType(reader.GetValue(i), type, CultureInfo.InvariantCulture));
            }
            rows.Add(row);
        }
        return rows;
    }

    private SqliteConnection Open(string sql, IEnumerable<SugarParameter> parameters, out SqliteCommand command) {
        var connection = new SqliteConnection(connectionString);
        connection.Open();
        command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var parameter in parameters)
            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
        return connection;
    }
}
