using System.Linq;
using BelneVel.Example;
using BelneVel.KRCModel;
using BelneVel.TechPackageServices;
using Microsoft.Win32;
using Xunit;

public class TechPackageCommandsTests
{
	const string Root = "SOFTWARE\\LANDALIA Roboter GmbH\\LANDALIA BOF\\Customer Preferences\\LANDALIA";

	// writes the registry as the example ships it, then the host connects the plug-in and,
	// unless told otherwise, initializes it
	static Host Start(bool initialize = true)
	{
		// Passing false means a missing tree is not an error, so the first run works too; every
		// test then starts from the same values.
		Registry.LocalMachine.DeleteSubKeyTree(Root, false);
		RegistryKey technology = Registry.LocalMachine.CreateSubKey(Root + "\\Technology");
		technology.SetValue("ARCTECH", 1);
		technology.SetValue("GRIPPER", 1);
		technology.SetValue("SPOTTECH", 1);
		technology.SetValue("GLUETECH", 0);
		technology.CreateSubKey("TPMP").SetValue("ARCTECH", "ARCTECH|1;ARCTECH|2");
		Registry.LocalMachine.CreateSubKey(Root + "\\StatKeyBar").SetValue("Default", "ARCTECH;STANDARD");
		Host host = new Host();
		if (initialize)
		{
			host.Start();
		}
		else
		{
			host.PlugIn.Connect(host.Model);
		}
		// Clearing drops the InitTechPack lines printed while starting, so expected lists hold
		// only the test's own calls.
		host.TechPackage.Calls.Clear();
		return host;
	}

	static ITechPackageManager Manager(Host host)
	{
		return (ITechPackageManager)host.Model.GetService(typeof(ITechPackageManager));
	}

	static string[] Messages(Host host)
	{
		// Each message appears as its key and first parameter, for example "TPInitializationFailed
		// SPOTTECH".
		return host.Model.Messages.Added.Select(m => m.Key + " " + m.Parameter[0]).ToArray();
	}

	[Fact]
	public void InitializationStartsTheEnabledPackagesAndReinitStartsThemAgain()
	{
		Host host = Start();
		Assert.Equal(new[] { "ARCTECH", "GRIPPER" }, host.TechPackage.Started.OrderBy(name => name));
		Assert.Equal(new[] { "TPInitializationFailed SPOTTECH" }, Messages(host));
		Assert.False(host.Model.Commands.Enabled["ARCTECH 2"]);
		Assert.Equal("ARCTECH;STANDARD", host.KeyBar.LastRequestedKeyBar);
		Assert.True(host.KeyBar.Enabled);

		Registry.LocalMachine.OpenSubKey(Root + "\\Technology", true).SetValue("ARCTECH", 0);
		host.Execute("INLINEFORM 3000");
		Assert.Equal(new[] { "GRIPPER" }, host.TechPackage.Started);
		Assert.True(host.Model.Commands.Enabled["ARCTECH 2"]);
		// Skip(1) drops the failure message of the first initialization, so what is left are the
		// new messages; sorting them means their order is not checked.
		Assert.Equal(new[] { "TPInitializationFailed SPOTTECH", "TPInitialized GRIPPER" }, Messages(host).Skip(1).OrderBy(m => m));
	}

	[Fact]
	public void InlineFormCommandsReachTheTechnologyPackage()
	{
		Host host = Start();
		Assert.IsType<TechPackImpl>(Manager(host));
		host.Execute("INLINEFORM 2010 ARCTECH;ARC_ON");
		host.Execute("INLINEFORM 2011 ARCTECH;ARC_ON;WELD;X");
		host.Execute("INLINEFORM 2010 ARCTECH;ARC_ON;WELD");
		host.Execute("INLINEFORM 2000");
		host.Execute("INLINEFORM 2011 ARCTECH;ARC_OFF;END");
		host.Execute("INLINEFORM 2001");
		host.Execute("INLINEFORM 2012");
		Assert.Equal(new[] {
			"InsertCmd ARCTECH ARC_ON WELD False", "program line: ARC_ON WELD ",
			"InsertCmd ARCTECH ARC_OFF END True", "inline form cancelled",
			"InsertCmd LASTILF   True" }, host.TechPackage.Calls);
	}

	[Fact]
	public void TechPackKeysUnder1000ReplaceAndOthersInvoke()
	{
		Host host = Start();
		// Keys 1 and 999 insert with closeOldForm true, so the second insert prints itself and
		// then cancels the first form. Keys 2100 and 1000 reach Invoke as a ModulProc built from
		// package, id and third argument.
		host.Execute("TECHPACK 1 ARCTECH;ARC_SWI;S1");
		host.Execute("TECHPACK 999 ARCTECH;ARC_SWI;S2");
		host.Execute("TECHPACK 2100 ARCTECH;5;P");
		host.Execute("TECHPACK 1000 GRIPPER;6;X");
		Assert.Equal(new[] {
			"InsertCmd ARCTECH ARC_SWI S1 True",
			"InsertCmd ARCTECH ARC_SWI S2 True", "inline form cancelled",
			"Invoke ARCTECH 5 \"P\"", "Invoke GRIPPER 6 \"X\"" }, host.TechPackage.Calls);
	}

	[Fact]
	public void TechPackInvokeTakesAnOptionalThirdArgument()
	{
		Host host = Start();
		// With only the package name nothing is invoked, and with no third argument the parameter
		// list is empty.
		host.Execute("INLINEFORM 2100 ARCTECH");
		host.Execute("INLINEFORM 2100 ARCTECH;5");
		host.Execute("INLINEFORM 2100 ARCTECH;5;P");
		Assert.Equal(new[] { "Invoke ARCTECH 5 \"\"", "Invoke ARCTECH 5 \"P\"" }, host.TechPackage.Calls);
	}

	[Fact]
	public void TouchUpAndItsEnablingByTheOperatingMode()
	{
		Host host = Start();
		// With no arguments the call gets an empty position and 0; a single argument is the point
		// parameter; two give position and parameter.
		host.Execute("INLINEFORM 2500");
		host.Execute("INLINEFORM 2500 7");
		host.Execute("INLINEFORM 2500 P1;3");
		Assert.Equal(new[] { "TouchUp \"\" 0", "TouchUp \"\" 7", "TouchUp \"P1\" 3" }, host.TechPackage.Calls);

		// Touch-up is expected to be enabled in #T1 and #T2 and disabled in #AUT. After
		// Disconnect, the change to #EX leaves the last state, true.
		host.Execute("$MODE_OP #T2");
		Assert.True(host.Model.Commands.Enabled["INLINEFORM 2500"]);
		host.Execute("$MODE_OP #AUT");
		Assert.False(host.Model.Commands.Enabled["INLINEFORM 2500"]);
		host.Execute("$MODE_OP #T1");
		Assert.True(host.Model.Commands.Enabled["INLINEFORM 2500"]);
		host.PlugIn.Disconnect();
		host.Execute("$MODE_OP #EX");
		Assert.True(host.Model.Commands.Enabled["INLINEFORM 2500"]);
	}

	[Fact]
	public void OnlineOptimizationSwitchesOnOnlyWhereThePackageCan()
	{
		Host host = Start(false);
		host.Execute("INLINEFORM 3100");
		Assert.False(host.TechPackage.OnlineOptimization);

		host.PlugIn.Initialize();
		host.Execute("INLINEFORM 3100");
		Assert.True(host.Model.Commands.Checked["HMI 30"]);
		Assert.True(host.Model.Commands.Checked["INLINEFORM 3100"]);
		host.Execute("INLINEFORM 2010 ARCTECH;ARC_ON;WELD");
		Assert.True(host.ParameterList.Visible);
		// Switching off while a form is open is expected to clear both check marks and hide the
		// parameter list.
		host.Execute("INLINEFORM 3100");
		Assert.False(host.Model.Commands.Checked["HMI 30"]);
		Assert.False(host.Model.Commands.Checked["INLINEFORM 3100"]);
		Assert.False(host.ParameterList.Visible);
	}

	[Fact]
	public void ParameterListShowsTheFormAndClosesIt()
	{
		Host host = Start();
		host.Execute("INLINEFORM 2010 ARCTECH;ARC_ON;WELD");
		Assert.True(host.ParameterList.Visible);
		Assert.Equal("ARCTECH ARC_ON WELD", host.ParameterList.FormatDescr);
		host.Execute("PARAMLIST EDIT VEL=2");
		host.Execute("PARAMLIST OK");
		Assert.False(host.ParameterList.Visible);
		host.Execute("INLINEFORM 2010 ARCTECH;ARC_OFF;END");
		host.Execute("PARAMLIST CANCEL");
		host.Execute("INLINEFORM 2010 ;;");
		Assert.False(host.ParameterList.Visible);
		Assert.Equal(new[] {
			"InsertCmd ARCTECH ARC_ON WELD False", "ChangedParamList \"VEL=2\" 1", "program line: ARC_ON WELD VEL=2",
			"InsertCmd ARCTECH ARC_OFF END False", "inline form cancelled",
			"InsertCmd    False" }, host.TechPackage.Calls);
	}

	[Fact]
	public void OfflineMarksTheProgramName()
	{
		Host host = Start();
		// OFFLINE is expected to pass the host's own HMI 11 with the program name, followed by ";
		// " and the remaining words when there are any, whatever the id.
		host.Execute("OFFLINE 0 prog a b");
		host.Execute("OFFLINE 5 prog");
		Assert.Equal(new[] { "HMI 11 \"prog; a b\"", "HMI 11 \"prog\"" }, host.Model.Commands.HostInvoked.Select(c => c.ToString()));
	}

	[Fact]
	public void UserStatusKeyBarCommands()
	{
		Host host = Start();
		ITechPackageManager manager = Manager(host);
		int keyBarChanges = 0, technologyChanges = 0;
		manager.CurrentStatusKeyBarChanged += delegate { keyBarChanges++; };
		manager.CurrentTechnologieChanged += delegate { technologyChanges++; };
		host.KeyBar.Calls.Clear();
		// Ids 0, 7, 10 and 12 are expected to pass to the key bar unchanged. Id 8 is expected to
		// request the bar as MPI_APPL_SUB, enable it, and set the current bar and technology, the
		// part before ';', raising each event once.
		foreach (int id in new[] { 0, 7, 10, 12 })
		{
			host.Execute("USERSTATKEYBAROCX " + id + " BAR");
		}
		host.Execute("USERSTATKEYBAROCX 8 GRIPPER;HAND");
		Assert.Equal(new[] {
			"ModulProc 0 \"BAR\"", "ModulProc 7 \"BAR\"", "ModulProc 10 \"BAR\"", "ModulProc 12 \"BAR\"",
			"ModulProc 11 \"GRIPPER;HAND\"", "Enabled True" }, host.KeyBar.Calls);
		Assert.Equal("GRIPPER;HAND", manager.CurrentStatusKeyBar);
		Assert.Equal("GRIPPER", manager.CurrentTechnologie);
		Assert.Equal(1, keyBarChanges);
		Assert.Equal(1, technologyChanges);

		// With no parameter, id 11 is expected to disable the key bar.
		host.Execute("USERSTATKEYBAROCX 11");
		Assert.False(host.KeyBar.Enabled);
	}

	[Fact]
	public void TheServiceForOtherPlugIns()
	{
		Host host = Start(false);
		ITechPackageManager manager = Manager(host);
		Assert.True(manager.IsEnabled("GRIPPER"));
		Assert.False(manager.IsEnabled("GLUETECH"));
		Assert.Equal(new[] { "ARCTECH", "GRIPPER", "SPOTTECH" }, manager.EnabledTPs.OrderBy(name => name));
		Assert.Equal(new[] { "ARC_ON", "ARC_SWI", "ARC_OFF" }, manager.GetCommandList("ARCTECH", ""));

		// AvailableTPs also lists disabled packages, and the new name " weldtech " is expected
		// trimmed and in upper case.
		Registry.LocalMachine.OpenSubKey(Root + "\\Technology", true).SetValue(" weldtech ", 0);
		Assert.Equal(new[] { "ARCTECH", "GLUETECH", "GRIPPER", "SPOTTECH", "WELDTECH" }, manager.AvailableTPs.OrderBy(name => name));
	}
}
