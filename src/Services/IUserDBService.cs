/*
 * Declares user database operations: sign-in, permission checks, page rights and settings,
 * organisation lists and role assignment. Most of them pass JSON as text in both directions.
 */
namespace FrameSDK.Services;

/// <summary>
/// 用户数据库服务
/// </summary>
public interface IUserDBService
{
    string DBType { get; }
    string ConnectionString { get; }
    Task<string?> GetPageInitAsync(string UserNo, string ServiceName);
    Task<string?> GetRightsAsync(string UserNo, string ServiceName);
    Task<int> SavePageSettingAsync(string UserNo, string ServiceName, string? setting);
    int CheckPermission(string userNo, string controllerName, string actionName);
    Task<HashSet<string>?> GetPageRightsAsync(string roleName, string pageName);
    void InitPermissActions();
    /// <summary>
    /// PGUserService returns 1 on success and 401 for a wrong password, leaving userNo and role
    /// empty, language set to en and data null.
    /// </summary>
    int Login(string json, string ip, string? proxy, out string userNo, out string userName, out string language, out string role, out string? data);
    Task<string?> GetUserLoginInfoAsync(string uno);
    Task<int> UpdateThemesAsync(string themes, string userNo);
    Task<string?> GetAllSystem();
    Task<string?> GetAllCompany();
    Task<string?> GetAllDepts();
    Task<string?> GetDeptsByCompany(string companyNo);
    Task<string?> GetMenusForRoles(string systemNo);
    Task<int?> UpdateUserRolesForUserInfo(string data);
    Task<int?> UpdateUserRolesForJobRoles(string data);
}
