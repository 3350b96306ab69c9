/*
 * Checks PGUserService end to end against a live PostgreSQL and asserts the exact sample values,
 * so changing the sample rows, column names or row order breaks these tests. xUnit builds a new
 * instance per test, but the static PermissActions table stays shared across them.
 */
using System.Text.Json;
using FrameSDK.Authorizes;
using FrameSDK.Services;

namespace FrameSDK.Tests;

/// <summary>
/// Runs against the database that db/start.sh starts, on db/sample-data.sql; FRAMESDK_DB holds its
/// connection string. Each test changes only data that no other test reads.
/// </summary>
public class PGUserServiceTests
{
    /// <summary>
    /// The initializer throws when the variable is missing, which fails every test with that
    /// message; S1 sits where Program.cs passes the AppNo setting.
    /// </summary>
    private readonly PGUserService _service = new(Environment.GetEnvironmentVariable("FRAMESDK_DB")
        ?? throw new InvalidOperationException("FRAMESDK_DB is not set: run the README's test command"), "S1");

    /// <summary>
    /// A null result makes JsonDocument.Parse throw, so a missing record fails the test instead of
    /// being parsed.
    /// </summary>
    private static JsonElement Parse(string? json) => JsonDocument.Parse(json!).RootElement;

    [Fact]
    public void Login_GivesTheUserOrRefuses()
    {
        var rs = _service.Login("{\"userNo\":\"u1\",\"password\":\"ann-pass\"}", "127.0.0.1", null, out var userNo, out var userName, out var language, out var role, out var data);
        Assert.Equal((1, "u1", "Ann", "zh", "admin"), (rs, userNo, userName, language, role));
        Assert.Equal("dark", Parse(data).GetProperty("color").GetString());

        rs = _service.Login("{\"userNo\":\"u1\",\"password\":\"wrong\"}", "127.0.0.1", null, out userNo, out _, out language, out role, out data);
        // A refusal gives 401, blanks userNo and role, sets language to en and leaves data null.
        Assert.Equal((401, "", "en", "", (string?)null), (rs, userNo, language, role, data));
    }

    [Fact]
    public async Task GetUserLoginInfoAsync_GivesTheUserOrNull()
    {
        var info = Parse(await _service.GetUserLoginInfoAsync("u1"));
        Assert.Equal(("Ann", "zh", "admin"), (info.GetProperty("userName").GetString(), info.GetProperty("language").GetString(), info.GetProperty("roleName").GetString()));
        Assert.Null(await _service.GetUserLoginInfoAsync("nobody"));
    }

    [Fact]
    public async Task UpdateThemesAsync_StoresTheThemes()
    {
        Assert.Equal(1, await _service.UpdateThemesAsync("{\"color\":\"blue\"}", "u2"));
        Assert.Equal("blue", Parse(await _service.GetUserLoginInfoAsync("u2")).GetProperty("themes").GetProperty("color").GetString());
    }

    [Fact]
    public async Task OrganisationLists_ReadTheTables()
    {
        // Exact strings pin the property names, their order, the row order and the compact output.
        Assert.Equal("[{\"systemNo\":\"S1\",\"systemName\":\"Frame Admin\"},{\"systemNo\":\"S2\",\"systemName\":\"Frame Shop\"}]", await _service.GetAllSystem());
        Assert.Equal("[{\"companyNo\":\"C1\",\"companyName\":\"Acme\",\"fullName\":\"Acme Trading Ltd\"},{\"companyNo\":\"C2\",\"companyName\":\"Bolt\",\"fullName\":\"Bolt Works Inc\"}]", await _service.GetAllCompany());
        Assert.Equal(3, Parse(await _service.GetAllDepts()).GetArrayLength());
        Assert.Equal("[{\"deptNo\":\"D3\",\"deptName\":\"Design\"}]", await _service.GetDeptsByCompany("C2"));
        // A company without departments gives null, unlike GetRightsAsync, which answers [] when
        // there are no rights.
        Assert.Null(await _service.GetDeptsByCompany("C9"));
    }

    [Fact]
    public async Task GetPageInitAsync_GivesRightsAndSettingOrNull()
    {
        var page = Parse(await _service.GetPageInitAsync("u1", "users"));
        // Rights come back as a JSON array and setting as the page's stored object; a page the
        // user has no menu for gives null.
        Assert.Equal("[\"view\",\"edit\"]", page.GetProperty("rights").GetRawText());
        Assert.Equal(3, page.GetProperty("setting").GetProperty("cols").GetInt32());
        Assert.Null(await _service.GetPageInitAsync("u1", "nomenu"));
    }

    [Fact]
    public async Task GetRightsAsync_GivesTheRoleRightsOrEmpty()
    {
        Assert.Equal("[\"view\",\"edit\"]", await _service.GetRightsAsync("u1", "users"));
        Assert.Equal("[]", await _service.GetRightsAsync("u1", "orders"));
    }

    [Fact]
    public async Task SavePageSettingAsync_SavesAndClears()
    {
        await _service.SavePageSettingAsync("u1", "orders", "{\"sort\":\"date\"}");
        Assert.Equal("date", Parse(await _service.GetPageInitAsync("u1", "orders")).GetProperty("setting").GetProperty("sort").GetString());
        await _service.SavePageSettingAsync("u1", "orders", null);
        // Saving null clears the setting, which then reads back as JSON null while the property
        // stays present.
        Assert.Equal(JsonValueKind.Null, Parse(await _service.GetPageInitAsync("u1", "orders")).GetProperty("setting").ValueKind);
    }

    [Fact]
    public void CheckPermission_GrantsOnlyTheRoleRights()
    {
        // 1 grants and 0 refuses; the arguments are controller and action names, as PermissActions
        // keys them.
        Assert.Equal(1, _service.CheckPermission("u1", "User", "Save"));
        Assert.Equal(0, _service.CheckPermission("u1", "Order", "List"));
    }

    [Fact]
    public async Task GetPageRightsAsync_GivesTheSetOrNull()
    {
        Assert.Equal(new HashSet<string> { "view", "edit" }, await _service.GetPageRightsAsync("admin", "users"));
        // These rights are looked up by role rather than by user, and a page without rights gives
        // null instead of an empty set.
        Assert.Null(await _service.GetPageRightsAsync("admin", "orders"));
    }

    [Fact]
    public void InitPermissActions_FillsPermissActions()
    {
        _service.InitPermissActions();
        Assert.Equal(["Save"], PermissActions.Actions!["User"]);
        Assert.Equal(["List"], PermissActions.Actions["Order"]);
    }

    [Fact]
    public async Task GetMenusForRoles_ListsTheSystemMenus()
    {
        var menus = Parse(await _service.GetMenusForRoles("S1"));
        // The menus of system S1 come in the order orders, users, so menus[0] is orders.
        Assert.Equal(["orders", "users"], menus.EnumerateArray().Select(m => m.GetProperty("menuName").GetString()));
        Assert.Equal("[\"view\"]", menus[0].GetProperty("rights").GetRawText());
    }

    [Fact]
    public async Task UpdateUserRolesForUserInfo_ReplacesTheRolesOr404()
    {
        Assert.Equal(1, await _service.UpdateUserRolesForUserInfo("{\"userNo\":\"u2\",\"roles\":[{\"systemNo\":\"S1\",\"roleName\":\"clerk\"}]}"));
        Assert.Equal("clerk", BobsRole());
        // An unknown user number gives 404; the 1 above replaces u2's roles with clerk, which
        // BobsRole reads back.
        Assert.Equal(404, await _service.UpdateUserRolesForUserInfo("{\"userNo\":\"nobody\",\"roles\":[]}"));
    }

    [Fact]
    public async Task UpdateUserRolesForJobRoles_GivesTheJobHoldersTheRolesOr404()
    {
        // Job J2's holders get the roles, and only u2 is checked; the unknown job J9 gives 404.
        Assert.Equal(1, await _service.UpdateUserRolesForJobRoles("{\"jobNo\":\"J2\",\"roles\":[{\"systemNo\":\"S1\",\"roleName\":\"auditor\"}]}"));
        Assert.Equal("auditor", BobsRole());
        Assert.Equal(404, await _service.UpdateUserRolesForJobRoles("{\"jobNo\":\"J9\",\"roles\":[]}"));
    }

    private string BobsRole()
    {
        // Reads u2's role by signing in and ignores the return code, so a refused sign-in yields
        // an empty role and fails the comparison.
        _service.Login("{\"userNo\":\"u2\",\"password\":\"bob-pass\"}", "127.0.0.1", null, out _, out _, out _, out var role, out _);
        return role;
    }
}
