/*
 * Shows a character's max HP, attack and defence after growth on one sprite, plus optional growth
 * figures with plus signs. SetActiveAndStart stores the result and sets Init, and the next player
 * update draws the three after-values. SetAddVisible sets Playing, and the following update draws
 * the growth figures. A level-up at level 40 or below plays the sprite animation forward with the
 * plus signs shown. Otherwise the animation starts at frame 0 and is paused, with the plus signs
 * hidden.
 */
using UnityEngine;

public class ResultAbilityRoot : LocalMono {

	/// <summary>
	/// Each state does its drawing on one update and then falls back to None.
	/// </summary>
	enum LocalState{None,Init,Playing}
	
	/// <summary>
	/// This is set by SetActiveAndStart and read on later updates, so it must be set before either
	/// state runs.
	/// </summary>
	PlayGrowExpResult result;
	
	LocalState lState;
	
	public SsSprite MainSprite;
	
	public static void SetMaxHPProc ( SsSprite Target, int mhp )
	{
		// Five digit values go to the parts from ten-thousands to ones, all drawn from the same
		// source area.
		int[] mhpAry = mhp.SplitToTrimmedDigit(5);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_hp_10000",752,208,24,mhpAry[0]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_hp_1000",752,208,24,mhpAry[1]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_hp_100",752,208,24,mhpAry[2]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_hp_10",752,208,24,mhpAry[3]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_hp_1",752,208,24,mhpAry[4]);
		
	}
	public static void SetAttackProc ( SsSprite Target, int mhp )
	{
		int[] mhpAry = mhp.SplitToTrimmedDigit(5);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_at_10000",752,208,24,mhpAry[0]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_at_1000",752,208,24,mhpAry[1]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_at_100",752,208,24,mhpAry[2]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_at_10",752,208,24,mhpAry[3]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_at_1",752,208,24,mhpAry[4]);
		
	}
	public static void SetDefenceProc ( SsSprite Target, int mhp )
	{
		int[] mhpAry = mhp.SplitToTrimmedDigit(5);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_df_10000",752,208,24,mhpAry[0]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_df_1000",752,208,24,mhpAry[1]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_df_100",752,208,24,mhpAry[2]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_df_10",752,208,24,mhpAry[3]);
		Target.SetPictAreaTemporaryForTrimmedDigit("num_df_1",752,208,24,mhpAry[4]);
		
	}
	
	protected void SetMaxHP( int mhp )
	{
		SetMaxHPProc(MainSprite,mhp);
	}
	protected void SetMaxHPGrowth( int mhp)
	{
		// Zero or negative growth hides the HP growth digits and draws nothing else.
		if ( mhp <= 0 )
		{
			SetGrowthHPForceVisible(MainSprite,false);
			return;
		}
		
		// Growth uses three digit parts, for hundreds, tens and ones, taken from a different
		// source area than the totals.
		int[] growMaxAry = mhp.SplitToTrimmedDigit(3);

		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_hp_+100",630,112,16,growMaxAry[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_hp_+10",630,112,16,growMaxAry[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_hp_+1",630,112,16,growMaxAry[2]);
	}
	
	protected void SetAttack( int mhp )
	{
		SetAttackProc(MainSprite,mhp);
	}
	protected void SetAttackGrowth( int mhp)
	{

		if ( mhp <= 0 )
		{
			SetGrowthAttForceVisible(MainSprite,false);
			return;
		}
		
		int[] growMaxAry = mhp.SplitToTrimmedDigit(3);
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_at_+100",630,112,16,growMaxAry[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_at_+10",630,112,16,growMaxAry[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_at_+1",630,112,16,growMaxAry[2]);
	}
	
	protected void SetDefence( int mhp )
	{
		SetDefenceProc(MainSprite,mhp);
	}
	protected void SetDefenceGrowth( int mhp)
	{

		if ( mhp <= 0 )
		{
			SetGrowthDfForceVisible(MainSprite,false);
			return;
		}
		
		int[] growMaxAry = mhp.SplitToTrimmedDigit(3);
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_df_+100",630,112,16,growMaxAry[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_df_+10",630,112,16,growMaxAry[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("num_df_+1",630,112,16,growMaxAry[2]);
	}
	public void SetPlusSignVisible(bool v) {
		SetPlusSignVisibleProc(MainSprite, v);
	}
	
	/// <summary>
	/// Switches the plus signs and all three growth digit groups together. The Growth setters can
	/// then hide a single group whose value is not positive.
	/// </summary>
	public static void SetPlusSignVisibleProc ( SsSprite Target, bool v )
	{
		SetGrowthPlusForceVisible(Target, v);
		SetGrowthHPForceVisible(Target, v);
		SetGrowthAttForceVisible(Target, v);
		SetGrowthDfForceVisible(Target, v);
		
	}
	
	private static void SetGrowthPlusForceVisible( SsSprite Target,bool v )
	{
		Target.SetForceVisible("+03",v);
		Target.SetForceVisible("+02",v);
		Target.SetForceVisible("+01",v);	
	}
	private static void SetGrowthHPForceVisible( SsSprite Target, bool v )
	{
		Target.SetForceVisible("num_hp_+100",v);
		Target.SetForceVisible("num_hp_+10",v);
		Target.SetForceVisible("num_hp_+1",v);	
	}
	private static void SetGrowthAttForceVisible( SsSprite Target, bool v )
	{
		Target.SetForceVisible("num_at_+100",v);
		Target.SetForceVisible("num_at_+10",v);
		Target.SetForceVisible("num_at_+1",v);	
	}
	private static void SetGrowthDfForceVisible( SsSprite Target, bool v )
	{
		Target.SetForceVisible("num_df_+100",v);
		Target.SetForceVisible("num_df_+10",v);
		Target.SetForceVisible("num_df_+1",v);	
	}
	
	protected override void OnPlayerUpdate ()
	{
		base.OnPlayerUpdate ();
		// Values are redrawn only after SetActiveAndStart or SetAddVisible sets a state, because
		// each case resets the state to None.
		switch ( lState )
		{
		case LocalState.Init:
			SetMaxHP( this.result.AfterMaxHP );
			SetAttack( this.result.AfterAttack );
			SetDefence(this.result.AfterDefence );
			lState = LocalState.None;
			break;
		case LocalState.Playing:
			SetMaxHPGrowth(this.result.MaxHPGrowth);
			SetAttackGrowth(this.result.MaxAtkGrowth);
			SetDefenceGrowth(this.result.MaxDefrowth);
			lState = LocalState.None;
			break;
		}
	}

	public void SetAddVisible()
	{
		lState = LocalState.Playing;
	}
	public void SetActiveAndStart ( PlayGrowExpResult growth ,System.Action onfinished )
	{
		this.gameObject.SetActive(true);
		MainSprite.gameObject.SetActive(true);

		result = growth;
		lState = LocalState.Init;
		// The growth argument must not be null, because its fields are read here and on later
		// updates.
		if ( growth.IsLevelUp && growth.AfterLv <= 40)
		{
			MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
			LssProc.PlayOnce(MainSprite,MainSprite.Animation, delegate{
				onfinished();
			});
			SetPlusSignVisible(true);
		}
		else
		{
			
			// The sprite is put at frame 0 and paused right after play starts. In both branches
			// onfinished is tied to the end of the animation.
			MainSprite.AnimFrame = 0;
		    LssProc.PlayOnce(MainSprite,MainSprite.Animation, delegate{
				onfinished();
			});
			LssProc.SetPauseSafety(MainSprite,true);
			SetPlusSignVisible(false);
		}

	}
}
