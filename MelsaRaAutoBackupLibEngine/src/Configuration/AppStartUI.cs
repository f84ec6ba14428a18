/*
 * Turns command-line switches into a Parameters object and prepares the arguments used when the
 * process is relaunched. ParseParameters tests each argument against the switches in a fixed
 * order, and the first branch that matches wins. An unknown argument or a bad /LANG: value makes
 * it return false, but later arguments are still applied. AddRestartArguments copies the list
 * filtered by RestartArguments into a ProcessStartInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MelsaRa.Shared.Lib.Base.Support;

namespace MelsaRa.AutoBackup.LibEngine.Configuration
{
	public class AppStartUI : AppStart
	{
        public const string PARAMETER_BACKGROUND = "/BACKGROUND";
        public const string PARAMETER_BACKUP = "/BACKUP";
		/// <summary>
		/// /SYNC:&lt;NAME&gt;
		/// </summary>
		public const string PARAMETER_SYNC = "/SYNC:";
		public const string PARAMETER_SYNCID = "/SYNCID:";
		public const string PARAMETER_SYNCALL = "/SYNCALL";
		/// <summary>
		/// Run defined backup and sync jobs in preview modus to determine count and size.
		/// </summary>
        public const string PARAMETER_PREVIEW = "/PREVIEW";
		/// <summary>
		/// Wizard for relocating additional application files and settings.
		/// </summary>
		public const string PARAMETER_RELOCATE = "/RELOCATE";
		/// <summary>
		/// The wizard has relocated to a new folder. Optional user notification.
		/// </summary>
		public const string PARAMETER_RELOCATED = "/RELOCATED:";
		public const string PARAMETER_UNINSTALL = "/UNINSTALL";

		public AppStartUI()
		{
		}

		/// <summary>
		/// Filled in place by ParseParameters and never reset, so parsing twice on one instance
		/// keeps the flags set by the first call.
		/// </summary>
		public Parameters Param { get; set; } = new Parameters();

		public bool ParseParameters (string[] args)
		{
			if (args == null)
			{
				throw new ArgumentNullException ("args");
			}

			bool success = true;

			if (args.Length >= 1)
			{
				foreach (string arg in args)
				{
					// The upper-cased copy is used only by the /LANG: test; every other branch
					// receives the original argument.
					string argumentValue = arg.ToUpperInvariant();
                    string resultValue = "";

                    if (BaseParameters.GetArgument(arg, PARAMETER_BACKGROUND))
					{
						Param.StartInBackground = true;
					}
					else if (BaseParameters.GetArgument(arg, PARAMETER_BACKUP))
					{
						Param.RunBackup = true;
					}
					else if (BaseParameters.GetArgument(arg, PARAMETER_SYNCALL))
					{
						Param.SyncAll = true;
					}
					else if (BaseParameters.GetArgument(arg, PARAMETER_PREVIEW))
					{
						Param.RunPreview = true;
					}
					else if ((arg.Length >= PARAMETER_SYNCID.Length) &&
						(BaseParameters.GetArgument(arg, PARAMETER_SYNCID, ref resultValue)))
					{
						// Only arguments at least as long as the /SYNCID: prefix reach this value
						// lookup; surrounding double quotes are stripped, so /SYNCID:"abc" yields
						// abc.
						Param.SyncId = resultValue.Trim('\"');
					}
					else if ((arg.Length >= PARAMETER_SYNC.Length) &&
						(BaseParameters.GetArgument(arg, PARAMETER_SYNC, ref resultValue)))
					{
						Param.SyncName = resultValue.Trim('\"');
					}
					else if ((arg.Length >= PARAMETER_RELOCATED.Length) &&
						(BaseParameters.GetArgument(arg, PARAMETER_RELOCATED, ref resultValue)))
					{
						// The value-carrying /RELOCATED: form is tried before the bare /RELOCATE
						// switch, which is a prefix of it.
						Param.RelocatedFrom = resultValue.Trim('"');
					}
					else if (BaseParameters.GetArgument(arg, PARAMETER_RELOCATE))
					{
						Param.Relocate = true;
					}
					else if (BaseParameters.GetArgument(arg, PARAMETER_UNINSTALL))
					{
						Param.Uninstall = true;
					}
					else if (argumentValue.IndexOf("/LANG:", StringComparison.InvariantCultureIgnoreCase) >= 0)
					{
						// Splits at every colon and keeps only the text between the first and
						// second one, so /LANG:DE gives de, and a value with further colons is cut
						// at the next colon.
						string[] data = arg.Split(new Char []{':'});
						Param.LangCode = (data.Length > 1) ? data[1].Trim('\"').ToLowerInvariant() : string.Empty;

                        // An empty or unrecognised code fails the parse, yet LangCode still holds
                        // the rejected value.
                        if (string.IsNullOrEmpty(Param.LangCode) || !Globals.IsValidLocalization(Param.LangCode))
                        {
                            success = false;
                        }
                    }
					else
					{
						success = false;
					}
				}
			}

			return (success);
		}

		/// <summary>
		/// The command-line arguments a process is re-launched with. The /RELOCATED
		/// instruction is dropped, so the user is not notified of a move again.
		/// </summary>
		public static IReadOnlyList<string> RestartArguments(IEnumerable<string> args)
		{
			List<string> restartArgs = new List<string>();

			if (args != null)
			{
				foreach (string arg in args)
				{
					// Null entries are skipped, and whitespace plus a leading double quote are
					// removed before the case-insensitive prefix test, so both /relocated:x and
					// "/RELOCATED:x" are dropped; kept entries are added unchanged.
					if (arg != null &&
						!arg.Trim().TrimStart('"').StartsWith(PARAMETER_RELOCATED,
							StringComparison.OrdinalIgnoreCase))
					{
						restartArgs.Add(arg);
					}
				}
			}

			return restartArgs;
		}

		public static void AddRestartArguments(ProcessStartInfo startInfo, IEnumerable<string> args)
		{
			if (startInfo == null)
			{
				throw new ArgumentNullException("startInfo");
			}

			// Each kept argument becomes its own ArgumentList entry, so the runtime quotes it
			// separately instead of relying on one joined command line.
			foreach (string arg in RestartArguments(args))
			{
				startInfo.ArgumentList.Add(arg);
			}
		}

		public static string CreateStartArgument()
		{
            return BaseParameters.AddParameter ("", PARAMETER_BACKGROUND);
		}

		public class Parameters
		{
			public Parameters ()
			{
				
			}

            public bool StartInBackground
            {
                get;
                set;
            }

            public bool RunBackup
            {
                get;
                set;
            }

			public bool SyncAll
			{
				get;
				set;
			}

			public bool RunPreview
			{
				get;
				set;
			}

			public bool Relocate
			{
				get;
				set;
			}

			public bool Uninstall
			{
				get;
				set;
			}
			public string LangCode { get; set; } = "";
			public string SyncName { get; set; } = "";
			public string SyncId { get; set; } = "";

			/// <summary>
			/// The old application folder the app was relocated from
			/// (only set when started with PARAMETER_RELOCATED).
			/// </summary>
			public string RelocatedFrom { get; set; } = "";
		}
	}
}
