/*
 * Declares the option-free "support" verb, which Main answers with a fixed message and exit code
 * 2.
 */
using CommandLine;

namespace torneTec.Veos.Applications.VeosConsole
{
  [Verb("support", HelpText = "Retrieve support information")]
  internal class SupportOptions
  {
  }
}
