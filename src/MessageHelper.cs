/*
 * Builds and posts the messages, dialogs and log entries used by the tech package commands, all
 * through the static krcModel, which must be assigned before any call. Each entry is tagged with
 * source "TPS" and module "TechPackageCommands", with the id's integer value as its number and the
 * id's name as its text key. The Create methods only build an entry. ShowDialog, SendInfo,
 * SendState and WriteLog build an entry and then add it to the model's message list or log book.
 */
using BelneVel.KRCModel;
using BelneVel.KRCModel.LogBook;
using BelneVel.KRCModel.Messages;

namespace BelneVel.TechPackageServices
{
	internal sealed class MessageHelper
	{
		/// <summary>
		/// Shared by every helper and null until TechPackageCommands.OnConnection assigns it, so
		/// any helper called earlier fails on the null model.
		/// </summary>
		internal static IKRCModel krcModel;

		internal static MessageData CreateInfo(Messages id, params string[] parameter)
		{
			// The id yields both number and key: an id with value 5 named Foo gives number 5 and
			// key "Foo".
			return krcModel.Messages.CreateMessage(MessageData.MessageTypes.Info, "TPS", ((int)id), "TechPackageCommands", id.ToString(), parameter);
		}
		
		internal static MessageData CreateState(Messages id, params string[] parameter)
		{
			return krcModel.Messages.CreateMessage(MessageData.MessageTypes.State, "TPS", ((int)id), "TechPackageCommands", id.ToString(), parameter);
		}

		internal static MessageData CreateQuitt(Messages id, params string[] parameter)
		{
			return krcModel.Messages.CreateMessage(MessageData.MessageTypes.Quitt, "TPS", ((int)id), "TechPackageCommands", id.ToString(), parameter);
		}

		internal static DialogData CreateDialog(Messages id, params string[] answers)
		{
			return krcModel.Messages.CreateDialog("TPS", ((int)id), "TechPackageCommands", id.ToString(), answers);
		}
		
		internal static LogData CreateLog(LogMessages id, params string[] parameter)
		{
			// Every log entry is written with class Error and type MB1, and the id is cast to
			// uint.
			return krcModel.LogBook.CreateLog(LogData.LogClasses.Error, LogData.LogTypes.MB1,  "TPS", (uint)id, "TechPackageCommands", id.ToString(), parameter);
		}
		
		internal static DialogData ShowDialog(Messages id, params string[] answers)
		{
			// The result of Add is cast back to DialogData, so the caller gets the dialog as the
			// model holds it.
			return (DialogData)krcModel.Messages.Add(CreateDialog(id, answers));
		}
		
		// das sind Messages vom Typ information
		internal static void SendInfo(Messages id, params string[] parameter)
		{
			krcModel.Messages.Add(CreateInfo(id, parameter));
		}

		// das sind Messages vom Typ state
		internal static MessageData SendState(Messages id, params string[] parameter)
		{
			return krcModel.Messages.Add(CreateState(id, parameter));
		}

		// logbuch...kommt in den abgearbeiteten Teil
		internal static void WriteLog(LogMessages id, params string[] parameter)
		{
			krcModel.LogBook.Add(CreateLog(id, parameter));
		}
	}
}
