/// <summary>
/// Holds two integer counters, registerSended and startSended, with no behavior.
/// </summary>
public class FlogsSendedData
{
	public int registerSended;
	public int startSended;
}
