/*
 * A character with a random text color that waits until its x position reaches the scene's main
 * character, then asks the scene for a message and flies right and upward while spinning until it
 * passes the camera's view. SetScene must be called before the first update, because both states
 * read the scene's main character.
 */
using UnityEngine;

using System;


public class CharScript : LocalMono
{
	enum LocalState
	{
		None,
		LeftToRight,
		Crashing,
	}
	
	LocalState state;
	
	AnchorTest scene;
	
	float velY;
	
	public void SetScene(AnchorTest anchorTest)
	{
		scene = anchorTest;
	}
	
	protected override void OnStart()
	{
		base.OnStart();
		
		GetComponent<TextMesh>().color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, 1f);
		
		state = LocalState.LeftToRight;
	}
	
	public void SetSize(float rad)
	{
		transform.localScale = new Vector3(rad, rad, 1f);
	}
	
	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();
		
		switch (state)
		{
		case LocalState.LeftToRight:
		{
			var cur = transform.localPosition;
			
			if (cur.x <= scene.MainChar.transform.localPosition.x)
			{
				scene.CreateMessage();
				// The integer overload excludes the upper bound, so velY is 8 to 23, and it stays
				// constant for the whole flight.
				velY = UnityEngine.Random.Range(8, 24);
				state = LocalState.Crashing;
			}
		}
			break;
		case LocalState.Crashing:
		{
			var cur = transform.localPosition;
			
			cur.x += (16f + scene.MainChar.Speed);
			cur.y += velY;
			
			transform.localPosition = cur;
			
			transform.Rotate2D(-16f);
			
			if (cur.x > Camera.main.transform.localPosition.x + 640f)
			{
				DestroyOnLateUpdate();
			}
		}
			break;
		}
	}
}
