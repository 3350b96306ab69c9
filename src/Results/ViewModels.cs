/*
 * Turns controller output into MVC action results that write JSON text to the response.
 * FrameJsonResult builds its whole body string in the constructor: a raw string, a serialized
 * object, or a one-member wrapper under "data", "msg" or a given key. ExecuteResultAsync then sets
 * the content type, an optional status and the UTF-8 bytes. FrameResult does the same with a
 * settable Content, and SaveResult turns a code plus optional text into a FrameJsonResult.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace FrameSDK.Results;

/// <summary>
/// json,content 返回客户端
/// </summary>
public class FrameJsonResult : ActionResult, Microsoft.AspNetCore.Mvc.Infrastructure.IStatusCodeActionResult
{
    /// <summary>
    /// Built once per type, and its string form is "application/json; charset=utf-8".
    /// </summary>
    private static readonly string DefaultContentType = new Microsoft.Net.Http.Headers.MediaTypeHeaderValue(System.Net.Mime.MediaTypeNames.Application.Json)
    {
        Encoding = System.Text.Encoding.UTF8
    }.ToString();


    /// <summary>
    /// Stays null when a constructor sets only a status, and then no body is written.
    /// </summary>
    private string? _value;
    public FrameJsonResult(int rs)
    {
        StatusCode = rs;
    }

    /// <summary>
    /// A string argument binds here rather than to the object overload, so the text becomes the
    /// body unserialized and must already be JSON.
    /// </summary>
    public FrameJsonResult(string value)
    {
        _value = value;
    }
    /// <summary>
    /// 错误信息
    /// </summary>
    public FrameJsonResult(Exception ex)
    {
        StatusCode = 500;
        // Serializing the message escapes quotes, so the message He said "no" gives {"msg":"He
        // said \"no\""}.
        _value = "{\"msg\":" + JsonSerializer.Serialize(ex.Message) + "}";
    }
    /// <summary>
    /// 对象序列成json
    /// </summary>
    public FrameJsonResult(object value) => _value = JsonSerializer.Serialize(value);

    public FrameJsonResult(int rs, string value)
    {
        StatusCode = rs;
        // The value is placed between braces as raw member text, so rs 200 with value "\"id\":5"
        // gives {"data":{"id":5}}.
        _value = "{\"data\":{" + value + "}}";
    }
    public FrameJsonResult(int rs, object value)
    {
        StatusCode = rs;
        // value.GetType() throws NullReferenceException when value is null.
        _value = "{\"data\":" + JsonSerializer.Serialize(value, value.GetType()) + "}";
    }
    public FrameJsonResult(string key, object value)
    {
        // The key goes in verbatim and the value is serialized, so key "list" with [1,2] gives
        // {"list":[1,2]}.
        _value = $"{{\"{key}\":" + JsonSerializer.Serialize(value, value.GetType()) + "}";
    }
    public FrameJsonResult(string key, string value)
    {
        // Unlike the overload above, the value text is inserted raw and must already be valid
        // JSON.
        _value = $"{{\"{key}\":" + value + "}";
    }

    /// <summary>
    /// 配置响应状态
    /// <param name="code">状态码</param>
    /// <param name="key">文本内容属性</param>
    /// <param name="value">content</param>
    /// </summary>
    public FrameJsonResult(int code, string key, string value)
    {
        StatusCode = code;
        // Here the value is serialised as an escaped JSON string. For example,
        // key "msg" with value "ok" gives {"msg":"ok"}.
        _value = $"{{\"{key}\":" + JsonSerializer.Serialize(value) + "}";
    }
    public FrameJsonResult(int code, string key, object value)
    {
        StatusCode = code;
        _value = $"{{\"{key}\":" + JsonSerializer.Serialize(value, value.GetType()) + "}";
    }
    /// <summary>
    /// When null, ExecuteResultAsync leaves the response status as it already is.
    /// </summary>
    public int? StatusCode { get; set; }

    /// <summary>
    /// 返回渲染
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public override async Task ExecuteResultAsync(ActionContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        HttpResponse response = context.HttpContext.Response;
        // Headers are set before any body bytes are written.
        response.ContentType = DefaultContentType;
        if (StatusCode != null)
        {
            response.StatusCode = (int)StatusCode;
        }
        if (!string.IsNullOrEmpty(_value))
        {
            await response.Body.WriteAsync(System.Text.Encoding.UTF8.GetBytes(_value));
        }
    }
}

/// <summary>
/// Has the same write path as FrameJsonResult, but the body can be set or replaced later through
/// Content.
/// </summary>
public class FrameResult : ActionResult, Microsoft.AspNetCore.Mvc.Infrastructure.IStatusCodeActionResult
{
    private static readonly string DefaultContentType = new Microsoft.Net.Http.Headers.MediaTypeHeaderValue(System.Net.Mime.MediaTypeNames.Application.Json)
    {
        Encoding = System.Text.Encoding.UTF8
    }.ToString();

    public FrameResult()
    {
        // The parameterless form sets status 200.
        StatusCode = 200;
    }
    public FrameResult(int rs)
    {
        StatusCode = rs;
    }
    public FrameResult(int rs, string data)
    {
        StatusCode = rs;
        _value = data;
    }
    private string? _value;
    public string? Content
    {
        get => _value;
        set { _value = value; }
    }
    public int? StatusCode { get; set; }

    public override async Task ExecuteResultAsync(ActionContext context)
    {

        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        HttpResponse response = context.HttpContext.Response;
        response.ContentType = DefaultContentType;
        if (StatusCode != null)
        {
            response.StatusCode = (int)StatusCode;
        }
        if (!string.IsNullOrEmpty(_value))
        {
            await response.Body.WriteAsync(System.Text.Encoding.UTF8.GetBytes(_value));
        }
    }
}

public class IndexResult(object model, object queryData)
{
    /// <summary>
    /// 查询数据
    /// </summary>
    public object l { get; set; } = queryData;
    /// <summary>
    /// Model数据
    /// </summary>
    public object d { get; set; } = model;
}

/// <summary>
/// The parameterless constructor defaults Code to 200.
/// </summary>
public class SaveResult(int code)
{
    public SaveResult() : this(200)
    { }
    public SaveResult(int code, string data) : this(code)
    {
        Data = data;
    }
    public int Code { get; set; } = code;
    public string? Data { get; set; }

    /// <summary>
    /// Code 1 is treated as 200: Code 1 with Data "x" writes x with no explicit status, Code 404
    /// with null Data writes status 404 and no body, and Code 404 with Data "x" writes x with
    /// status 404.
    /// </summary>
    public IActionResult ToJsonResult() => Data == null ? new FrameJsonResult(Code == 1 ? 200 : Code) : Code == 1 ? new FrameJsonResult(Data) : new FrameJsonResult(Data) { StatusCode = Code };

}
