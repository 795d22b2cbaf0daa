/*
 * A companion that trails the Goshujin character through a state machine. DashForward moves at the
 * current speed. When more than 90 units behind it switches to Calibrating, which accelerates
 * until within 72. When closer than 72 it switches to CalibratingBack, which stops moving until
 * the gap exceeds 72. Both states return to DashForward with the speed matched. Escape runs left
 * with growing speed. The class also stacks treasure boxes by height and pauses or unpauses
 * treasure particles by box id.
 */
using UnityEngine;
using System.Collections.Generic;

public class Otomo : MovingChara {



	public List<Treasure> TreasureList = new List<Treasure>();
	private bool isCalibrating;
	private int BoxCount;

	private float boxHeight;



	public enum OtomoState
	{
		None,
		DashForward,
		CalibratiingDash,
		CalibratiingSlow,
		Escape,
	}
	private enum OtomoLocalState
	{
		None,
		Escaping
		
	}
	
	OtomoLocalState myState;

	private OtomoManager man;

	public override int Priority
    {
		get { return 3; }
    }

	/// <summary>
	/// Returns the height for the new box (current height plus 3), then raises the stack by 24 for
	/// ids 0 to 2 or 28 for id 3. Other ids add nothing. From a fresh start it returns 15 and the
	/// height becomes 36.
	/// </summary>
	public float AddBox(int id)
	{
		float ret = boxHeight;
		ret += 3;
		BoxCount ++;
		switch( id )
		{
		case 0: boxHeight += 24;break;
		case 1: boxHeight += 24;break;
		case 2: boxHeight += 24;break;
		case 3: boxHeight += 28;break;
		}
		return ret;
	}
	
	public void SetEscape()
	{
		man.Next(OtomoState.Escape);
	}


	 
	protected override void OnAwake ()
	{
		base.OnAwake ();
		isCalibrating = false;
		Speed = Goshujin.MaxWalkSpeed;
		SetSpritesToWalk();
		myState = OtomoLocalState.None;
		boxHeight = 12;

		man = new OtomoManager();
		man.Setup( this, OtomoState.DashForward );

	}
	public MovingChara Goshujin;
	public float GetDistanceToGoshujin()
	{
		// 追尾する
		return ( Goshujin.transform.position.x - transform.position.x );



	}


	public void AccelCalivbratingDash()
	{
		// The speed becomes at least 1.0078125 times Goshujin's and is never lowered here.
		// Example: Goshujin at 4 gives 4.03125.
		CurrentSpeed = Mathf.Max( Goshujin.CurrentSpeed * 1.0078125f , CurrentSpeed );
	}

	public void ResetSpeed()
	{
		CurrentSpeed = Goshujin.CurrentSpeed;
	}

	public void MoveAction()
	{

		transform.Translate( CurrentSpeed , 0 , 0 );

	}

	/// <summary>
	/// Only drives the state manager; the base OnFrame is not called.
	/// </summary>
	public override void OnFrame ()
	{
		man.Process();

	}
	public override void UIDisplayHP ()
	{
	}





	/// <summary>
	/// Only treasures with a box id above 0 follow b. All others are always unpaused.
	/// </summary>
	public void SetParticlePause( bool b){
		for(int i=0;i<TreasureList.Count;i++){
			if(TreasureList[i].treasureBoxId > 0 ){
				TreasureList[i].SetParticlePause(b);
			}else{
				TreasureList[i].SetParticlePause(false);
			}
		}

	}

	/// <summary>
	/// Treasures with a box id of 0 or less start paused. The rest are unpaused.
	/// </summary>
	public void SetTreasureParticle( Treasure t ){
		if( t.treasureBoxId > 0 ){
			t.SetParticlePause(false);
		}else{
			t.SetParticlePause(true);
		}
	}

	public class OtomoStateBase : StateBase<Otomo, OtomoState>
	{
	}
	class OtomoManager : BaseManager< Otomo , OtomoState>
	{
		protected override void SetupStates()
		{
			base.SetupStates();
			RegisterState( OtomoState.DashForward, new DashForward());
			RegisterState( OtomoState.CalibratiingDash, new Calibrating());
			RegisterState( OtomoState.CalibratiingSlow, new CalibratingBack());
			RegisterState( OtomoState.Escape, new Escape());
			
		}
		
	}
	
	public class DashForward : OtomoStateBase
	{
		public override void OnFrame ()
		{
			base.OnFrame ();
			Target.MoveAction();
			float dis = Target.GetDistanceToGoshujin();
			// Distances from 72 to 90 keep the plain dash.
			if( dis > 90 )
			{
				Next( OtomoState.CalibratiingDash );
				return;
			}
			if( dis < 72 )
			{
				Next( OtomoState.CalibratiingSlow );
				return;
			}

		}
	}

	public class Calibrating : OtomoStateBase
	{
		public override void OnFrame ()
		{
			base.OnFrame ();
			Target.MoveAction();
			if( Target.GetDistanceToGoshujin() <= 72 )
			{
				Target.ResetSpeed();
				Next( OtomoState.DashForward );
				return;
			}
			Target.AccelCalivbratingDash();
		}
	}


	public class CalibratingBack : OtomoStateBase
	{
		
		public override void OnFrame ()
		{
			base.OnFrame ();
			if( Target.GetDistanceToGoshujin() > 72 )
			{
				Target.ResetSpeed();
				Next( OtomoState.DashForward );
				return;
			}
		}
	}


	public class Escape : OtomoStateBase
	{
		private float speed;
		private int frame;
		public override void OnEnter ()
		{
			base.OnEnter ();
			// The speed starts at -4 and is multiplied by 1.1 each frame: -4, -4.4, -4.84 and so
			// on. On the 61st frame frame exceeds 60 and the state moves to None.
			speed = -4;
			frame = 0;
		}
		public override void OnFrame ()
		{
			base.OnFrame ();

			Target.transform.Translate( speed ,0,0);
			speed *= 1.1f;
			++frame;
			if( frame > 60 )
			{
				Next( OtomoState.None ) ;
			}
		}
	}
}
