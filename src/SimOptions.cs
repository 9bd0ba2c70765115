/*
 * Declares the "sim" verb so that it appears in help text. It carries no options of its own.
 */
using CommandLine;

namespace torneTec.Veos.Applications.VeosConsole
{
  [Verb("sim", HelpText = "Control VEOS Simulator")]
  internal class SimOptions
  {
  }
}
