/*
 * Runs small diagnostic scripts made of semicolon-separated commands, each starting with a keyword
 * from a fixed table and followed by parameters. Parameters may contain %name% variables that hold
 * literal values or another command's result. RunScript removes comment lines, splits the script,
 * and feeds each piece to a new ScriptStack, which owns the variables and the shared output buffer
 * for that run. Commands report through the stack's OutputLine, and those lines are returned
 * between "Running script" and "Done". Variables never carry over between runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BiblePlus.Properties;
using BiblePlus.Views.Windows.Diagnostics;
using Color = System.Windows.Media.Color;
using JetBrains.Annotations;

namespace BiblePlus.Utils
{
	public class DebugScriptRunner
	{
		/// <summary>
		/// Keys are lower case because IsCommandString lower-cases the first word before looking it
		/// up.
		/// </summary>
		private readonly
			Dictionary<string, BaseCommand> _commands = new Dictionary<string, BaseCommand>();

		public DebugScriptRunner()
		{
			_commands.Add("reset", new ResetManagedData());
			_commands.Add("set", new SetVariableCommand());
			_commands.Add("get_storage", new GetStorageLocation());
			_commands.Add("open_location", new OpenLocation());
			_commands.Add("test_login", new TestLogin());
		}

		public string RunScript(string script)
		{
			if(string.IsNullOrWhiteSpace(script))
				return "No commands to execute";

			var output = new StringBuilder();
			output.AppendLine("Running script");
			var stack = new ScriptStack(_commands, output);
			// This removes each line whose first non-blank characters are //, together with its
			// line break. A comment on the last line with no newline after it stays in the script.
			script = _commentedLines.Replace(script, "");
			// Every ';' splits the script, so a semicolon cannot appear inside a parameter or
			// value.
			foreach(string commandString in script.Split(';'))
			{
				// The returned string is discarded here, so only OutputLine text reaches the
				// result; for example, "Unknown command" replies are never written.
				stack.HandleCommandString(commandString);
			}
			output.Append("Done");
			return output.ToString();
		}

		private static readonly Regex _commentedLines = new Regex(@"^\s*//.*?\r?\n", RegexOptions.Multiline);

		private class ScriptStack
		{
			private readonly Dictionary<string, BaseCommand> _commandSet;
			private readonly StringBuilder _output;
			private const string VARIABLE_GROUP = "Variable";
			private static readonly Regex _variable = new Regex(string.Format(@"%(?<{0}>[\w_]*)%", VARIABLE_GROUP));
			private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();
			public ScriptStack([NotNull] Dictionary<string, BaseCommand> commandSet, [CanBeNull] StringBuilder output)
			{
				if(commandSet == null)
					throw new ArgumentNullException(nameof(commandSet));

				_commandSet = commandSet;
				_output = output;
			}

			public void SetVariable([NotNull] string name, string value)
			{
				if(name == null)
					throw new ArgumentNullException(nameof(name));

				_variables[name] = value;
			}

			/// <summary>
			/// Known names are replaced and unknown ones are left as typed. With book=gen,
			/// "C:\%book%\%x%" becomes "C:\gen\%x%". Null or blank input gives an empty string.
			/// </summary>
			public string ReplaceVariables([CanBeNull] string commandString)
			{
				if(string.IsNullOrWhiteSpace(commandString))
					return "";

				var result = _variable.Replace(commandString,
					match =>
					{
						string name = match.Groups[VARIABLE_GROUP].Value;
						if(_variables.TryGetValue(name, out string variable))
							return variable;

						return match.Value;
					});
				return result;
			}

			public void OutputLine(string message) { _output?.AppendLine(message); }

			public string HandleCommandString(string commandString)
			{
				if(string.IsNullOrWhiteSpace(commandString))
					return "";

				if(IsCommandString(commandString, out BaseCommand command, out string commandParameters))
				{
					// The command's own return value is passed back, and SetVariableCommand can
					// store it as a variable value.
					return command.RunCommand(commandParameters, this);
				}

				return "Unknown command: " + commandString;
			}

			public bool IsCommandString(string commandString, out BaseCommand command, out string commandParameters)
			{
				command = null;
				commandParameters = null;
				// Splitting on single spaces means the keyword ends at the first space. Rejoining
				// keeps extra spaces, so "set  %a%=1" gives the parameters " %a%=1".
				var commandSplits = commandString.Trim().Split(' ');
				string key = commandSplits.First().ToLowerInvariant();
				if(string.IsNullOrWhiteSpace(key))
					return false;

				if(_commandSet.TryGetValue(key, out command))
				{
					commandParameters = string.Join(" ", commandSplits.Skip(1));
					return true;
				}

				return false;
			}
		}

		private abstract class BaseCommand
		{
			public abstract string RunCommand(string commandParameters, ScriptStack stack);

			[NotNull]
			protected static IEnumerable<string> GetManagedDataPath([NotNull] string managedDataSection)
			{
				return new string[0];
			}
		}

		private class ResetManagedData : BaseCommand
		{
			public override string RunCommand(string commandParameters, ScriptStack stack)
			{
				// Parameters are expanded, lower-cased and split on spaces and commas. Each name
				// maps through GetManagedDataPath to directories, which are deleted recursively if
				// they exist, and the summary line echoes the expanded text.
				commandParameters = stack.ReplaceVariables(commandParameters);
				if(string.IsNullOrWhiteSpace(commandParameters))
				{
					stack.OutputLine("No locations specified");
				}
				else
				{
					foreach(string path in commandParameters.ToLowerInvariant()
						.Split(' ', ',')
						.SelectMany(GetManagedDataPath))
					{
						if(Directory.Exists(path))
							Directory.Delete(path, true);
					}

					stack.OutputLine("Reset " + commandParameters);
				}
				return null;
			}
		}

		private class SetVariableCommand : BaseCommand
		{
			public override string RunCommand(string commandParameters, ScriptStack stack)
			{
				if(string.IsNullOrWhiteSpace(commandParameters))
				{
					return "No variable setter specified";
				}

				// Exactly one '=' is allowed, so a value containing '=' is rejected.
				var variableSetter = commandParameters.Split('=');
				if(variableSetter.Length != 2)
				{
					return "Invalid variable setter. Must be in the form %VARIABLE%=value";
				}

				// "%book%=gen" stores "gen" under "book". The name is taken literally, while the
				// value is variable-expanded.
				string variableName = variableSetter[0].Trim('%').Trim();
				string variableValue = stack.ReplaceVariables(variableSetter[1]).Trim();

				BaseCommand command;
				string parameters;
				// If the expanded value starts with a command keyword, that command runs and its
				// return value is stored instead. "%dir%=get_storage" stores "", and commands that
				// return null store null.
				if(stack.IsCommandString(variableValue, out command, out parameters))
				{
					variableValue = stack.HandleCommandString(variableValue);
				}

				variableValue = variableValue?.Trim();
				stack.SetVariable(variableName, variableValue);
				return null;
			}
		}

		private class GetStorageLocation : BaseCommand
		{
			public override string RunCommand(string commandParameters, ScriptStack stack)
			{
				return "";
			}
		}

		private class OpenLocation : BaseCommand
		{
			public override string RunCommand(string commandParameters, ScriptStack stack)
			{
				commandParameters = stack.ReplaceVariables(commandParameters);
				if(string.IsNullOrWhiteSpace(commandParameters))
				{
					stack.OutputLine("No location specified to open");
				}
				else
				{
					try
					{
						// The string goes to the shell, so a folder, file or URL opens in its
						// default handler. A failure becomes an output line and does not stop the
						// script.
						Process.Start(commandParameters);
						stack.OutputLine("Opening " + commandParameters);
					}
					catch(Exception)
					{
						stack.OutputLine("Could not open location " + commandParameters);
					}
				}
				return null;
			}
		}

		private class TestLogin : BaseCommand
		{
			public override string RunCommand(string commandParameters, ScriptStack stack)
			{
				// The window gets its own STA thread, as WPF windows require, and ShowDialog runs
				// a message loop there. The command returns at once without waiting for the window
				// to close.
				var thread = new Thread(() =>
				{
					var testWindow = new NetworkDiagnosticsWindow();
					testWindow.ShowDialog();
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				return null;
			}
		}
	}
}
