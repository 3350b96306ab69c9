/*
 * Executes FrameSDK results on a bare DefaultHttpContext with no server, then compares the status,
 * content type and body they write. This pins down the JSON shapes that controllers send.
 */
using System.Text.Json;
using FrameSDK.Results;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace FrameSDK.Tests;

public class ResultsTests
{
    /// <summary>
    /// Runs a result on a fresh context and reads back status, content type and body.
    /// </summary>
    private static async Task<(int Status, string? Type, string Body)> Run(IActionResult result)
    {
        var http = new DefaultHttpContext();
        // The default response body discards writes, so a MemoryStream is put in its place to
        // capture them.
        http.Response.Body = new MemoryStream();
        await result.ExecuteResultAsync(new ActionContext(http, new RouteData(), new()));
        // Rewind before reading, or the reader starts at the end and returns an empty body.
        http.Response.Body.Position = 0;
        return (http.Response.StatusCode, http.Response.ContentType, await new StreamReader(http.Response.Body).ReadToEndAsync());
    }

    [Fact]
    public async Task FrameJsonResult_WritesEachFormAsJson()
    {
        Assert.Equal((200, "application/json; charset=utf-8", "{\"data\":{\"a\":1}}"), await Run(new FrameJsonResult(200, new { a = 1 })));
        // The error forms are parsed rather than compared as text, so the check holds however the
        // quotes are escaped.
        var (status, _, body) = await Run(new FrameJsonResult(new Exception("relation \"x\" missing")));
        Assert.Equal((500, "relation \"x\" missing"), (status, JsonDocument.Parse(body).RootElement.GetProperty("msg").GetString()));
        (status, _, body) = await Run(new FrameJsonResult(400, "msg", "say \"no\""));
        Assert.Equal((400, "say \"no\""), (status, JsonDocument.Parse(body).RootElement.GetProperty("msg").GetString()));
        // A string given with a status is taken as object members: "a":1 is wrapped as
        // {"data":{"a":1}}.
        Assert.Equal((201, "application/json; charset=utf-8", "{\"data\":{\"a\":1}}"), await Run(new FrameJsonResult(201, "\"a\":1")));
        // With a key, a string goes in unquoted as raw JSON, while the cast to object picks the
        // overload that serialises.
        Assert.Equal((200, "application/json; charset=utf-8", "{\"n\":[1]}"), await Run(new FrameJsonResult("n", "[1]")));
        Assert.Equal((200, "application/json; charset=utf-8", "{\"n\":{\"b\":2}}"), await Run(new FrameJsonResult("n", (object)new { b = 2 })));
        Assert.Equal((404, "application/json; charset=utf-8", "{\"k\":[3]}"), await Run(new FrameJsonResult(404, "k", (object)new[] { 3 })));
        // A status alone writes no body but still sets the JSON content type.
        Assert.Equal((403, "application/json; charset=utf-8", ""), await Run(new FrameJsonResult(403)));
    }

    [Fact]
    public async Task FrameResult_WritesContentWithStatus()
    {
        Assert.Equal((202, "application/json; charset=utf-8", "[1]"), await Run(new FrameResult(202, "[1]")));
        Assert.Equal((200, "application/json; charset=utf-8", ""), await Run(new FrameResult()));
    }

    [Fact]
    public async Task IndexResult_SerialisesUnderLAndD()
    {
        // The first argument lands under d and the second under l, and l is written first.
        var (_, _, body) = await Run(new FrameJsonResult(new IndexResult(new { m = 1 }, new[] { "q" })));
        Assert.Equal("{\"l\":[\"q\"],\"d\":{\"m\":1}}", body);
    }

    [Fact]
    public async Task SaveResult_ToJsonResult_CoversItsFourBranches()
    {
        // A bare code becomes the status with an empty body, with 1 mapping to 200; when data is
        // given, it is written verbatim as the body.
        Assert.Equal((200, ""), Pick(await Run(new SaveResult(1).ToJsonResult())));
        Assert.Equal((404, ""), Pick(await Run(new SaveResult(404).ToJsonResult())));
        Assert.Equal((200, "{\"id\":5}"), Pick(await Run(new SaveResult(1, "{\"id\":5}").ToJsonResult())));
        Assert.Equal((409, "{\"e\":1}"), Pick(await Run(new SaveResult(409, "{\"e\":1}").ToJsonResult())));

        static (int, string) Pick((int Status, string? Type, string Body) r) => (r.Status, r.Body);
    }
}
