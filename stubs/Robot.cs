// Stand-in for the host: the robot and its KRL variables, which the host sets.
using System;
using System.Collections.Generic;
using BelneVel.KRCModel.Robot.Variables;

namespace BelneVel.KRCModel.Robot
{
	public interface IRobot
	{
		Dictionary<string, VariableInfo> KRLVariables { get; }
	}

	public class HostRobot : IRobot
	{
		public Dictionary<string, VariableInfo> KRLVariables { get; } = new Dictionary<string, VariableInfo>();
	}
}

namespace BelneVel.KRCModel.Robot.Variables
{
	public class VariableInfo
	{
		private readonly string name;
		private string value;

		public VariableInfo(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public event EventHandler Changed;

		public string ConvertToString(bool withType)
		{
			return value;
		}

		// the robot sets a new value
		public string Value
		{
			set
			{
				this.value = value;
				Console.WriteLine("Robot: " + name + " = " + value);
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
