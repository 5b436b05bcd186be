// Stand-in for the host: the operator interface's object model and its Messages and LogBook
// services, with only what the plug-in calls. Each call prints one line and keeps what it was given.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.LogBook;
using BelneVel.KRCModel.Messages;
using BelneVel.PlugIn.XEditor;

namespace BelneVel.KRCModel
{
	public interface IKRCModel
	{
		object GetService(Type serviceType);
		void AddService(Type serviceType, object service);
		MessageService Messages { get; }
		LogBookService LogBook { get; }
		CommandService Commands { get; }
	}

	public class HostModel : IKRCModel
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public MessageService Messages { get; } = new MessageService();
		public LogBookService LogBook { get; } = new LogBookService();
		public CommandService Commands { get; } = new CommandService();

		public object GetService(Type serviceType)
		{
			object service;
			services.TryGetValue(serviceType, out service);
			return service;
		}

		public void AddService(Type serviceType, object service)
		{
			services[serviceType] = service;
			Console.WriteLine("Model: service " + serviceType.Name + " added");
		}
	}

	public class KRCException : Exception
	{
	}

	public static class TraceSwitches
	{
		public static readonly TraceSwitch General = new TraceSwitch("General", "General trace output of the host");
	}

	/// <summary>
	/// The service by which plug-ins reach the technology packages.
	/// </summary>
	public interface ITechPackageManager
	{
		string CurrentStatusKeyBar { get; set; }
		event EventHandler CurrentStatusKeyBarChanged;
		string CurrentTechnologie { get; set; }
		event EventHandler CurrentTechnologieChanged;
		bool OnlineOptimization { get; set; }
		bool CanOnlineOptimize { get; }
		event EventHandler OnlineOptimizationChanged;
		void Init();
		bool Init(string tpName);
		void RemoveAll();
		string[] AvailableTPs { get; }
		string[] EnabledTPs { get; }
		bool IsEnabled(string tpName);
		void Invoke(CommandIdentifyer cmd);
		void InsertCmd(string modul, string tpCommand, string subCommand, bool closeOldForm);
		void CancelInlineForm();
		void AcceptInlineForm();
		void TouchUp(string pos, short pointParam);
		string[] GetCommandList(string tpName, string group);
		void ChangedParamList(string structureList, string handle);
		event InlineFormClosedEventHandler InlineFormClosed;
		event InlineFormReadyEventHandler InlineFormReady;
	}
}

namespace BelneVel.KRCModel.Messages
{
	public class MessageData
	{
		public enum MessageTypes { Info, State, Quitt }

		public MessageTypes Type;
		public string Source;
		public int Id;
		public string Module;
		public string Key;
		public string[] Parameter;
	}

	public class DialogData : MessageData
	{
	}

	public class MessageService
	{
		public readonly List<MessageData> Added = new List<MessageData>();

		public MessageData CreateMessage(MessageData.MessageTypes type, string source, int id, string module, string key, string[] parameter)
		{
			return new MessageData { Type = type, Source = source, Id = id, Module = module, Key = key, Parameter = parameter };
		}

		// the answers of a dialog are its parameters
		public DialogData CreateDialog(string source, int id, string module, string key, string[] answers)
		{
			return new DialogData { Type = MessageData.MessageTypes.Quitt, Source = source, Id = id, Module = module, Key = key, Parameter = answers };
		}

		public MessageData Add(MessageData message)
		{
			Added.Add(message);
			Console.WriteLine("Message: " + message.Type + " " + message.Source + " " + message.Id + " " + message.Key + " " + string.Join(", ", message.Parameter));
			return message;
		}
	}
}

namespace BelneVel.KRCModel.LogBook
{
	public class LogData
	{
		public enum LogClasses { Error }
		public enum LogTypes { MB1 }

		public LogClasses Class;
		public LogTypes Type;
		public string Source;
		public uint Id;
		public string Module;
		public string Key;
		public string[] Parameter;
	}

	public class LogBookService
	{
		public readonly List<LogData> Added = new List<LogData>();

		public LogData CreateLog(LogData.LogClasses logClass, LogData.LogTypes type, string source, uint id, string module, string key, string[] parameter)
		{
			return new LogData { Class = logClass, Type = type, Source = source, Id = id, Module = module, Key = key, Parameter = parameter };
		}

		public void Add(LogData entry)
		{
			Added.Add(entry);
			Console.WriteLine("LogBook: " + entry.Class + " " + entry.Type + " " + entry.Source + " " + entry.Id + " " + entry.Key + " " + string.Join(", ", entry.Parameter));
		}
	}
}
