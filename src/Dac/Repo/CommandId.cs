namespace Taldavia.Dac.Repo
{
  /// <summary>
  /// Member names are the keys RepoDataSource uses, so renaming a member changes its lookup key.
  /// </summary>
  public enum CommandId
  {
    #region Taldavia01001 UserService
    /// <summary>
    /// Taldavia01001 Taldavia01001_GetUserInfo
    /// </summary>
    Taldavia01001_GetUserInfo,
    /// <summary>
    /// Taldavia01001 User Menu
    /// </summary>
    Taldavia01001_GetUserMenuList,
    #endregion Taldavia01001 UserService
  }

}
