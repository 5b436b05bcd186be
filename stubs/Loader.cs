// Stand-in for the host: its plug-in base class and plug-in loader. The loader serves one plug-in
// a role, created by the host's factory when it is first shown.
using System;
using System.Collections.Generic;
using BelneVel.KRCModel;
using BelneVel.PlugIn;

namespace BelneVel.PlugIn
{
	public enum PlugInRole { Service, ParameterList, Technology }

	public enum PlugInLoadingType { Startup }

	[AttributeUsage(AttributeTargets.Class)]
	public class PlugInQualityAttribute : Attribute
	{
		public PlugInQualityAttribute(PlugInRole role)
		{
			Role = role;
		}

		public PlugInRole Role { get; private set; }
		public PlugInLoadingType LoadingType { get; set; }
		public bool CanUnLoad { get; set; }
	}

	public abstract class PlugInService
	{
		protected IKRCModel krcModel;

		public void Connect(IKRCModel model)
		{
			Console.WriteLine("Host: connect " + GetType().Name);
			krcModel = model;
			OnConnection();
		}

		// a robot is plugged in
		public void Initialize()
		{
			Console.WriteLine("Host: initialize " + GetType().Name);
			OnInitialized();
		}

		public void Disconnect()
		{
			Console.WriteLine("Host: disconnect " + GetType().Name);
			OnDisconnection();
		}

		protected virtual void OnConnection()
		{
		}

		protected virtual void OnDisconnection()
		{
		}

		protected virtual void OnInitialized()
		{
		}
	}
}

namespace BelneVel.Loader
{
	public class PlugInData
	{
		internal readonly PlugInRole Role;
		internal readonly Func<object> Create;

		public object PlugIn;
		public object PlugInDisplay;

		internal PlugInData(PlugInRole role, Func<object> create)
		{
			Role = role;
			Create = create;
		}
	}

	public interface IPlugInLoader
	{
		PlugInData GetPrimaryPlugIn(PlugInRole role);
		PlugInData GetCurrentPlugIn(PlugInRole role);
		void ShowPlugIn(PlugInData data);
		void ShowPlugIn(PlugInData data, bool online);
	}

	public class HostPlugInLoader : IPlugInLoader
	{
		private readonly Dictionary<PlugInRole, PlugInData> plugIns = new Dictionary<PlugInRole, PlugInData>();

		public void Add(PlugInRole role, Func<object> create)
		{
			plugIns[role] = new PlugInData(role, create);
		}

		public PlugInData GetPrimaryPlugIn(PlugInRole role)
		{
			PlugInData data;
			plugIns.TryGetValue(role, out data);
			return data;
		}

		public PlugInData GetCurrentPlugIn(PlugInRole role)
		{
			return GetPrimaryPlugIn(role);
		}

		public void ShowPlugIn(PlugInData data)
		{
			ShowPlugIn(data, false);
		}

		public void ShowPlugIn(PlugInData data, bool online)
		{
			if (data.PlugIn == null)
			{
				data.PlugIn = data.PlugInDisplay = data.Create();
			}
			Console.WriteLine("Loader: " + data.Role + " shown, online " + online);
		}
	}
}
