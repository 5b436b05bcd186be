/*
 * A plug-in service, loaded at startup, that registers four command maps with the model (OFFLINE,
 * INLINEFORM, TECHPACK and USERSTATKEYBAROCX) and forwards their commands to a TechPackImpl. The
 * constructor builds the maps. OnConnection then hands the model to MessageHelper, fetches the
 * robot, watches $MODE_OP, registers the maps, creates techPack and passes it to the user status
 * key bar map. OnInitialized later calls techPack.Init. The handlers turn the object[] arguments
 * into strings and shorts before calling techPack, and most of them do nothing while techPack is
 * null. Changes of operating mode enable or disable touch-up, and changes of online optimization
 * update two check states.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Messages;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.KRCModel.LogBook;
using BelneVel.Loader;
using BelneVel.PlugIn;

namespace BelneVel.TechPackageServices
{
	[PlugInQuality(PlugInRole.Service, LoadingType = PlugInLoadingType.Startup, CanUnLoad = false)]
	public class TechPackageCommands : PlugInService
	{
		private IPlugInLoader plugInLoader = null;
		
		public TechPackageCommands()
		{
			// The OFFLINE map ignores the command key and passes every command's arguments to
			// CallOffline.
			offlineCommands	= new OfflineCmdMap(new CommandItem.CommandDelegate(CallOffline));
			userStatKeyBarCommands = new UserStatKeyBarCmdMap();
			
			inlineFormCommands = new CommandMap();
			// CommandReplace and TechPackInvoke are also registered in the TECHPACK map, so both
			// maps reach the same handlers.
			inlineFormCommands.AddRange(new CommandItem[] {
			                   				new CommandItem((short)INLINEFORM_MP.CommandInsert, new CommandItem.CommandDelegate(CommandInsert)),
			                   				new CommandItem((short)INLINEFORM_MP.CommandReplace, new CommandItem.CommandDelegate(CommandReplace)),
			                   				new CommandItem((short)INLINEFORM_MP.TechPackInvoke, new CommandItem.CommandDelegate(TechPackInvoke)),
			                   				new CommandItem((short)INLINEFORM_MP.LastCommand, new CommandItem.CommandDelegate(LastCommand)),
			                   				new CommandItem((short)INLINEFORM_MP.InlineFormOk, new CommandItem.CommandDelegate(InlineFormOk)),
			                   				new CommandItem((short)INLINEFORM_MP.InlineFormCancel, new CommandItem.CommandDelegate(InlineFormCancel)),
			                   				new CommandItem((short)INLINEFORM_MP.TouchUp, new CommandItem.CommandDelegate(TouchUp)),
			                   				new CommandItem((short)INLINEFORM_MP.Reinit, new CommandItem.CommandDelegate(Reinit)),
			                   				new CommandItem((short)INLINEFORM_MP.ToggleOnlineOpt, new CommandItem.CommandDelegate(ToggleOnlineOpt))
			                   		});
			
			// Only two entries are registered here, because TechPackCmdMap.Invoke routes every
			// unregistered key to one of them.
			techpackCommands = new TechPackCmdMap();
			techpackCommands.AddRange(new CommandItem[] {
			                   				new CommandItem((short)TECHPACK_MP.CommandReplace, new CommandItem.CommandDelegate(CommandReplace)),
			                   				new CommandItem((short)TECHPACK_MP.TechPackInvoke, new CommandItem.CommandDelegate(TechPackInvoke))
			                   		});
		}
		
		/// <summary>
		/// These values are the keys the INLINEFORM map matches on. TouchUp and ToggleOnlineOpt are
		/// also used as the ids in the enable and check calls, so renumbering them changes those
		/// calls too.
		/// </summary>
		public enum INLINEFORM_MP
		{
			InlineFormOk		= 2000,
			InlineFormCancel	= 2001,
			CommandInsert		= 2010,
			CommandReplace		= 2011,
			LastCommand		= 2012,
			TechPackInvoke		= 2100,
			TouchUp				= 2500,
			Reinit				= 3000,
			ToggleOnlineOpt		= 3100
		}
		
		public enum TECHPACK_MP
		{
			CommandReplace			= 1,
			TechPackInvoke		= 2100
		}
		
		
		protected class OfflineCmdMap : CommandMap
		{
			private CommandItem.CommandDelegate	command;
			
			public OfflineCmdMap(CommandItem.CommandDelegate cmd)
			{
				command = cmd;
			}
			
			public override bool Invoke(CommandIdentifyer cmd)
			{
				// Any non-null command counts as handled, even when CallOffline ignores it because
				// it does not have exactly one argument.
				if(cmd != null)
				{
					command((object[])cmd.Arguments);
					return true;
				}
				return false;
			}
		}
		
		protected class UserStatKeyBarCmdMap : CommandMap
		{
			internal TechPackImpl techPack;
			
			public override bool Invoke(CommandIdentifyer cmd)
			{
				// Returns false until OnConnection has assigned techPack.
				if(cmd != null && techPack!= null)
				{
					// Any command that is not a ModulProcIdentifyer throws InvalidCastException
					// here.
					ModulProcIdentifyer mPI = (ModulProcIdentifyer)cmd;
					techPack.InvokeUserStatKeyBarCmd( mPI );
					return true;
				}
				return false;
			}
		}
		
		
		protected class TechPackCmdMap : CommandMap
		{
			public override bool Invoke(CommandIdentifyer cmd)
			{
				CommandItem command;
				// An exact key match wins. Otherwise key 1500 goes to TechPackInvoke (1500 >=
				// 1000) and key 42 goes to CommandReplace.
				if((command = (CommandItem)commands[cmd.Key]) != null)
				{
					return command.Invoke((object[])cmd.Arguments);
				}
				else if(cmd.Key >= 1000)
				{
					command = (CommandItem)commands[TechPackageCommands.TECHPACK_MP.TechPackInvoke];
					return command.Invoke((object[])cmd.Arguments);
				}
				else if(cmd.Key < 1000)
				{
					command = (CommandItem)commands[TechPackageCommands.TECHPACK_MP.CommandReplace];
					return command.Invoke((object[])cmd.Arguments);
				}
				// Never reached, since the two branches above cover every key.
				return false;
			}
		}
		
		

		protected override void OnConnection()
		{
			base.OnConnection();
			// MessageHelper needs the model before any message is built.
			MessageHelper.krcModel = krcModel;

			// PlugIn-Loader und Robot holen
			plugInLoader = (IPlugInLoader) krcModel.GetService(typeof(IPlugInLoader));
			robot = (IRobot) krcModel.GetService(typeof(IRobot));
			viModeOp = robot.KRLVariables["$MODE_OP"];
			// The touch-up enable state follows $MODE_OP from here on.
			viModeOp.Changed += new EventHandler(OnModeOpChanged);

			krcModel.Commands.AddCommandMap("OFFLINE", offlineCommands);
			krcModel.Commands.AddCommandMap("INLINEFORM", inlineFormCommands);
			krcModel.Commands.AddCommandMap("TECHPACK", techpackCommands);
			krcModel.Commands.AddCommandMap("USERSTATKEYBAROCX", userStatKeyBarCommands);
			
			// techPack is created only after the maps are registered, so commands arriving in
			// between find techPack null and are ignored.
			techPack = new TechPackImpl(krcModel);
			techPack.OnlineOptimizationChanged += new EventHandler(OnOnlineOptimizationChanged);
			userStatKeyBarCommands.techPack = techPack;
			
		}

		
		protected override void OnDisconnection()
		{
			base.OnDisconnection();
			// Removal works with a new delegate, because delegates compare equal by target and
			// method.
			viModeOp.Changed -= new EventHandler(OnModeOpChanged);
		}
		
		
		protected override void OnInitialized()
		{
			// kommt dann, wenn ein Roboter eingesteckt wird

			// wird bei Initialize ausgeführt:
			techPack.Init();
		}

		
		private OfflineCmdMap	offlineCommands;
		
		
		private UserStatKeyBarCmdMap	userStatKeyBarCommands;

		
		
		// Kommandos in ModulProc2
		private CommandMap inlineFormCommands;
		private CommandMap techpackCommands;

		private TechPackImpl 						techPack = null;
		
		
		private void CommandInsert(object[] arguments)
		{
			// Calls with anything other than three arguments are dropped silently. The final false
			// inserts, while CommandReplace passes true to replace.
			if(techPack != null && arguments.Length == 3)
			{
				techPack.InsertCmd(arguments[0].ToString(), arguments[1].ToString(), arguments[2].ToString(), false);
			}
		}
		
		private void CommandReplace(object[] arguments)
		{
			if(techPack != null && arguments.Length == 3)
			{
				techPack.InsertCmd(arguments[0].ToString(), arguments[1].ToString(), arguments[2].ToString(), true);
			}
		}
		
		private void LastCommand(object[] arguments)
		{
			if(techPack != null)
			{
				techPack.InsertCmd("LASTILF", "", "", true);
			}
		}
		
		private void TechPackInvoke(object[] arguments)
		{
			if(techPack != null && arguments.Length >= 2)		// invoke für das Technologiepaket
			{
				string paramList = "";
				// The parameter list is optional and defaults to "". short.Parse throws on a
				// non-numeric second argument or on one outside -32768..32767.
				if(arguments.Length == 3) paramList = arguments[2].ToString();
            	techPack.Invoke(new ModulProcIdentifyer(arguments[0].ToString(), short.Parse(arguments[1].ToString()), paramList));
			}
		}		

		private void InlineFormOk(object[] arguments)
		{
			if(techPack != null)
			{
				techPack.AcceptInlineForm();
			}
		}
		
		private void InlineFormCancel(object[] arguments)
		{
			if(techPack != null)
			{
				techPack.CancelInlineForm();
			}
		}

		private void TouchUp(object[] arguments)
		{
			if(techPack != null)
			{
				// Two arguments give a name and a number, one gives "" and a number, none gives ""
				// and 0. More than two are ignored.
				switch(arguments.Length)
				{
					case 2:
						techPack.TouchUp(arguments[0].ToString(), short.Parse(arguments[1].ToString()));
						break;
					case 1:
						techPack.TouchUp("", short.Parse(arguments[0].ToString()));
						break;
					case 0:
						techPack.TouchUp("", 0);
						break;
				}
			}
		}
		
		private void Reinit(object[] arguments)
		{
			if(techPack != null)
			{
				techPack.Init();
			}
		}

		private VariableInfo viModeOp;

		internal static IRobot robot;

		public void OnModeOpChanged(object sender, EventArgs e)
		{
			try
			{
				// Touch-up is enabled only for "#T1" or "#T2". A KRCException is swallowed,
				// leaving the previous enable state unchanged.
				VariableInfo vi = (VariableInfo)sender;
				string modeOp = vi.ConvertToString(true);
				// InlineForm touch up nur im T1- oder T2-Mode möglich
				krcModel.Commands.EnableModulProc(this, new EnableModulProcEventArgs("INLINEFORM", (short)INLINEFORM_MP.TouchUp, (modeOp == "#T1" || modeOp == "#T2")));
			}
			catch(KRCException)
			{
			}
		}

		
		private void ToggleOnlineOpt(object[] arguments)
		{
			// If optimization is on, this always turns it off. If it is off, it turns on only when
			// CanOnlineOptimize is true.
			if(techPack.OnlineOptimization || techPack.CanOnlineOptimize)
				techPack.OnlineOptimization = !techPack.OnlineOptimization;
		}
		
		
		private void OnOnlineOptimizationChanged(object sender,EventArgs ea)
		{
			// Both check marks mirror the new OnlineOptimization value.
			krcModel.Commands.CheckModulProc(this, new CheckModulProcEventArgs("HMI", 30, techPack.OnlineOptimization));
			krcModel.Commands.CheckModulProc(this, new CheckModulProcEventArgs("INLINEFORM", (short)INLINEFORM_MP.ToggleOnlineOpt, techPack.OnlineOptimization));
		}
		

		private void CallOffline(object[] arguments)
		{
			if(arguments.Length == 1)
			{
            	string offline_arguments = arguments[0].ToString();
            	// A ";" goes before the first space, so "A B C" becomes "A; B C". Text without a
            	// space is passed on unchanged.
            	int p = offline_arguments.IndexOf(' ');
            	if(p > -1)
                	offline_arguments = offline_arguments.Insert(p, ";");
				krcModel.Commands.Invoke(new ModulProcIdentifyer("HMI", 11, offline_arguments));
			}
		}

	}
}
