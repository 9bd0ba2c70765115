/*
 * Decides, on platforms other than Windows, whether the process runs as root, either directly or
 * through sudo, and only then invokes the caller's action. On Windows the action never runs.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace torneTec.Veos.Applications.VeosConsole
{
  internal sealed class SafeUserCheck
  {
    public void ExecuteIfRoot(Action actionToExecute)
    {
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == false)
      {
        // Either test is enough. The sudo test only checks that all four variables exist, not what
        // they hold.
        if (CurrentUserIsRoot() || CurrentUserIsSubstitutedRoot())
        {
          actionToExecute?.Invoke();
        }
      }
    }

    private static bool CurrentUserIsRoot()
    {
      // A process running as root, or an exact, non-blank UID of "0"; shells seldom export UID.
      return Environment.IsPrivilegedProcess || CompareEnvironmentVariable("UID", "0");
    }

    private static bool CurrentUserIsSubstitutedRoot()
    {
      return HasAllEnvironmentVariables("SUDO_UID", "SUDO_GID", "SUDO_COMMAND", "SUDO_USER");
    }

    private static bool CompareEnvironmentVariable(string name, string value)
    {
      var currentValue = Environment.GetEnvironmentVariable(name);

      // Unset or whitespace-only values give false before any comparison is made.
      return (string.IsNullOrWhiteSpace(currentValue) == false) && StringComparer.InvariantCulture.Equals(value, currentValue);
    }

    private static bool HasAllEnvironmentVariables(params string[] variables)
    {
      // No names to check means false, rather than the true that All would return for an empty
      // array.
      if ((variables == null) || (variables.Length == 0))
      {
        return false;
      }

      var environmentVariables = Environment.GetEnvironmentVariables();

      return variables.All(item => environmentVariables.Contains(item));
    }
  }
}
