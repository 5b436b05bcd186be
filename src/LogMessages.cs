namespace BelneVel.TechPackageServices
{
	/// <summary>
	/// The ids of this plug-in's log book entries; it writes none so far.
	/// </summary>
	public enum LogMessages
	{
	}
}
