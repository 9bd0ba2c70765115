/*
 * Acts as a front end for the simulator. A leading, exactly cased "sim" hands every later argument
 * to an external veos-sim process and returns that process's exit code. Any other input first
 * triggers a warning when run as root, then goes through verb parsing, where "support" prints a
 * fixed message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CommandLine;

namespace torneTec.Veos.Applications.VeosConsole
{
  internal static class Program
  {
    private static int Main(string[] args)
    {
      // This check runs before parsing, so options meant for veos-sim are never seen or rejected
      // by the parser.
      if (args.Length > 0 && string.Equals(args[0], "sim", StringComparison.Ordinal))
      {
        return StartVeosSim(args.Skip(1));
      }

      new SafeUserCheck().ExecuteIfRoot(() => Console.Error.WriteLine("Warning: This command should not be executed as root user."));

      // Exit codes are 2 after the support message, and 1 when parsing fails or help or version
      // output is requested.
      return Parser.Default.ParseArguments<SimOptions, SupportOptions>(args).MapResult(
        (SupportOptions options) =>
        {
          Console.WriteLine(Properties.Resources.Program_NoSupportInformation);
          return 2;
        },
        (errors) => 1);
    }

    private static int StartVeosSim(IEnumerable<string> arguments)
    {
      var process = new Process();

      process.StartInfo.FileName = "veos-sim";
      process.StartInfo.CreateNoWindow = false;
      // With shell execution off, the child writes to this same console, and WaitForExit can
      // report its real exit code.
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.Arguments = FormatArguments(arguments);
      process.Start();
      process.WaitForExit();

      return process.ExitCode;
    }

    private static string FormatArguments(IEnumerable<string> arguments)
    {
      var result = new StringBuilder();
      var firstRun = true;

      foreach (var argument in arguments)
      {
        if (firstRun)
        {
          firstRun = false;
        }
        else
        {
          result.Append(" ");
        }

        // Quoting follows the Windows argument-splitting rules: values that are empty or contain a
        // space, tab or quote are wrapped in quotes, so a"b becomes "a\"b".
        if (argument.Length == 0 || argument.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0)
        {
          // Backslashes before a quote are doubled and the quote is escaped, so a\"b yields
          // a\\\"b. Trailing backslashes are doubled so they cannot escape the closing quote.
          var escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
          escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");

          result.Append("\"");
          result.Append(escaped);
          result.Append("\"");
        }
        else
        {
          result.Append(argument);
        }
      }

      return result.ToString();
    }
  }
}
