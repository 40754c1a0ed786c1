using UnityEngine;
using UnityEngine.UI;


public class FPSCounter : MonoBehaviour
{
	private string _currentFps;
	/// <summary>
	/// Update interval.
	/// </summary>
	public float updateInterval = 0.5f;

	public Text TextFPS;

	private float accum; // FPS accumulated over the interval
	private int frames; // Frames drawn over the interval
	private float timeleft; // Left time for current interval

	void Update()
	{
		// Skips paused or zero-length frames, which would divide by zero below.
		if (Time.timeScale <= Mathf.Epsilon || Time.deltaTime <= Mathf.Epsilon)
			return;
		// Dividing by timeScale keeps the interval in unscaled time. accum sums per-frame FPS, so
		// frames at 50 and 25 FPS average to 37.5.
		timeleft -= Time.deltaTime / Time.timeScale;
		accum += Time.timeScale / Time.deltaTime;
		++frames;

		// Interval ended - update GUI text and start new interval
		if (timeleft <= 0.0 && TextFPS != null)
		{
			var fps = accum/frames;
			// display two fractional digits (f2 format)
			_currentFps = string.Format("FPS: {0:F2} ms: {1:F2}", fps, 1000/fps);

			// Below 10 FPS is red, below 30 is yellow, otherwise green.
			if(fps < 10)
				TextFPS.color = Color.red;
			else
				if(fps < 30)
					TextFPS.color = Color.yellow;
				else
					TextFPS.color = Color.green;

			timeleft = updateInterval;
			accum = 0.0F;
			frames = 0;

			TextFPS.text = _currentFps;
		}
	}
}
