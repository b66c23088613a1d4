/*
 * Mutable holder for user name, password and scope, with virtual properties that subclasses may
 * override.
 */
namespace Aras.Server.Core.Authentication;

public class BaseAuthenticateInfo
{
  public BaseAuthenticateInfo()
  {
  }

  /// <summary>
  /// Scope defaults to an empty string here but stays null through the parameterless constructor.
  /// </summary>
  public BaseAuthenticateInfo(string? userName, string? userPassword, string scope = "")
  {
    UserName = userName;
    UserPassword = userPassword;
    Scope = scope;
  }

  public virtual string? UserName { get; set; }

  public virtual string? UserPassword { get; set; }

  public virtual string? Scope { get; set; }
}
