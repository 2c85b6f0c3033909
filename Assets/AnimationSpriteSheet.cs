/*
 * Plays a sprite-sheet animation by showing one cell of a uvX-by-uvY grid on the main texture,
 * chosen from elapsed time and fps.
 */
using System;
using UnityEngine;

[Serializable]
public partial class AnimationSpriteSheet : MonoBehaviour
{
	public int uvX;
	public int uvY;
	public float fps;
	public virtual void  Update()
	{
		// Calculate index
		int index = (int) (Time.time * fps);
		
		// Repeat when exhausting all frames
		index = index % (uvX * uvY);
		
		Vector2 size = new Vector2(1.0f / uvX, 1.0f / uvY);
		int row = index % uvX;
		int col = index / uvX;
		// Cells run left to right, starting with the top row; with a 4x2 grid, index 5 gives
		// offset (0.25, 0).
		Vector2 offset = new Vector2 (row * size.x, 1.0f - size.y - col * size.y);
		GetComponent<Renderer>().material.SetTextureOffset ("_MainTex", offset);
		GetComponent<Renderer>().material.SetTextureScale ("_MainTex", size);
	}
	
	public virtual void  Main()
	{
	}
	public AnimationSpriteSheet()
	{
		uvX = 4;
		uvY = 2;
		fps = 24.0f;
	}
}
