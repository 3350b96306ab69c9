/*
 * Runs one PostgreSQL command per call, in async and blocking forms that differ only in how they
 * wait. Each call opens a fresh connection from the given string, binds the caller's parameters to
 * a new command through CreateCommand, executes it, and disposes the command and then the
 * connection on return. Nothing is shared between calls, and no transaction spans two of them.
 */
using Npgsql;

namespace FrameSDK.Help;

/// <summary>
/// PostgreSQL 命令执行; each call opens and closes its own connection
/// </summary>
public static class PGDBHelp
{
    public static async Task<object?> ExecuteScalarAsync(string connectionString, string sql, params NpgsqlParameter[] parameters)
    {
        await using var conn = new NpgsqlConnection(connectionString);
        await conn.OpenAsync();
        await using var cmd = CreateCommand(conn, sql, parameters);
        // Gives the first column of the first row, null when the query returns no rows, or
        // DBNull.Value when that cell is SQL NULL.
        return await cmd.ExecuteScalarAsync();
    }

    public static object? ExecuteScalar(string connectionString, string sql, params NpgsqlParameter[] parameters)
    {
        using var conn = new NpgsqlConnection(connectionString);
        conn.Open();
        using var cmd = CreateCommand(conn, sql, parameters);
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// Output parameters come back filled from the row that a CALL returns.
    /// </summary>
    public static async Task<int> ExecuteNonQueryAsync(string connectionString, string sql, params NpgsqlParameter[] parameters)
    {
        await using var conn = new NpgsqlConnection(connectionString);
        await conn.OpenAsync();
        await using var cmd = CreateCommand(conn, sql, parameters);
        return await cmd.ExecuteNonQueryAsync();
    }

    public static int ExecuteNonQuery(string connectionString, string sql, params NpgsqlParameter[] parameters)
    {
        using var conn = new NpgsqlConnection(connectionString);
        conn.Open();
        using var cmd = CreateCommand(conn, sql, parameters);
        return cmd.ExecuteNonQuery();
    }

    private static NpgsqlCommand CreateCommand(NpgsqlConnection conn, string sql, NpgsqlParameter[] parameters)
    {
        var cmd = new NpgsqlCommand(sql, conn);
        // Parameters are added in the order given, and an empty array leaves the command without
        // any.
        cmd.Parameters.AddRange(parameters);
        return cmd;
    }
}
