/*
 * Scrolls the renderer's main texture vertically, recomputing its offset from elapsed time on each
 * physics step.
 */
using System;
using UnityEngine;

[Serializable]
public partial class AnimationScrollTexture : MonoBehaviour
{
	public float Speed;
	public virtual void  FixedUpdate()
	{
		// The offset grows negative over time; at Speed 0.25, y is -1 after 4 seconds.
		float y = Time.time * - Speed;
		GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, y);
	}
	public virtual void  Main()
	{
	}
	public AnimationScrollTexture()
	{
		Speed = 0.25f;
	}
}
