/// <summary>
/// An object whose ongoing work can be stopped by calling cancel.
/// </summary>
public interface ICancelable
{
	void cancel();
}
