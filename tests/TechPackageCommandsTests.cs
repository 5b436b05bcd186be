using System;
using BelneVel.AxNewUserKeyBar;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Commands;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;
using BelneVel.Loader;
using BelneVel.PlugIn;
using BelneVel.PlugIn.ParameterList;
using BelneVel.PlugIn.XEditor;
using BelneVel.TechPackageServices;
using Xunit;

public class TechPackageCommandsTests
{
	[Fact]
	public void InlineFormInsertReachesTheTechnologyPackage()
	{
		HostModel model = new HostModel();
		HostRobot robot = new HostRobot();
		robot.KRLVariables["$MODE_OP"] = new VariableInfo("$MODE_OP", "#T1");
		TechPackagePlugIn techPackage = new TechPackagePlugIn();
		ParameterListPlugIn parameterList = new ParameterListPlugIn();
		HostPlugInLoader loader = new HostPlugInLoader();
		loader.Add(PlugInRole.Technology, () => techPackage);
		loader.Add(PlugInRole.ParameterList, () => parameterList);
		model.AddService(typeof(IRobot), robot);
		model.AddService(typeof(IPlugInLoader), loader);
		model.Commands.UserKeyBar = new AxNewUserKeyBar();
		new TechPackageCommands().Connect(model);

		Assert.IsType<TechPackImpl>(model.GetService(typeof(ITechPackageManager)));
		model.Commands.Invoke(new ModulProcIdentifyer("INLINEFORM", 2010, "ARCTECH;ARC_ON;WELD"));
		Assert.Contains("InsertCmd ARCTECH ARC_ON WELD False", techPackage.Calls);
	}
}
