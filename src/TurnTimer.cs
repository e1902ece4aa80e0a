using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class TurnTimer : MonoBehaviour
{
	public AudioClip Clock10To0Sound;
	public AudioClip ClockReached20Sound;

	/// <summary>
	/// Static and shared by every instance. StartTurn converts it to whole seconds with an int
	/// cast.
	/// </summary>
	public static TimeLimits TargetTime { get; set; }
	private static float StartTime { get; set; }
	public static float RemainingTime { get; private set; }
	private static bool isPaused;
	public static bool IsPaused
	{
		get { return isPaused; }
		set 
		{ 
			// Repeated values are ignored so StartTime is only reset on a real change.
			if (value == isPaused) return;
			
			isPaused = value; 
			StartTime = Time.time;
		}
	}
    // subscribe to end turn for restart after end turn
	void OnEnable()
	{
		NativeWrapper.OnEndTurnExecuted += OnEndTurn;
	}

	void Update()
	{
		if (TargetTime != TimeLimits.Unlimited && !IsPaused)
		{
			float old = RemainingTime;
			RemainingTime -= Time.deltaTime;
			if (old > 0 && RemainingTime <= 0)
			{
				// The timer holds at zero until the next turn starts it, so a turn that runs out
				// is ended once and not again every frame while it is not a local player's.
				IsPaused = true;
				// Ends the turn locally in non-multiplayer games, or in multiplayer on a server
				// with no connections or when the current player is local.
				if (NativeWrapper.CurrentGameType != GameType.Multi || 
					(   NativeWrapper.CurrentGameType == GameType.Multi && 
					    (    ( Network.isServer && Network.connections.Length == 0 ) ||
					     PlayerInfos.IsCurrentPlayerLocal()
					    )
					)	
				)	
					Map.actualMap.OnEndTurn(true);
			}
			else PlaySound(old, RemainingTime);
		}
	}

	void OnDisable()
	{
		NativeWrapper.OnEndTurnExecuted -= OnEndTurn;
	}

	private void OnEndTurn()
	{
		StartTurn();
		IsPaused = false;
	}

	public static void StartTurn()
	{
		StartTime = Time.time;
		RemainingTime = (int)TargetTime;
	}

	private void PlaySound(float oldTime, float newTime)
	{
		if (SoundManager.Instance.EffectsVolume <= 0) return;
		audio.volume = SoundManager.Instance.EffectsVolume;

		// One warning as the time crosses 20, then a tick on each whole-second change from 10
		// down.
		if (oldTime >= 20 && newTime <= 20)
		{
			audio.PlayOneShot(ClockReached20Sound);
		}
		else if ((int) oldTime <= 10 && (int) oldTime != (int) newTime)
		{
			audio.PlayOneShot(Clock10To0Sound);
		}
	}
}
