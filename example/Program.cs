/*
 * Starts a web host around one shared PGUserService built from the UserDb connection string and
 * the AppNo setting, publishes the built provider through ServiceLocator, fills PermissActions,
 * then maps the controllers, such as UserController under /user.
 */
using System.Text.Json;
using FrameSDK.Results;
using FrameSDK.Services;
using Microsoft.AspNetCore.Mvc;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddSingleton<IUserDBService>(new PGUserService(builder.Configuration.GetConnectionString("UserDb")!, builder.Configuration["AppNo"]!));
var app = builder.Build();
// This must follow Build, since the provider only exists afterwards and the next line resolves the
// service through it.
ServiceLocator.Instance = app.Services;
ServiceLocator.Instance.GetRequiredService<IUserDBService>().InitPermissActions();
app.MapControllers();
app.Run();

/// <summary>
/// Sign-in, the systems list and themes, answered with FrameSDK's results
/// </summary>
[ApiController]
[Route("user")]
public class UserController(IUserDBService userDb) : ControllerBase
{
    [HttpPost("login")]
    public IActionResult Login([FromBody] JsonElement body)
    {
        var rs = userDb.Login(body.GetRawText(), HttpContext.Connection.RemoteIpAddress?.ToString() ?? "", null,
            out var userNo, out var userName, out var language, out var role, out _);
        // Only code 1 answers with the user; any other code, such as 401 for a wrong password, is
        // answered through SaveResult.
        return rs == 1 ? new FrameJsonResult(200, new { userNo, userName, language, role }) : new SaveResult(rs).ToJsonResult();
    }

    /// <summary>
    /// A null list still gives {"systems":[]}, because the text is inserted into the body unquoted.
    /// </summary>
    [HttpGet("systems")]
    public async Task<IActionResult> Systems() => new FrameJsonResult("systems", await userDb.GetAllSystem() ?? "[]");

    [HttpPost("themes")]
    public async Task<IActionResult> Themes(string userNo, [FromBody] JsonElement themes) =>
        new SaveResult(await userDb.UpdateThemesAsync(themes.GetRawText(), userNo)).ToJsonResult();
}
