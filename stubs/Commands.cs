// Stand-in for the host: its ModulProc commands, the command maps of plug-ins and the Commands
// service, which routes a ModulProc to the map of its module and keeps the enable and check states.
using System;
using System.Collections.Generic;

namespace BelneVel.KRCModel.Commands
{
	public class CommandIdentifyer
	{
		public readonly short Key;
		public readonly object Arguments;

		public CommandIdentifyer(short key, object[] arguments)
		{
			Key = key;
			Arguments = arguments;
		}
	}

	public class ModulProcIdentifyer : CommandIdentifyer
	{
		public readonly string Module;
		public readonly string ParamList;

		// the arguments are the parameter list split on ';'
		public ModulProcIdentifyer(string module, short procId, string paramList)
			: base(procId, paramList == string.Empty ? new object[0] : paramList.Split(';'))
		{
			Module = module;
			ParamList = paramList;
		}

		public short ProcID
		{
			get { return Key; }
		}

		public override string ToString()
		{
			return Module + " " + ProcID + " \"" + ParamList + "\"";
		}
	}

	public class CommandItem
	{
		public delegate void CommandDelegate(object[] arguments);

		public readonly short Key;
		private readonly CommandDelegate command;

		public CommandItem(short key, CommandDelegate command)
		{
			Key = key;
			this.command = command;
		}

		public bool Invoke(object[] arguments)
		{
			command(arguments);
			return true;
		}
	}

	public class CommandMap
	{
		protected readonly CommandTable commands = new CommandTable();

		public void AddRange(CommandItem[] items)
		{
			foreach (CommandItem item in items)
			{
				commands[item.Key] = item;
			}
		}

		public virtual bool Invoke(CommandIdentifyer cmd)
		{
			CommandItem command = commands[cmd.Key];
			return command != null && command.Invoke((object[])cmd.Arguments);
		}

		/// <summary>
		/// The items by key; a key counts by its number, given as a short or as an enum member.
		/// </summary>
		protected class CommandTable
		{
			private readonly Dictionary<int, CommandItem> items = new Dictionary<int, CommandItem>();

			public CommandItem this[object key]
			{
				get
				{
					CommandItem item;
					items.TryGetValue(Convert.ToInt32(key), out item);
					return item;
				}
				set
				{
					items[Convert.ToInt32(key)] = value;
				}
			}
		}
	}

	public class EnableModulProcEventArgs : EventArgs
	{
		public readonly string Module;
		public readonly short ProcID;
		public readonly bool Enable;

		public EnableModulProcEventArgs(string module, short procId, bool enable)
		{
			Module = module;
			ProcID = procId;
			Enable = enable;
		}
	}

	public class CheckModulProcEventArgs : EventArgs
	{
		public readonly string Module;
		public readonly short ProcID;
		public readonly bool Check;

		public CheckModulProcEventArgs(string module, short procId, bool check)
		{
			Module = module;
			ProcID = procId;
			Check = check;
		}
	}

	public class CommandService
	{
		private readonly Dictionary<string, CommandMap> maps = new Dictionary<string, CommandMap>();

		// the ModulProcs of the host's own modules, those with no map, as they came
		public readonly List<ModulProcIdentifyer> HostInvoked = new List<ModulProcIdentifyer>();

		// the states per "MODULE id"
		public readonly Dictionary<string, bool> Enabled = new Dictionary<string, bool>();
		public readonly Dictionary<string, bool> Checked = new Dictionary<string, bool>();

		public object UserKeyBar { get; set; }

		public void AddCommandMap(string name, CommandMap map)
		{
			maps[name] = map;
			Console.WriteLine("Commands: map " + name + " added");
		}

		public bool Invoke(CommandIdentifyer cmd)
		{
			ModulProcIdentifyer modulProc = (ModulProcIdentifyer)cmd;
			CommandMap map;
			if (maps.TryGetValue(modulProc.Module, out map))
			{
				return map.Invoke(cmd);
			}
			HostInvoked.Add(modulProc);
			Console.WriteLine("Commands: host's own ModulProc " + modulProc);
			return true;
		}

		public void EnableModulProc(object sender, EnableModulProcEventArgs ea)
		{
			SetState(Enabled, "enabled", ea.Module, ea.ProcID, ea.Enable);
		}

		public void CheckModulProc(object sender, CheckModulProcEventArgs ea)
		{
			SetState(Checked, "checked", ea.Module, ea.ProcID, ea.Check);
		}

		private static void SetState(Dictionary<string, bool> states, string name, string module, short procId, bool state)
		{
			string key = module + " " + procId;
			bool old;
			if (states.TryGetValue(key, out old) && old == state)
			{
				return;
			}
			states[key] = state;
			Console.WriteLine("Commands: " + key + " " + name + " " + state);
		}
	}
}
