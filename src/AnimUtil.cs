/*
 * Raises OnAnimFinished from one of two frame hooks: AnimFrameLast when IsLastFrameInteresting is
 * true, and AnimFrameZero otherwise.
 */
using UnityEngine;

public class AnimUtil : MonoBehaviour
{
	public delegate void dOnAnimFinished();
	public event dOnAnimFinished OnAnimFinished;
	
	/// <summary>
	/// Defaults to false, so AnimFrameZero raises the event until the flag is set.
	/// </summary>
	private bool isLastFrameInteresting;
	
	public bool IsLastFrameInteresting
	{
		set
		{
			isLastFrameInteresting = value;
		}
	}
	
	public void AnimFrameLast()
	{
		if (isLastFrameInteresting)
		{
			if (OnAnimFinished != null)
			{
				OnAnimFinished();
			}
		}
	}
	
	public void AnimFrameZero()
	{
		if (!isLastFrameInteresting)
		{
			if (OnAnimFinished != null)
			{
				OnAnimFinished();
			}
		}
	}
}
