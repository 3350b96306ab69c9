namespace FrameSDK.Services;

/// <summary>
/// 获取IServiceProvider
/// </summary>
public static class ServiceLocator
{
    /// <summary>
    /// IServiceProvider
    /// </summary>
    public static IServiceProvider? Instance { get; set; }

    /// <summary>
    /// Context type
    /// </summary>
    public static Type? ContextType { get; set; }
}
