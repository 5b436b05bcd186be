// Stand-in for the host's technology-package plug-in. The host tells it which packages are
// installed and their commands; it keeps one inline form open and prints each call, kept in Calls.
using System;
using System.Collections.Generic;
using BelneVel.KRCModel.Commands;

namespace BelneVel.PlugIn.XEditor
{
	public class InlineFormClosedEventArgs : EventArgs
	{
	}

	public delegate void InlineFormClosedEventHandler(object sender, InlineFormClosedEventArgs ea);

	public class InlineFormReadyEventArgs : EventArgs
	{
	}

	public delegate void InlineFormReadyEventHandler(object sender, InlineFormReadyEventArgs ea);

	public class GetActualParamsEventArgs : EventArgs
	{
		public string StructureList;
		public string Handle;
		public bool ChangedOnly;
	}

	public delegate void GetActualParamsEventHandler(object sender, GetActualParamsEventArgs ea);

	public class HideParamListEventArgs : EventArgs
	{
		public string StructureList;
		public string Handle;
		public bool Undo;
	}

	public delegate void HideParamListEventHandler(object sender, HideParamListEventArgs ea);

	public class ShowParamListEventArgs : EventArgs
	{
		public string FormatDescr;
		public string Handle;
	}

	public delegate void ShowParamListEventHandler(object sender, ShowParamListEventArgs ea);

	public interface ITechPackages
	{
		event InlineFormClosedEventHandler InlineFormClosed;
		event InlineFormReadyEventHandler InlineFormReady;
		event GetActualParamsEventHandler GetCurrentParams;
		event HideParamListEventHandler HideParamList;
		event ShowParamListEventHandler ShowParamList;
		event EventHandler OnlineOptimizationChanged;
		bool OnlineOptimization { get; set; }
		bool CanOnlineOptimization { get; }
		bool InitTechPack(string tpName, ref object ocx);
		void InsertCmd(string modul, string tpCommand, string subCommand, bool closeOldForm);
		void AcceptInlineForm();
		void CancelInlineForm();
		void ChangedParamList(string structureList, string handle);
		void TouchUp(string pos, short pointParam);
		void Invoke(CommandIdentifyer cmd);
		string GetCommandList(string tpName, string group);
	}

	public class TechPackagePlugIn : ITechPackages
	{
		private readonly Dictionary<string, string[]> installed = new Dictionary<string, string[]>();
		public readonly List<string> Started = new List<string>();
		public readonly List<string> Calls = new List<string>();

		// the open inline form (module, command, sub command) and the last one inserted
		private string[] form;
		private string[] lastForm;
		private int handles;
		private bool onlineOptimization;

		public event InlineFormClosedEventHandler InlineFormClosed;
		public event InlineFormReadyEventHandler InlineFormReady;
		public event GetActualParamsEventHandler GetCurrentParams;
		public event HideParamListEventHandler HideParamList;
		public event ShowParamListEventHandler ShowParamList;
		public event EventHandler OnlineOptimizationChanged;

		public void Install(string tpName, params string[] commands)
		{
			installed[tpName] = commands;
		}

		public bool OnlineOptimization
		{
			get { return onlineOptimization; }
			set
			{
				if (onlineOptimization != value)
				{
					onlineOptimization = value;
					Print("OnlineOptimization " + value);
					OnlineOptimizationChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool CanOnlineOptimization
		{
			get { return Started.Count > 0; }
		}

		// an installed package starts, the empty name unloads all
		public bool InitTechPack(string tpName, ref object ocx)
		{
			bool started = tpName == string.Empty || installed.ContainsKey(tpName);
			if (tpName == string.Empty)
			{
				Started.Clear();
			}
			else if (started)
			{
				Started.Add(tpName);
			}
			Print("InitTechPack \"" + tpName + "\" " + started);
			return started;
		}

		public void InsertCmd(string modul, string tpCommand, string subCommand, bool closeOldForm)
		{
			Print("InsertCmd " + modul + " " + tpCommand + " " + subCommand + " " + closeOldForm);
			if (form != null && closeOldForm)
			{
				CancelInlineForm();
			}
			form = modul == "LASTILF" ? lastForm : new string[] { modul, tpCommand, subCommand };
			if (form == null)
			{
				return;
			}
			lastForm = form;
			string handle = (++handles).ToString();
			ShowParamList?.Invoke(this, new ShowParamListEventArgs { FormatDescr = string.Join(" ", form).Trim(), Handle = handle });
			InlineFormReady?.Invoke(this, new InlineFormReadyEventArgs());
		}

		public void AcceptInlineForm()
		{
			if (form != null)
			{
				GetActualParamsEventArgs current = new GetActualParamsEventArgs { StructureList = string.Empty, Handle = handles.ToString() };
				GetCurrentParams?.Invoke(this, current);
				Close(false, "program line: " + form[1] + " " + form[2] + " " + current.StructureList);
			}
		}

		public void CancelInlineForm()
		{
			if (form != null)
			{
				Close(true, "inline form cancelled");
			}
		}

		private void Close(bool undo, string result)
		{
			HideParamList?.Invoke(this, new HideParamListEventArgs { StructureList = string.Empty, Handle = handles.ToString(), Undo = undo });
			form = null;
			InlineFormClosed?.Invoke(this, new InlineFormClosedEventArgs());
			Print(result);
		}

		public void ChangedParamList(string structureList, string handle)
		{
			Print("ChangedParamList \"" + structureList + "\" " + handle);
		}

		public void TouchUp(string pos, short pointParam)
		{
			Print("TouchUp \"" + pos + "\" " + pointParam);
		}

		public void Invoke(CommandIdentifyer cmd)
		{
			Print("Invoke " + cmd);
		}

		// the commands joined by CR LF
		public string GetCommandList(string tpName, string group)
		{
			string[] commands;
			installed.TryGetValue(tpName, out commands);
			return string.Join("\r\n", commands ?? new string[0]);
		}

		private void Print(string line)
		{
			Calls.Add(line);
			Console.WriteLine("TechPackage: " + line);
		}
	}
}
