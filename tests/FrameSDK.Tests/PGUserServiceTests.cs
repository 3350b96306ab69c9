using System.Text.Json;
using FrameSDK.Services;

namespace FrameSDK.Tests;

/// <summary>
/// Runs against the database that db/start.sh starts, on db/sample-data.sql; FRAMESDK_DB holds its
/// connection string. Only u2's data is changed, so u1's stays as loaded.
/// </summary>
public class PGUserServiceTests
{
    private readonly PGUserService _service = new(Environment.GetEnvironmentVariable("FRAMESDK_DB")
        ?? throw new InvalidOperationException("FRAMESDK_DB is not set: run the README's test command"), "S1");

    private static JsonElement Parse(string? json) => JsonDocument.Parse(json!).RootElement;

    [Fact]
    public void Login_GivesTheUserOrRefuses()
    {
        var rs = _service.Login("{\"userNo\":\"u1\",\"password\":\"ann-pass\"}", "127.0.0.1", null, out var userNo, out var userName, out var language, out var role, out var data);
        Assert.Equal((1, "u1", "Ann", "zh", "admin"), (rs, userNo, userName, language, role));
        Assert.Equal("dark", Parse(data).GetProperty("color").GetString());

        rs = _service.Login("{\"userNo\":\"u1\",\"password\":\"wrong\"}", "127.0.0.1", null, out userNo, out _, out language, out role, out data);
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
        Assert.Equal("[{\"systemNo\":\"S1\",\"systemName\":\"Frame Admin\"},{\"systemNo\":\"S2\",\"systemName\":\"Frame Shop\"}]", await _service.GetAllSystem());
        Assert.Equal("[{\"companyNo\":\"C1\",\"companyName\":\"Acme\",\"fullName\":\"Acme Trading Ltd\"},{\"companyNo\":\"C2\",\"companyName\":\"Bolt\",\"fullName\":\"Bolt Works Inc\"}]", await _service.GetAllCompany());
        Assert.Equal(3, Parse(await _service.GetAllDepts()).GetArrayLength());
        Assert.Equal("[{\"deptNo\":\"D3\",\"deptName\":\"Design\"}]", await _service.GetDeptsByCompany("C2"));
        Assert.Null(await _service.GetDeptsByCompany("C9"));
    }
}
