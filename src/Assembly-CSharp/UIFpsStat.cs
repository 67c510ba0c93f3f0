/*
 * Draws an overlay with game time, wall-clock time, frame rate and logic update rate. Update times
 * frames with a high-resolution stopwatch, recomputes FPS over windows of a quarter of the target
 * frame count, and flags lag spikes. FixedUpdate measures the update rate every 15 fixed steps
 * into a 10-sample moving average and rewrites the game time every 60 steps. Text is written into
 * preallocated StringBuilders at fixed positions and copied to Text components only when a changed
 * flag is set.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIFpsStat : ManualBehaviour
{
	private void Awake()
	{
		this.fps = 0f;
		this.ups = 0f;
		// The templates fix character positions. In timeText, hours are at 0 (4 characters),
		// minutes at 5 and seconds at 8. In fpsText, fps is at 0 (3 characters) and ups at 6 (2
		// characters).
		this.timeText = new StringBuilder("0000:00:00", 12);
		this.fpsText = new StringBuilder("000 | 00", 12);
		this.amRealTimeText = new StringBuilder("00:00 AM", 12);
		this.pmRealTimeText = new StringBuilder("00:00 PM", 12);
		this.showFPS = false;
	}

	private void Start()
	{
		try
		{
			// If creating the stopwatch throws, watch stays null and all measuring is skipped;
			// only the display code runs.
			this.watch = new HighStopwatch();
		}
		catch
		{
		}
		if (this.watch != null)
		{
			this.counter_f = this.watch.Value;
			this.lastCounter_f = this.counter_f;
			this.lastCounter_u = this.counter_f;
		}
	}

	private void OnEnable()
	{
		if (this.watch != null)
		{
			// Counters are reset on enable so the time spent disabled is not measured as one long
			// frame.
			this.counter_f = this.watch.Value;
			this.lastCounter_f = this.counter_f;
			this.lastCounter_u = this.counter_f;
		}
		StringBuilderUtility.WriteUInt(this.timeText, 0, 4, 0U, 2, ' ');
		StringBuilderUtility.WriteUInt(this.timeText, 5, 2, 0U, 2, ' ');
		StringBuilderUtility.WriteUInt(this.timeText, 8, 2, 0U, 2, ' ');
		StringBuilderUtility.WritePositiveFloat(this.fpsText, 0, 3, 0f, 0, ' ');
		StringBuilderUtility.WritePositiveFloat(this.fpsText, 6, 2, 0f, 0, ' ');
	}

	private void Update()
	{
		if (this.watch != null)
		{
			double num = this.UpdateTime();
			if (this.lagTextTime > 0f)
			{
				this.lagTextTime -= (float)num;
			}
			if (this.lagTextTime < 0f)
			{
				this.lagTextTime = 0f;
			}
			// Lag is reported when a frame exceeds threshold (25 ms) and also 3.3 frame-times at
			// the current fps. At 60 fps the bound is 55 ms, so a 40 ms frame is not reported.
			// With fps 0 the bound is infinite, so nothing is reported before the first
			// measurement.
			if (num > this.threshold && GameMain.isRunning && num > 3.3f / this.fps)
			{
				this.lagText = "\r\nLag  " + (num * 1000.0).ToString("0.0") + " ms";
				this.lagTextTime = 1f;
			}
			// With a target of 60, fps is recomputed every 15 frames as frames divided by elapsed
			// seconds; 15 frames in 0.25 s gives 60. Results from the first 100 frames are not
			// stored.
			if ((float)(Time.frameCount - this.lastframe_f) >= (float)FPSController.targetFPS * 0.25f)
			{
				double num2 = (double)(this.watch.Value - this.lastCounter_f) / (double)this.watch.Frequency;
				float num3 = (float)(1.0 / num2 * (double)(Time.frameCount - this.lastframe_f));
				if (Time.frameCount > 100)
				{
					this.fps = num3;
					StringBuilderUtility.WritePositiveFloat(this.fpsText, 0, 3, this.fps, 0, ' ');
				}
				this.lastframe_f = Time.frameCount;
				this.lastCounter_f = this.watch.Value;
			}
			if (Input.GetKeyDown(KeyCode.F12) && Input.GetKey(KeyCode.LeftShift))
			{
				this.showFPS = !this.showFPS;
			}
		}
		bool isRunning = GameMain.isRunning;
		// The FPS line shows while running if Shift+F12 toggled it on, or if fps is between 0.1
		// and 27.
		bool flag = isRunning && (this.showFPS || (this.fps < 27f && this.fps > 0.1f));
		if (this.timeTextChanged)
		{
			uint num4 = (uint)DateTime.Now.Hour;
			uint num5 = (uint)DateTime.Now.Minute;
			// Converts to a 12-hour clock: hour 0 stays 0 with AM, 12 stays 12 with PM, and 13
			// becomes 1 with PM.
			bool flag2 = num4 < 12U;
			if (num4 > 12U)
			{
				num4 -= 12U;
			}
			StringBuilder stringBuilder = flag2 ? this.amRealTimeText : this.pmRealTimeText;
			StringBuilderUtility.WriteUInt(stringBuilder, 0, 2, num4, 2, ' ');
			StringBuilderUtility.WriteUInt(stringBuilder, 3, 2, num5, 2, ' ');
			this.timeTextComp.text = this.timeText.ToString();
			this.realTimeTextComp.text = stringBuilder.ToString();
			this.timeTextChanged = false;
		}
		// fpsTextChanged is set only in FixedUpdate, so this text refreshes at the update rate.
		// While a lag message is active, it is appended and the text is colored as low.
		if (flag && this.fpsTextChanged)
		{
			this.fpsTextComp.text = this.fpsText.ToString();
			this.fpsTextChanged = false;
			if (this.fps > 50f)
			{
				this.fpsTextComp.color = this.fpsNormalColor;
			}
			else
			{
				this.fpsTextComp.color = this.fpsLowColor;
			}
			if (this.lagTextTime > 0f)
			{
				this.fpsTextComp.color = this.fpsLowColor;
				Text text = this.fpsTextComp;
				text.text += this.lagText;
			}
		}
		if (this.timeTextComp.enabled != isRunning)
		{
			this.timeTextComp.enabled = isRunning;
		}
		if (this.fpsTextComp.enabled != flag)
		{
			this.fpsTextComp.enabled = flag;
			this.fpsTextLabel.enabled = flag;
		}
	}

	private void FixedUpdate()
	{
		if (this.watch != null)
		{
			// Runs every 15 fixed steps; samples of 72 or more are discarded, but the window still
			// resets. Each sample replaces the oldest of 10 slots, and the sum is divided by the
			// smaller of the sample count and 10. For example, samples 60, 58 and 62 average to
			// 60.
			if ((float)(this.frame_u - this.lastframe_u) >= 15f)
			{
				double num = (double)(this.watch.Value - this.lastCounter_u) / (double)this.watch.Frequency;
				float num2 = (float)(1.0 / num * (double)(this.frame_u - this.lastframe_u));
				if (Time.frameCount > 100 && num2 < 72f)
				{
					int num3 = this.upscnt++ % 10;
					float num4 = this.upsArr[num3];
					this.upsArr[num3] = num2;
					this.upsSum += num2 - num4;
					this.ups = this.upsSum / (float)((this.upscnt > 10) ? 10 : this.upscnt);
					StringBuilderUtility.WritePositiveFloat(this.fpsText, 6, 2, this.ups, 0, ' ');
					this.fpsTextChanged = true;
				}
				this.lastframe_u = this.frame_u;
				this.lastCounter_u = this.watch.Value;
			}
			if (this.frame_u % 60 == 0)
			{
				// Updates every 60 fixed steps. For example, a gameTime of 3725.4 seconds becomes
				// 1 hour, 2 minutes and 5 seconds.
				double num5 = GameMain.gameTime;
				uint num6 = (uint)num5;
				uint num7 = num6 / 3600U;
				uint num8 = num6 / 60U % 60U;
				uint num9 = num6 % 60U;
				StringBuilderUtility.WriteUInt(this.timeText, 0, 4, num7, 2, ' ');
				StringBuilderUtility.WriteUInt(this.timeText, 5, 2, num8, 2, ' ');
				StringBuilderUtility.WriteUInt(this.timeText, 8, 2, num9, 2, ' ');
				this.timeTextChanged = true;
			}
			this.frame_u++;
		}
	}

	/// <summary>
	/// Returns the seconds since the previous call and advances counter_f. It returns 0 without a
	/// stopwatch or with a zero frequency.
	/// </summary>
	private double UpdateTime()
	{
		if (this.watch == null || this.watch.Frequency == 0L)
		{
			return 0.0;
		}
		long num = this.counter_f;
		this.counter_f = this.watch.Value;
		return (double)(this.counter_f - num) / (double)this.watch.Frequency;
	}

	[SerializeField]
	private Text timeTextComp;

	[SerializeField]
	private Text realTimeTextComp;

	[SerializeField]
	private Text fpsTextLabel;

	[SerializeField]
	private Text fpsTextComp;

	private HighStopwatch watch;

	private long counter_f;

	private long lastCounter_f;

	private long lastCounter_u;

	public Color fpsNormalColor;

	public Color fpsLowColor;

	private int frame_u;

	private int lastframe_f;

	private int lastframe_u;

	public float fps;

	public float ups;

	private bool showFPS;

	private const int kHistCnt = 10;

	private float[] upsArr = new float[10];

	private float upsSum;

	private int upscnt;

	public double threshold = 0.02500000037252903;

	private string lagText = string.Empty;

	private StringBuilder timeText;

	private StringBuilder amRealTimeText;

	private StringBuilder pmRealTimeText;

	private StringBuilder fpsText;

	private bool timeTextChanged;

	private bool fpsTextChanged;

	private float lagTextTime;
}
