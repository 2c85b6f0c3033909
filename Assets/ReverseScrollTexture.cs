/*
 * Scrolls the renderer's main texture horizontally by elapsed time.
 */
using System;
using UnityEngine;

[Serializable]
public partial class ReverseScrollTexture : MonoBehaviour
{
	public float Speed;
	public virtual void  FixedUpdate()
	{
		float x = Time.time * - Speed;
		// Negating x makes the offset positive, for example 0.5 after 2 seconds at Speed 0.25.
		GetComponent<Renderer>().material.mainTextureOffset = new Vector2(- x, 0);
	}
	public virtual void  Main()
	{
	}
	public ReverseScrollTexture()
	{
		Speed = 0.25f;
	}
}
