/*
 * A crystal that pops up with a random velocity, falls, stops on the ground line and releases
 * itself shortly after its first landing. eraseNextFlag is -1 until landing. onBound sets it to 1,
 * and OnFrame counts it down and releases the crystal at 0.
 */
using UnityEngine;

public class CrystalScript : DEGameObject
{

	

	private static float ground = -140;
	
	private Bounding2DNumber pos;

	
	public override void OnFrame ()
	{
		transform.position = pos.CurrentValue;
		pos.OnFrame ();
		// Trace: landing sets the flag to 1 inside pos.OnFrame and it drops to 0 in the same
		// frame. The next frame sees 0 and releases, one frame after landing.
		if( eraseNextFlag > 0 ) {
			--eraseNextFlag;
		}else if( eraseNextFlag == 0){
			theStage.UnregisterActionInFrame (this);
			ReleaseOnLastUpdate ();
		}
	}
	
	protected override void OnStart ()
	{
		base.OnStart ();
		eraseNextFlag = -1;
		pos.SetParameters ( transform.position, defaultInitSpeed + new Vector3((float)Random.Range(-4,4), (float)Random.Range(-3,3), 0 ), defaultGravity );
	}
	
	private bool judgeBound(AccelNumber an)
	{
		return (an.CurrentValue.y < ground);
	}
	
	private int eraseNextFlag;
	private void onBound(AccelNumber an)
	{
		Vector3 current = an.CurrentValue;


		// Clamps the crystal onto the ground line. Unlike the coin, it is not reflected and its
		// speed is left unchanged.
		an.SetPosition( current.x, ground, current.z );


		// Later landings do not restart a countdown that is already running.
		if (eraseNextFlag >= 0) {
			return;
		}
		eraseNextFlag = 1;

	}
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		pos = new Bounding2DNumber();
		pos.OnBound = new System.Action<AccelNumber> ( onBound );
		pos.JudgeBound = new System.Func<AccelNumber, bool>( judgeBound );
		
	}

	public override int Priority {
		get { return 5; }
	}
	
	protected override bool startOnRestart {
		get { return true; }
	}

	private readonly Vector3 defaultGravity = new Vector3 ( 0, -1.0f, 0 );
	private readonly Vector3 defaultInitSpeed = new Vector3 ( 0, 12.0f, 0);
	
}
