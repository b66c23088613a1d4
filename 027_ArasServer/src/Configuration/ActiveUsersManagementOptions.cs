using System;

namespace Aras.Server.Configuration
{
  internal class ActiveUsersManagementOptions
  {
    /// <summary>
    /// Time interval between startings of cleanup process.
    /// </summary>
    public TimeSpan CleanupInterval { get; set; } = TimeSpan.FromMinutes(5);
  }
}
