/*
 * Passes each AnimFinished call on to whatever OnAnimFinished delegate is assigned.
 */
using UnityEngine;

public class AnimKiller : MonoBehaviour
{
	
	public delegate void dOnAnimFinished();
	public dOnAnimFinished OnAnimFinished;
	
	public void AnimFinished()
	{
		if (OnAnimFinished != null)
		{
			OnAnimFinished();
		}
	}
}
