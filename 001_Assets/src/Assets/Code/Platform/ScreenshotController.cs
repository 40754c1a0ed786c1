/*
 * Stands in for the screenshot view controller by only logging when it is shown; me returns the
 * instance itself.
 */
namespace Platform
{
	public class ScreenshotController : IScreenshotController
	{
		private const string LogTag = "ScreenshotController";

		private readonly ILog _log;

		public ScreenshotController(ILog log)
		{
			_log = log;
		}

		public IScreenshotController me
		{
			get { return this; }
		}

		public void showViewController()
		{
			_log.Log(LogTag, "View controller shown");
		}
	}
}
