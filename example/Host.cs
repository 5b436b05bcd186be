// The example host: it does the host's part for the plug-in with the stand-ins of stubs/, and reads
// the user's commands from standard input.
using System;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.Loader;
using BelneVel.PlugIn;
using BelneVel.PlugIn.ParameterList;
using BelneVel.PlugIn.XEditor;
using BelneVel.TechPackageServices;

namespace BelneVel.Example
{
	public class Host
	{
		public readonly HostModel Model = new HostModel();
		public readonly HostRobot Robot = new HostRobot();
		public readonly AxNewUserKeyBar.AxNewUserKeyBar KeyBar = new AxNewUserKeyBar.AxNewUserKeyBar();
		public readonly TechPackagePlugIn TechPackage = new TechPackagePlugIn();
		public readonly ParameterListPlugIn ParameterList = new ParameterListPlugIn();
		public readonly TechPackageCommands PlugIn = new TechPackageCommands();

		public Host()
		{
			// $MODE_OP exists from the start as "#T1". Execute can only change a variable already
			// in KRLVariables, because indexing a missing name throws KeyNotFoundException.
			Robot.KRLVariables["$MODE_OP"] = new VariableInfo("$MODE_OP", "#T1");
			HostPlugInLoader loader = new HostPlugInLoader();
			// The factories return the instances created above, so a role shown by the loader
			// hands out the same objects the host and the tests inspect.
			loader.Add(PlugInRole.Technology, () => TechPackage);
			loader.Add(PlugInRole.ParameterList, () => ParameterList);
			Model.AddService(typeof(IRobot), Robot);
			Model.AddService(typeof(IPlugInLoader), loader);
			Model.Commands.UserKeyBar = KeyBar;
			TechPackage.Install("ARCTECH", "ARC_ON", "ARC_SWI", "ARC_OFF");
			TechPackage.Install("GRIPPER", "OPEN", "CLOSE");
		}

		// as when a robot is plugged in
		public void Start()
		{
			PlugIn.Connect(Model);
			PlugIn.Initialize();
		}

		// "MODULE ID PARAMLIST", "$NAME VALUE" or "PARAMLIST EDIT values", "PARAMLIST OK", "PARAMLIST CANCEL"
		public void Execute(string line)
		{
			// At most three parts, so the last keeps its spaces: "OFFLINE 0 prog a b" gives
			// "OFFLINE", "0" and "prog a b". A one-word line makes parts[1] throw, and a
			// non-numeric id makes short.Parse throw; Main prints either.
			string[] parts = line.Split(new char[] { ' ' }, 3);
			string rest = parts.Length > 2 ? parts[2] : string.Empty;
			if (parts[0].StartsWith("$"))
			{
				Robot.KRLVariables[parts[0]].Value = parts[1];
			}
			else if (parts[0] != "PARAMLIST")
			{
				Model.Commands.Invoke(new ModulProcIdentifyer(parts[0], short.Parse(parts[1]), rest));
			}
			else if (parts[1] == "EDIT")
			{
				ParameterList.Edit(rest);
			}
			else
			{
				// Any second word other than EDIT closes the list, and only "OK" accepts, so
				// "CANCEL" or any other word cancels.
				ParameterList.Close(parts[1] == "OK");
			}
		}

		public static void Main()
		{
			Host host = new Host();
			host.Start();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == string.Empty)
				{
					continue;
				}
				// An exception is printed instead of ending the loop, and the plug-in is
				// disconnected once input ends.
				Console.WriteLine("> " + line);
				try
				{
					host.Execute(line);
				}
				catch (Exception exc)
				{
					Console.WriteLine("Host: " + exc.Message);
				}
			}
			host.PlugIn.Disconnect();
		}
	}
}
