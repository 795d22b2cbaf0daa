/*
 * Shows a damage number as digit parts on MainSprite, then plays its animation once. Each public
 * Play method sets the animation and calls PlayNumber with a mode. The mode selects the texture
 * row, column and digit width. Leading zeros are dropped, the shown digits fill parts from
 * e_damage_1, and the object is shifted right by the width of the unused slots. An enemy
 * weak-attribute hit also draws a three-digit sub value. When the animation finishes, the caller's
 * callback runs and the object is released. OnStart hides the sprite unless SetSkipOnStartDisable
 * was called after OnAwake, which clears the flag.
 */
using UnityEngine;
using System;

public class DamageDigitsComponent : DEGameObject
{
	//
	//-- Properties ---------------------------------------
	//
	public SsSprite MainSprite = null;

	public SsAnimation PlayerDigitAnime = null;
	public SsAnimation PlayerGuardedAnime = null;

	public SsAnimation EnemyDigitAnime = null;
	public SsAnimation EnemyCriticalAnime = null;
	public SsAnimation EnemyWeakAttrDigitAnime = null;
	
	/// <summary>
	/// None matches no case in PlayNumber, so it would take the defaults there.
	/// </summary>
	enum DamageMode
	{
		None,
		ToCharNormal,
		ToCharGuard,
		ToEnemyNormal,
		ToEnemyCritical,
		ToEnemyAttr,
	}
	
	//
	//-- READ/WRITE --
	//
	private bool skipOnStartDisable;

	//
	//-- Unity event functions ----------------------------
	//

	//
	public void SetSkipOnStartDisable()
	{
		// Takes effect only between OnAwake, which resets the flag, and OnStart, which reads it.
		skipOnStartDisable = true;
	}

	//
	protected override void OnAwake()
	{
		base.OnAwake();
		
		skipOnStartDisable = false;
	}

	/// <summary>
	/// On Start : call only once
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();
		
		if (skipOnStartDisable == false) {
			MainSprite.SetGameObjectActive(false);
		}
	}


	//
	//-- Main methods ----------------------------
	//
	public void PlayPlayerGuardNumber(int num, System.Action onAnimeFinished)
	{
		MainSprite.Animation = PlayerGuardedAnime;
		PlayNumber(num, 0, DamageMode.ToCharGuard, onAnimeFinished);
	}

	
	public void PlayPlayerNormalNumber(int num, System.Action onAnimeFinished)
	{
		MainSprite.Animation = PlayerDigitAnime;
		PlayNumber(num, 0, DamageMode.ToCharNormal, onAnimeFinished);
	}

	
	public void PlayEnemyNormalNumber(int num, System.Action onAnimeFinished)
	{
		MainSprite.Animation = EnemyDigitAnime;
		PlayNumber(num, 0, DamageMode.ToEnemyNormal, onAnimeFinished);
	}
	
	public void PlayEnemyCriticalNumber(int num, System.Action onAnimeFinished)
	{
		MainSprite.Animation = EnemyCriticalAnime;
		PlayNumber(num, 0, DamageMode.ToEnemyCritical, onAnimeFinished);
	}
	
	/// <summary>
	/// sub is the extra attribute number drawn in the three e_damage_el_num parts.
	/// </summary>
	public void PlayEnemyWeakAttrDigitNumber(int num, int sub, System.Action onAnimeFinished)
	{
		MainSprite.Animation = EnemyWeakAttrDigitAnime;
		PlayNumber(num, sub, DamageMode.ToEnemyAttr, onAnimeFinished);
	}
	
	private void PlayNumber(int num, int sub, DamageMode dm, System.Action onAnimeFinished)
	{
		// - setting
		int uvY = 0;
		// Player guard digits come from row 240 and are 16 wide, and all other modes use row 0;
		// the column picks the digit set, with critical digits 32 wide.
		switch(dm) {
		case DamageMode.ToCharGuard:		uvY = 240; break;
		case DamageMode.ToCharNormal:		uvY = 0; break;
		case DamageMode.ToEnemyNormal:		uvY = 0; break;
		case DamageMode.ToEnemyCritical:	uvY = 0; break;
		case DamageMode.ToEnemyAttr:		uvY = 0; break;
		}

		int uvX = 384; //X position on UV
		switch(dm) {
		case DamageMode.ToCharGuard:		uvX = 384; break;
		case DamageMode.ToCharNormal:		uvX = 384; break;
		case DamageMode.ToEnemyNormal:		uvX = 496; break;
		case DamageMode.ToEnemyCritical:	uvX = 448; break;
		case DamageMode.ToEnemyAttr:		uvX = 416; break;
		}

		int width = 24;
		switch(dm) {
		case DamageMode.ToCharGuard:		width = 16; break;
		case DamageMode.ToCharNormal:		width = 24; break;
		case DamageMode.ToEnemyNormal:		width = 24; break;
		case DamageMode.ToEnemyCritical:	width = 32; break;
		case DamageMode.ToEnemyAttr:		width = 24; break;
		}

		// - play!
		int[] digit = SystemExt.SplitToDigit(num, 8);

		// Index 0 is treated as the most significant digit, so 305 fills parts 1 to 3 with 3, 0, 5
		// and keeps the inner zero; 0 itself shows no digit and leaves j at 0.
		bool topZero = true;
		int j = 0;
		for(int i = 0; i < 8; ++i) {
			if(topZero && digit[i] == 0) {
				continue;
			}
			topZero = false;
			
			string namePart = "e_damage_" + (j+1).ToString();
			MainSprite.SetPictAreaTemporaryForDigit(namePart, uvY, uvX, width, digit[i]);
			MainSprite.ResetForceVisible(namePart);
			++j;
		}

		// - adjust the numbers pos to right
		int disappearWidth = 24;
		switch(dm) {
		case DamageMode.ToCharGuard:		disappearWidth = 16; break;
		case DamageMode.ToCharNormal:		disappearWidth = 24; break;
		case DamageMode.ToEnemyNormal:		disappearWidth = 24; break;
		case DamageMode.ToEnemyCritical:	disappearWidth = 32; break;
		case DamageMode.ToEnemyAttr:		disappearWidth = 24; break;
		}
		// For example, 3 digits at width 24 move the object 5 * 24 = 120 right, relative to its
		// current position.
		int translateX = (8 - j) * disappearWidth;
		transform.Translate( translateX, 0, 0);

		// - digit [ j + 1 , 8 ]
		for(; j < 8; ++j) {
			string namePart = "e_damage_" + (j+1).ToString();
			MainSprite.SetForceVisible(namePart, false);
		}

		// - special : attr digit
		if(dm == DamageMode.ToEnemyAttr) {
			// The attribute value is drawn in its own small 16-wide digits at row 240, column 400.
			uvY = 240;
			uvX = 400;
			width = 16;

			//digit.
			int[] digitAttr = SystemExt.SplitToTrimmedDigit(sub, 3);
			for(int i = 0; i < 3; ++i) {
				string namePart = string.Format("e_damage_el_num_{0:D2}", (i + 1));
				MainSprite.SetPictAreaTemporaryForTrimmedDigit(namePart, uvY, uvX, width, digitAttr[i]);
				MainSprite.ResetForceVisible(namePart);
			}
		}

		// - play all
		MainSprite.SetGameObjectActive(true);
		// Restarts from frame 0 and plays forward once, so the finish handler fires a single time.
		MainSprite.AnimFrame = 0.0f;
		MainSprite.PlayCount = 1;
		MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
		MainSprite.AnimationFinished = (sss) => {
			// onAnimeFinished is invoked without a null check, so callers must pass a delegate.
			onAnimeFinished.Invoke();
			ReleaseOnLastUpdate();
		};
		
		MainSprite.Play();
	}
	
	
}
