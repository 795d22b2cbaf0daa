/*
 * Animates a level and experience readout after a character gains experience. SetActiveAndStart
 * turns the before and after values into fractional levels from the cumulative totals in
 * CharactorMaster, then starts both sprite animations. When the gauge sprite's animation ends, its
 * callback moves the state to Increasing, or to CounterStop above level 40. In Increasing, each
 * player update advances one of 120 frames, redraws the level, the numbers and the gauge, and
 * fires OnLevelUpCallback as the level rises. On the last frame it shows the final values and
 * fires OnAnimationFinished.
 */
using UnityEngine;

public class LvExpComponent : LocalMono {

	int charIdForMaster;
	int beforeLv;
	int afterLv;
	/// <summary>
	/// Progress through the current level from 0 to 1, taken from the cumulative experience totals
	/// of the level below and the current level.
	/// </summary>
	float beforeExpRate;
	float afterExpRate;
	int beforeExp;
	int afterExp;
	float unitExp;
	
	const int GaugeAnimeFrame = 120;


	enum LocalState {
		None, DisplayIn, 
		Increasing, Finish,CounterStop,
	}
	
	LocalState state;
	
	int IncreasingFrame;
	
	/// <summary>
	/// Fractional levels added per frame. For example, going from level 3 at 0.8 to level 5 at 0.2
	/// is a gain of 1.4 levels, which gives 1.4/120 per frame.
	/// </summary>
	float incrUnit;

	public SsSprite LvSprite;
	public SsSprite ExpSprite;


	/// <summary>
	/// Highest level already announced. It starts at beforeLv, so each higher level fires
	/// OnLevelUpCallback once.
	/// </summary>
	int prevLevelNo;

	public System.Action OnAnimationFinished = ()=>{};

	public System.Action OnLevelUpCallback = ()=>{};
	
	public void SetActiveAndStart( PlayGrowExpResult pr ) {
		
		
		this.state= LocalState.None;
		IncreasingFrame=0;
		this.gameObject.SetActive(true);
		LvSprite.gameObject.SetActive(true);
		ExpSprite.gameObject.SetActive(true);
		LssProc.PlayOnce(LvSprite,LvSprite.Animation, delegate {
		});
		
		if ( pr==null )
		{
			// Debug
			this.charIdForMaster = -1;
			afterLv= 5;
			beforeLv = 3;
			
			afterExpRate = 0.2f;
			beforeExpRate = 0.8f;
			incrUnit = ( afterLv+afterExpRate-(beforeLv+beforeExpRate) )/GaugeAnimeFrame;	
			
		}
		else
		{
			this.charIdForMaster = pr.CharIdForMaster;
			this.afterLv = pr.AfterLv;
			this.beforeLv = pr.BeforeLv;
			
			this.afterExp= pr.AfterExp;
			this.beforeExp = pr.BeforExp;
			unitExp = (float)(afterExp - beforeExp)/(float)GaugeAnimeFrame;
			
			// TotalExpWork at level-1 and at level bracket the level. The rate is (exp -
			// lower)/(upper - lower), so lower 100, upper 300 and exp 200 give 0.5.
			int truthBeforeReq = CharactorMaster.GetEntry( pr.CharIdForMaster, beforeLv-1).TotalExpWork;
			int truthAfterReq = CharactorMaster.GetEntry( pr.CharIdForMaster, beforeLv).TotalExpWork;
			
			// Equal totals would give a zero divisor, so the rate is taken as 0.
			if ( (truthAfterReq-truthBeforeReq)==0 ) {
				beforeExpRate = 0.0f;
			}
			else
			{
				beforeExpRate=((float)(pr.BeforExp - truthBeforeReq)/(float)(truthAfterReq-truthBeforeReq));
			}
			
			
			truthBeforeReq = CharactorMaster.GetEntry( pr.CharIdForMaster, afterLv-1).TotalExpWork;
			truthAfterReq = CharactorMaster.GetEntry( pr.CharIdForMaster, afterLv).TotalExpWork;
			
			if ( (truthAfterReq-truthBeforeReq)==0 ) {
				afterExpRate=0.0f;
			}
			else
			{
				afterExpRate=(((float)pr.AfterExp-(float)truthBeforeReq)/(float)(truthAfterReq-truthBeforeReq));
			}
			incrUnit = ( afterLv+afterExpRate-(beforeLv+beforeExpRate) )/120f;
		}
		// State stays None until this animation ends, so the gauge does not move before then.
		LssProc.PlayOnce(ExpSprite,ExpSprite.Animation, delegate {
			if ( afterLv>40 )
			{
				state = LocalState.CounterStop;
			}
			else
			{
				state = LocalState.Increasing;
			}
		});
		prevLevelNo = beforeLv;
	}
	
	public void SetExpNumber( int left, int right )
	{
		SetExpNumberProc( this.ExpSprite, left, right );
	}
	
	public static void SetExpNumberProc ( SsSprite target, int left, int right )
	{
		// Each number is split into five digit values, and each value is drawn into its own named
		// part, from ten-thousands down to ones.
		int[] leftAry = left.SplitToTrimmedDigit(5);
		int[] rightAry = right.SplitToTrimmedDigit(5);
		
		target.SetPictAreaTemporaryForTrimmedDigit("num_10000_l",0,552,16, leftAry[0] );
		target.SetPictAreaTemporaryForTrimmedDigit("num_1000_l",0,552,16, leftAry[1] );
		target.SetPictAreaTemporaryForTrimmedDigit("num_100_l",0,552,16, leftAry[2] );
		target.SetPictAreaTemporaryForTrimmedDigit("num_10_l",0,552,16, leftAry[3] );
		target.SetPictAreaTemporaryForTrimmedDigit("num_1_l",0,552,16, leftAry[4] );
		
		target.SetPictAreaTemporaryForTrimmedDigit("num_10000_r",0,552,16, rightAry[0] );
		target.SetPictAreaTemporaryForTrimmedDigit("num_1000_r",0,552,16, rightAry[1] );
		target.SetPictAreaTemporaryForTrimmedDigit("num_100_r",0,552,16, rightAry[2] );
		target.SetPictAreaTemporaryForTrimmedDigit("num_10_r",0,552,16, rightAry[3] );
		target.SetPictAreaTemporaryForTrimmedDigit("num_1_r",0,552,16, rightAry[4] );
	}
	
	public void SetLvNumber( int lv )
	{
		SetLvNumberProc(this.LvSprite, lv );
	}
	
	public static void SetLvNumberProc( SsSprite target, int lv )
	{
		if ( lv >= 40 )
		{
			target.SetForceVisible("lv_max",true);
		}
		else
		{
			target.SetForceVisible("lv_max",false);
		}
		// Each digit picks its cell by moving the source X 40 pixels per digit value. Level 27
		// uses X 80 for the tens and X 280 for the ones.
		target.SetPictAreaTemporary("num_10",0+40*(lv%100/10), 576);
		target.SetPictAreaTemporary("num_1",0+40*(lv%10/1), 576);
	}
	
	public void FinishImmediate()
	{
		// The next update increments past 120, so the final-frame branch runs at once.
		IncreasingFrame = GaugeAnimeFrame;
	}
	protected override void OnPlayerUpdate ()
	{
		base.OnPlayerUpdate ();
		
		switch ( state )
		{
		case LocalState.Increasing:
			IncreasingFrame++;
			
			
			
			// This is the fractional level gained so far, starting from the old rate. The integer
			// part is the levels gained and the fraction is the gauge fill. For example, 0.8 plus
			// 0.6 gives 1.4, which is one level up with the gauge at 0.4.
			float increUpdateValue = beforeExpRate+IncreasingFrame*incrUnit;
			
			float expRate = (increUpdateValue-Mathf.Floor(increUpdateValue));
			
			int updateLv = (int)(increUpdateValue) + beforeLv;
			
			
			
			
			int reqExp=	CharactorMaster.GetEntry( charIdForMaster, updateLv).TotalExpWork;
			int prevReqExp = CharactorMaster.GetEntry( charIdForMaster, updateLv-1).TotalExpWork;
			
			if ( updateLv > prevLevelNo &&
				beforeLv<40 )
			{
				OnLevelUpCallback();
				prevLevelNo = updateLv;
			}
			
			// On the last frame it shows afterExp and afterLv, leaves the state at None so updates
			// stop, and then notifies the listener.
			if(IncreasingFrame >= GaugeAnimeFrame){
				this.state = LocalState.None;
				SetExpNumber(afterExp-prevReqExp,reqExp-prevReqExp);
				SetLvNumber(afterLv);
				
				
				// The gauge part's X scale runs from 0 to 33 as the rate goes from 0 to 1.
				ExpSprite.SetScaleXAllFrameTemporary("gauge",33.0f*(expRate));
				
				OnAnimationFinished();
				
				
				
			}else{
				// The displayed experience grows by unitExp per frame and is shown relative to the
				// current level's lower total.
				SetExpNumber(beforeExp-prevReqExp+(int)(unitExp*IncreasingFrame),reqExp-prevReqExp);
				SetLvNumber(updateLv);
				
				// The state switches to CounterStop when afterLv is above 40 or the interpolated
				// experience reaches 401334.
				if( afterLv>40 || (beforeExp+(int)(unitExp*IncreasingFrame))>= 401334 )
				{
					state = LocalState.CounterStop;
					
				}
				else
				{
					SetExpNumber(beforeExp-prevReqExp+(int)(unitExp*IncreasingFrame),reqExp-prevReqExp);
					SetLvNumber(updateLv);
					
				}
				ExpSprite.SetScaleXAllFrameTemporary("gauge",33.0f*(expRate));
				
				
			}
			
			break;
		// Every update in this state redraws fixed values: 49999 of 50000, level 40, and a gauge
		// scale just under 33.
		case LocalState.CounterStop:
			SetExpNumber(49999,50000);
			SetLvNumber(40);
			ExpSprite.SetScaleXAllFrameTemporary("gauge",32.99967f);
			break;
		}
	}
	public static void SetExpGauge( SsSprite target, int currentExp, int beforeReq, int afterReq )
	{
		int max = afterReq - beforeReq;
		
		int now = currentExp - beforeReq;
		
		// The fill is the share of the level's span already earned. For example, totals of 100 and
		// 300 with 250 experience give 0.75, which is a scale of 24.75.
		float rat = (float)now/(float)max;
		
		target.SetScaleXAllFrameTemporary("gauge",33.0f*rat);
		
	}
	public static void ForceSetExpGauge( SsSprite target, float rat )
	{
		target.SetScaleXAllFrameTemporary("gauge",33.0f*rat);
	}
	
}
