/*
 * Pairs credentials with a set of mutable option flags in one action record.
 */
namespace Aras.Server.Core;
using Aras.Mediator;
using Aras.Server.Core.Authentication;

public sealed record AuthenticateAction(
  BaseAuthenticateInfo AuthenticateInfo,
  PerformAuthenticationOptions Options) : IAction;

/// <summary>
/// Mutable flag bag where every flag defaults to false; records holding it compare it by reference.
/// </summary>
public class PerformAuthenticationOptions
{
  public bool IgnorePasswordExpiring { get; set; }
  public bool IsValidateUserAction { get; set; }
  public bool IsChangeUserPasswordAction { get; set; }
  public bool SkipConsumeLicense { get; set; }
}
