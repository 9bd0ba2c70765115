/*
 * Runs the built console as a child process through dotnet and checks its exit codes, its standard
 * output and error, the root warning, and how the sim verb forwards arguments to a veos-sim
 * program found on PATH. Every test goes through Run, which builds a fresh environment for each
 * child, so no test depends on another.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace torneTec.Veos.Applications.VeosConsole.Tests
{
  public class ProgramTests
  {
    private const string RootWarning = "Warning: This command should not be executed as root user.";

    /// <summary>
    /// Goes up five folders from the test output folder to a sibling stubs folder, which is put
    /// first on PATH so that its veos-sim is found before any other.
    /// </summary>
    private static readonly string Stubs =
      Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));

    // Runs the built console as user, with UID and SUDO_ removed unless a "NAME=value" sets them, path first on PATH.
    private static (int ExitCode, string Output, string Error) Run(string[] arguments, string path = null, string user = null, params string[] variables)
    {
      var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UserName = user };
      start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "VeosConsole.dll"));
      foreach (var argument in arguments)
      {
        start.ArgumentList.Add(argument);
      }

      // Clearing these keeps the test runner's own sudo session from reaching the child, so the
      // root check sees only what a test sets.
      foreach (var name in new[] { "UID", "SUDO_UID", "SUDO_GID", "SUDO_COMMAND", "SUDO_USER" })
      {
        start.Environment.Remove(name);
      }

      foreach (var variable in variables)
      {
        // Each entry must contain '='. Splitting at the first '=' only turns
        // "SUDO_COMMAND=/bin/sh" into the key SUDO_COMMAND and the value /bin/sh, and a value that
        // itself contains '=' stays whole.
        var parts = variable.Split('=', 2);
        start.Environment[parts[0]] = parts[1];
      }

      if (path != null)
      {
        start.Environment["PATH"] = path + Path.PathSeparator + start.Environment["PATH"];
      }

      using var process = Process.Start(start);
      // Reading standard error asynchronously while standard output is read to its end keeps
      // either pipe from filling up and stalling the child.
      var error = process.StandardError.ReadToEndAsync();
      var output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      return (process.ExitCode, output, error.Result);
    }

    [Fact]
    public void SupportPrintsTheResourceAndExitsTwo()
    {
      var result = Run(new[] { "support" });

      Assert.Equal(2, result.ExitCode);
      Assert.Equal("No support information is available.", result.Output.Trim());
    }

    [Fact]
    public void HelpAndParseErrorsExitOne()
    {
      var help = Run(new[] { "--help" });
      Assert.Equal(1, help.ExitCode);
      Assert.Contains("sim ", help.Error);
      Assert.Contains("support ", help.Error);

      var unknown = Run(new[] { "bogus" });
      Assert.Equal(1, unknown.ExitCode);
      Assert.Contains("bogus", unknown.Error);
    }

    /// <summary>
    /// Four cases: UID=0 alone warns, and all four SUDO_ variables warn; missing SUDO_USER, or no
    /// variables at all, gives no warning.
    /// </summary>
    [Theory]
    [InlineData(true, "UID=0")]
    [InlineData(true, "SUDO_UID=1000", "SUDO_GID=1000", "SUDO_COMMAND=/bin/sh", "SUDO_USER=user")]
    [InlineData(false, "SUDO_UID=1000", "SUDO_GID=1000", "SUDO_COMMAND=/bin/sh")]
    [InlineData(false)]
    public void RootWarningAppearsForRootOrAFullSudoSession(bool warned, params string[] variables)
    {
      // Run as nobody when the tests run as root, so that only the variables can make it root.
      var result = Run(new[] { "support" }, null, Environment.IsPrivilegedProcess ? "nobody" : null, variables);

      Assert.Equal(2, result.ExitCode);
      Assert.Equal(warned, result.Error.Contains(RootWarning));
    }

    [Fact]
    public void RootWarningAppearsForTheRootUserWithoutUid()
    {
      // With no variables set, the warning follows only whether the test process itself is
      // privileged.
      Assert.Equal(Environment.IsPrivilegedProcess, Run(new[] { "support" }).Error.Contains(RootWarning));
    }

    [Fact]
    public void SimPassesEveryArgumentIntactWithoutTheRootWarning()
    {
      // The empty argument, the embedded quotes, the spaces and the trailing backslashes would be
      // changed if the arguments were joined into one command line.
      var arguments = new[] { "sim", "start", "my model", "", "a\"b", "c d\\", "e\\", "f\\\"g h" };

      // UID=0 would cause the warning for other verbs, so this also shows that sim leaves it out.
      var result = Run(arguments, Stubs, null, "UID=0");

      Assert.Equal(0, result.ExitCode);
      Assert.Equal("[start]\n[my model]\n[]\n[a\"b]\n[c d\\]\n[e\\]\n[f\\\"g h]\n", result.Output);
      Assert.DoesNotContain(RootWarning, result.Error);
    }

    [Fact]
    public void SimReturnsTheExitCodeOfVeosSim()
    {
      // A throwaway veos-sim script that exits with 3. It needs the user execute bit before the
      // shell will run it.
      var folder = Directory.CreateTempSubdirectory().FullName;
      var program = Path.Combine(folder, "veos-sim");
      File.WriteAllText(program, "#!/bin/sh\nexit 3\n");
      File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

      Assert.Equal(3, Run(new[] { "sim" }, folder).ExitCode);
    }
  }
}
