/*
 * Shows a countdown to a Unix-epoch millisecond deadline as zero-padded hours, minutes and seconds
 * in three child text labels, refreshed every frame. When the deadline passes it raises
 * TimerFinished once for that deadline and stops updating the labels.
 */
using UnityEngine;

public class CogCountdownTimerController : CogMonoBehaviour {
	public delegate void TimerFinishedDelegate();
	
	/// <summary>
	/// Deadline in milliseconds since 1970-01-01 UTC; giving it a new value re-arms the finished
	/// callback.
	/// </summary>
	public long EndTimeMilis = -1;
	public TimerFinishedDelegate TimerFinished;
	
	/// <summary>
	/// Remembers the deadline for which TimerFinished already fired, so the callback runs once per
	/// EndTimeMilis value rather than on every later frame.
	/// </summary>
	private long _finishedEndTimeMilis = long.MinValue;
	
	private CogTextMesh _hoursLabel;
	private CogTextMesh _minutesLabel;
	private CogTextMesh _secondsLabel;
	
	protected override void Start() {
		base.Start();

        Debug.LogWarning("[WARN] TIME FORMAT NEEDS LOCALIZED");

		_hoursLabel = transform.FindChild("HoursLabel").GetComponent<CogTextMesh>();
		_minutesLabel = transform.FindChild("MinutesLabel").GetComponent<CogTextMesh>();
		_secondsLabel = transform.FindChild("SecondsLabel").GetComponent<CogTextMesh>();
	}
	
	protected override void Update () {
		// With no TimerFinished subscriber the labels are not updated at all.
		if (_hoursLabel == null || _minutesLabel == null || _secondsLabel == null || TimerFinished == null) {
			return;
		}
		
		long currentTimeMilis = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
		
		long timeDiffMilis = EndTimeMilis - currentTimeMilis;
		
		if (timeDiffMilis <= 0) {
			if (_finishedEndTimeMilis != EndTimeMilis) {
				_finishedEndTimeMilis = EndTimeMilis;
				TimerFinished();
			}
			return;
		}

        // Hours are not wrapped at 24. Example: 3,723,000 ms left gives 1 hour, 2 minutes and 3
        // seconds, shown as "01", "02", "03".
        int hours = (int)(timeDiffMilis / 3600000);
        int minutes = (int)(timeDiffMilis / 60000 % 60);
		int seconds = (int)(timeDiffMilis / 1000 % 60);
		
		_hoursLabel.SetPreParsedText(hours.ToString("00"));
		_minutesLabel.SetPreParsedText(minutes.ToString("00"));
		_secondsLabel.SetPreParsedText(seconds.ToString("00"));
	}
}
