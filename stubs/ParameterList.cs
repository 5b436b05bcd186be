// Stand-in for the host's parameter-list plug-in: a control that shows the parameters of an
// inline form. Edit and CloseInlineForm are the user's part.
using System;
using System.Windows.Forms;

namespace BelneVel.PlugIn.ParameterList
{
	public class CloseInlineFormEventArgs : EventArgs
	{
		public bool OK;
	}

	public delegate void CloseInlineFormEventHandler(object sender, CloseInlineFormEventArgs ea);

	public class ParameterListChangedEventArgs : EventArgs
	{
		public string StructureList;
		public string Handle;
	}

	public delegate void ParameterListChangedEventHandler(object sender, ParameterListChangedEventArgs ea);

	public interface IParameterList
	{
		event CloseInlineFormEventHandler CloseInlineForm;
		event ParameterListChangedEventHandler ParameterListChanged;
		bool ShowParamList(string formatDescr, string handle, bool onlineOptimization);
		void HideParamList(ref string structureList, ref string handle, bool undo);
		void GetActualParams(ref string structureList, ref string handle, bool changedOnly);
	}

	public class ParameterListPlugIn : Control, IParameterList
	{
		public ParameterListPlugIn()
		{
			Visible = false;
		}

		public string FormatDescr { get; private set; }
		public string FormHandle { get; private set; }

		// the values, which start empty each time it is shown
		public string Values { get; private set; }

		public event CloseInlineFormEventHandler CloseInlineForm;
		public event ParameterListChangedEventHandler ParameterListChanged;

		// shows the format description; an empty one is a display that failed
		public bool ShowParamList(string formatDescr, string handle, bool onlineOptimization)
		{
			FormatDescr = formatDescr;
			FormHandle = handle;
			Values = string.Empty;
			Visible = true;
			Console.WriteLine("ParameterList: shown \"" + formatDescr + "\" " + handle);
			return formatDescr != string.Empty;
		}

		public void HideParamList(ref string structureList, ref string handle, bool undo)
		{
			GetActualParams(ref structureList, ref handle, false);
			if (undo)
			{
				structureList = string.Empty;
			}
			Visible = false;
			Console.WriteLine("ParameterList: hidden \"" + structureList + "\"");
		}

		public void GetActualParams(ref string structureList, ref string handle, bool changedOnly)
		{
			structureList = Values;
			handle = FormHandle;
		}

		public void Edit(string values)
		{
			Values = values;
			Console.WriteLine("ParameterList: user edits \"" + values + "\"");
			ParameterListChanged?.Invoke(this, new ParameterListChangedEventArgs { StructureList = values, Handle = FormHandle });
		}

		public void Close(bool ok)
		{
			Console.WriteLine("ParameterList: user closes with " + (ok ? "OK" : "Cancel"));
			CloseInlineForm?.Invoke(this, new CloseInlineFormEventArgs { OK = ok });
		}
	}
}
