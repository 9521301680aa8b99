/*
 * Bundles start-up parameters in public fields: an application path, argument arrays, four flags,
 * x and y values and extra arguments.
 */
namespace UnigineApp.Messaging.Command.Invokeable
{

public class InitializeTask : AbstractUnityTask {

	public string appPath;
	public string[] arguments;
	public bool doVR;
	public bool doOculus;
	public bool doVive;
	public bool doIceScapes;
	public int x;
	public int y;
	public string[] otherArguments;

	/// <summary>
	/// Stores the arrays as given, so later changes to the passed arrays show through these fields.
	/// </summary>
	public InitializeTask(string appPath, string[] arguments, bool doVR, bool doOculus, bool doVive, bool doIceScapes, int x, int y, string[] otherArguments)
	{
		this.appPath = appPath;
		this.arguments = arguments;
		this.doVR = doVR;
		this.doOculus = doOculus;
		this.doVive = doVive;
		this.doIceScapes = doIceScapes;
		this.x = x;
		this.y = y;
		this.otherArguments = otherArguments;
	}

	public override void Execute()
	{
	}
}

}
