// Stand-in for the host: the user status key bar control. MPI_APPL_SUB requests the bar it is
// given; every call is printed and kept in Calls.
using System;
using System.Collections.Generic;
using InterOp.NewUserKeyBar;

namespace InterOp.NewUserKeyBar
{
	public enum MODUL_PROC_ID
	{
		MPI_APPL_SUB = 11
	}
}

namespace BelneVel.AxNewUserKeyBar
{
	public class AxNewUserKeyBar
	{
		public readonly List<string> Calls = new List<string>();
		private bool enabled;

		public string LastRequestedKeyBar { get; private set; }

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				enabled = value;
				Print("Enabled " + value);
			}
		}

		public object GetOcx()
		{
			Print("GetOcx");
			return this;
		}

		public void ModulProc(MODUL_PROC_ID id, string paramList)
		{
			if (id == MODUL_PROC_ID.MPI_APPL_SUB)
			{
				LastRequestedKeyBar = paramList;
			}
			Print("ModulProc " + (int)id + " \"" + paramList + "\"");
		}

		private void Print(string line)
		{
			Calls.Add(line);
			Console.WriteLine("KeyBar: " + line);
		}
	}
}
