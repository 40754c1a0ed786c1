// Stand-in for the Facebook SDK (IAppLinkResult: the app link the SDK reports).
namespace Facebook.Unity
{
	public interface IAppLinkResult
	{
		string Url { get; }
	}
}
