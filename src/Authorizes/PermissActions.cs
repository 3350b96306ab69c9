namespace FrameSDK.Authorizes;

/// <summary>
/// 需要权限检查的 action
/// </summary>
public static class PermissActions
{
    /// <summary>
    /// Controller name to the names of its actions that need a permission check
    /// </summary>
    public static IDictionary<string, HashSet<string>>? Actions { get; private set; }

    public static void Init(IDictionary<string, HashSet<string>>? actions) => Actions = actions;
}
