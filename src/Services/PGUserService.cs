/*
 * Serves user, permission and lookup data from PostgreSQL by calling database functions and
 * procedures with typed Npgsql parameters, mostly through PGDBHelp. Most calls also bind the
 * stored application number. Results are mostly JSON text built by the database and returned
 * unchanged, with DBNull mapped to null or a default. Procedures that report back write into
 * InputOutput parameters, which are read after the call. Permission checks reuse one lazily built
 * command whose first parameter is fixed and whose other three are overwritten on each call.
 */
using System.Text.Json;
using FrameSDK.Authorizes;
using FrameSDK.Help;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace FrameSDK.Services;

public class PGUserService : IUserDBService
{
    /// <summary>
    /// Every query opens its connection from this string.
    /// </summary>
    private readonly string _conn;
    /// <summary>
    /// Bound as the application parameter (app_no or sno) in every method except GetMenusForRoles
    /// and the four lookup queries, none of which use it.
    /// </summary>
    private readonly string _appNo;
    private NpgsqlCommand? _checkCMD;
    public string DBType => "PGSQL";
    public string ConnectionString => _conn;
    public PGUserService(string userDbConnection, string AppNo)
    {
        _conn = userDbConnection;
        _appNo = AppNo;
    }


    /// <summary>
    /// row_to_json turns the function's row into one JSON object, returned as text.
    /// </summary>
    public async Task<string?> GetPageInitAsync(string UserNo, string ServiceName)
    {
        const string cmdText = "select row_to_json(a) from public.i_page_rights(@app_no, @user_no, @menu_name) a";
        return (string?)await PGDBHelp.ExecuteScalarAsync(_conn, cmdText, [
            new NpgsqlParameter("app_no", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = _appNo },
            new NpgsqlParameter("user_no", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = UserNo },
            new NpgsqlParameter("menu_name", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = ServiceName }
        ]);

    }

    public async Task<string?> GetRightsAsync(string UserNo, string ServiceName)
    {
        const string cmdText = "select public.get_user_page_rights(@app_no, @user_no, @menu_name)";
        return (string?)await PGDBHelp.ExecuteScalarAsync(_conn, cmdText, [
            new NpgsqlParameter("app_no", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = _appNo },
            new NpgsqlParameter("user_no", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = UserNo },
            new NpgsqlParameter("menu_name", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = ServiceName }
        ]);
    }

    public async Task<int> SavePageSettingAsync(string UserNo, string ServiceName, string? setting)
    {
        // Parameters must follow the procedure's positional order: the user number first, then the
        // application number, then the name, then the setting. A null setting is sent as SQL NULL
        // through DBNull.
        return await PGDBHelp.ExecuteNonQueryAsync(_conn, "call public.s_page_setting(@uno, @sno, @nname, @st);", [
            new NpgsqlParameter("uno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = UserNo },
            new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = _appNo },
            new NpgsqlParameter("nname", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = ServiceName },
            new NpgsqlParameter("st", NpgsqlTypes.NpgsqlDbType.Jsonb) { Value = setting ?? (object)DBNull.Value }
        ]);
    }

    public NpgsqlCommand CheckCmd
    {
        get
        {
            // Built on first use, with sno fixed to the application number. The command has no
            // connection until CheckPermission assigns one.
            if (_checkCMD == null)
            {
                _checkCMD = new NpgsqlCommand("select public.check_user_permission(@sno, @uno, @cname, @aname)");
                _checkCMD.Parameters.Add("sno", NpgsqlTypes.NpgsqlDbType.Varchar).Value = _appNo;
                _checkCMD.Parameters.Add("uno", NpgsqlTypes.NpgsqlDbType.Varchar);
                _checkCMD.Parameters.Add("cname", NpgsqlTypes.NpgsqlDbType.Varchar);
                _checkCMD.Parameters.Add("aname", NpgsqlTypes.NpgsqlDbType.Varchar);
            }
            return _checkCMD;
        }
    }

    public int CheckPermission(string userNo, string controllerName, string actionName)
    {
        NpgsqlCommand cmd = CheckCmd;
        // Indexes 1 to 3 match the order of the Add calls in CheckCmd (uno, cname, aname), so
        // reordering those calls changes which value lands where.
        cmd.Parameters[1].Value = userNo;
        cmd.Parameters[2].Value = controllerName;
        cmd.Parameters[3].Value = actionName;
        // A new connection is opened per call, and using disposes it even if Open or the query
        // throws.
        using var conn = new NpgsqlConnection(_conn);
        cmd.Connection = conn;
        conn.Open();
        int rs = 0;
        try
        {
            // Any failure is printed and leaves rs at 0. That includes a NULL result, which fails
            // the unboxing cast. So 0 means both "denied by the function" and "error".
            rs = (int)cmd.ExecuteScalar();
        }
        catch (Exception ex)
        {
            Console.Write(ex);
        }
        conn.Close();
        return rs;
    }

    public async Task<HashSet<string>?> GetPageRightsAsync(string roleName, string pageName)
    {
        const string sql = "select public.get_pages_rights(@sno, @rno, @page)";
        var rs = await PGDBHelp.ExecuteScalarAsync(_conn, sql,
            new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = _appNo },
            new NpgsqlParameter("rno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = roleName },
            new NpgsqlParameter("page", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = pageName });
        // A text array result is copied into a set, so {"add","edit","add"} becomes two entries.
        // NULL gives null rather than an empty set.
        if (rs != null && rs != DBNull.Value)
            return [.. (string[])rs];
        else
            return null;
    }

    public void InitPermissActions()
    {
        const string sql = "select public.get_permiss_actions(@sno)";
        try
        {
            object? res = PGDBHelp.ExecuteScalar(_conn, sql, new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = _appNo });
            // The function's JSON maps names to string arrays: {"Users":["Add","Edit"]} becomes
            // one key with a two-element set. If anything throws, the exception is printed and
            // Init is not called.
            if (res != DBNull.Value)
                PermissActions.Init(JsonSerializer.Deserialize<IDictionary<string, HashSet<string>>>((string)res));
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }

    public int Login(string json, string ip, string? proxy, out string userNo, out string userName, out string language, out string role, out string? data)
    {
        // Every output parameter is InputOutput with a DBNull input, so the procedure receives
        // NULLs and the values it assigns are read back after the call.
        var rsPar = new NpgsqlParameter("rs", NpgsqlTypes.NpgsqlDbType.Integer)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };

        var unoPar = new NpgsqlParameter("uno", NpgsqlTypes.NpgsqlDbType.Varchar)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };

        var unamePar = new NpgsqlParameter("uname", NpgsqlTypes.NpgsqlDbType.Varchar)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };

        var lanPar = new NpgsqlParameter("lan", NpgsqlTypes.NpgsqlDbType.Varchar)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };

        var roleNamePar = new NpgsqlParameter("rname", NpgsqlTypes.NpgsqlDbType.Varchar)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };


        var dataPar = new NpgsqlParameter("rd", NpgsqlTypes.NpgsqlDbType.Json)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };

        // The order of these parameters must match the procedure's signature, because the call
        // passes them positionally.
        PGDBHelp.ExecuteNonQuery(_conn, "call public.user_login(@sno, @ldata, @ip, @uno, @uname, @lan, @rname, @rs, @rd);",
            new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = _appNo },
            new NpgsqlParameter("ldata", NpgsqlTypes.NpgsqlDbType.Jsonb) { Value = json },
            new NpgsqlParameter("ip", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = ip },
            unoPar,
            unamePar,
            lanPar,
            roleNamePar,
            rsPar,
            dataPar);
        // Fields the procedure leaves NULL fall back to defaults: result 0, userNo "", userName
        // null, language "en", role "" and data null.
        var rs = rsPar.Value == DBNull.Value ? 0 : (int)rsPar.Value;

        data = dataPar.Value == DBNull.Value ? null : (string?)dataPar.Value;
        userNo = unoPar.Value == DBNull.Value ? "" : (string)unoPar.Value;
        userName = unamePar.Value == DBNull.Value ? null! : (string)unamePar.Value;
        language = lanPar.Value == DBNull.Value ? "en" : (string)lanPar.Value;
        role = roleNamePar.Value == DBNull.Value ? "" : (string)roleNamePar.Value;
        return rs;

    }
    public async Task<string?> GetUserLoginInfoAsync(string uno)
    {
        const string sql = "select public.get_user_login(@sno, @uno, 0::smallint, false)";
        var rs = await PGDBHelp.ExecuteScalarAsync(_conn, sql,
            new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = _appNo },
            new NpgsqlParameter("uno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = uno });
        // DBNull becomes null, and any other value must be text.
        return rs == DBNull.Value ? null : (string)rs;

    }

    public async Task<int> UpdateThemesAsync(string themes, string userNo)
    {
        var rsPar = new NpgsqlParameter("rs", NpgsqlTypes.NpgsqlDbType.Integer)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };
        // This returns the rs output the procedure writes.
        await PGDBHelp.ExecuteNonQueryAsync(_conn, "call public.save_user_themes(@uno, @sno, @sdata, @rs);", [
            new NpgsqlParameter("uno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = userNo },
            new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = _appNo },
            new NpgsqlParameter("sdata", NpgsqlTypes.NpgsqlDbType.Jsonb) { Value = themes },
            rsPar
        ]);
        // The procedure must assign rs, because the unboxing cast fails on DBNull.
        return (int)rsPar.Value;
    }

    public async Task<string?> GetAllSystem()
    {
        // array_agg over zero rows yields NULL, so an empty table returns null rather than "[]".
        // Two systems give a JSON array of two objects ordered by systemName.
        const string cmd = "select array_to_json(array_agg(x)) from (select \"systemNo\", \"systemName\" from \"systemInfo\" order by \"systemName\" ) x";
        object? val = await PGDBHelp.ExecuteScalarAsync(_conn, cmd);
        return val == DBNull.Value ? null : (string?)val;
    }

    public async Task<string?> GetAllCompany()
    {
        const string cmd = "select array_to_json(array_agg(x)) from (select \"companyNo\", \"companyName\", \"fullName\" from company order by \"companyName\" ) x";
        object? val = await PGDBHelp.ExecuteScalarAsync(_conn, cmd);
        return val == DBNull.Value ? null : (string?)val;
    }
    public async Task<string?> GetAllDepts()
    {
        // Unlike the other lookups, departments come back in no defined order.
        const string cmd = "select array_to_json(array_agg(x)) from (select \"companyNo\", \"companyName\",\"deptNo\", \"deptName\" from department)x";
        object? val = await PGDBHelp.ExecuteScalarAsync(_conn, cmd);
        return val == DBNull.Value ? null : (string?)val;
    }

    public async Task<string?> GetDeptsByCompany(string companyNo)
    {
        const string cmd = "select array_to_json(array_agg(x)) from (select \"deptNo\", \"deptName\" from department where \"companyNo\"=@cno) x";
        object? val = await PGDBHelp.ExecuteScalarAsync(_conn, cmd, new NpgsqlParameter("cno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = companyNo });
        return val == DBNull.Value ? null : (string?)val;
    }

    /// <summary>
    /// Uses the supplied system number rather than the service's own application number.
    /// </summary>
    public async Task<string?> GetMenusForRoles(string systemNo) => (string?)await PGDBHelp.ExecuteScalarAsync(_conn, "select x from public.g_menu_rights(@sno) x", new NpgsqlParameter("sno", NpgsqlTypes.NpgsqlDbType.Varchar) { Value = systemNo });

    public async Task<int?> UpdateUserRolesForUserInfo(string data)
    {
        var param = new NpgsqlParameter("rs", NpgsqlTypes.NpgsqlDbType.Smallint)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };

        await PGDBHelp.ExecuteNonQueryAsync(_conn, "call public.save_user_roles(@sdata, @rs);", [
            new NpgsqlParameter("sdata", NpgsqlTypes.NpgsqlDbType.Jsonb) { Value = data },
            param
        ]);
        // The boxed output is a short, so it must be unboxed as short; casting straight to int
        // would throw InvalidCastException. The procedure must also assign rs.
        return (short)param.Value;

    }
    public async Task<int?> UpdateUserRolesForJobRoles(string data)
    {
        var param = new NpgsqlParameter("rs", NpgsqlTypes.NpgsqlDbType.Smallint)
        {
            Value = DBNull.Value,
            Direction = System.Data.ParameterDirection.InputOutput
        };

        await PGDBHelp.ExecuteNonQueryAsync(_conn, "call public.save_job_roles(@sdata, @rs);", [
            new NpgsqlParameter("sdata", NpgsqlTypes.NpgsqlDbType.Jsonb) { Value = data },
            param
        ]);
        // The output is unboxed as short for the same reason as in UpdateUserRolesForUserInfo.
        return (short)param.Value;

    }

}
