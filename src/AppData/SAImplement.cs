/*
 * Factory that maps an SA id to its subclass and initialises it. CreateSAProcess builds the
 * instance, then Init stores the stage, character and SA info. Init also fills the workspace
 * through the subclass's PrepareSAWorkspace. ThisSANumber and the finish callback are not set
 * here.
 */
using UnityEngine;

public static class SAImplement
{
	public static SAProcessBase CreateSAProcess(int i, StageDemoMaster s, MovingChara c, AwakeSkillMaster.SAInfo sa)
	{
		SAProcessBase r = CreateSAInstance(i);
		r.Init(s, c, sa);
		return r;
	}


	public static SAProcessBase CreateSAInstance(int said)
	{
		SAProcessBase r = null;

		switch (said) {
		case 1:
			r = new SA01 ();
			break;
		case 2:
			r = new SA02 ();
			break;
		case 3:
			r = new SA03 ();
			break;
		case 4:
			r = new SA04 ();
			break;
		case 5:
			r = new SA05 ();
			break;
		case 6:
			r = new SA06 ();
			break;
		case 7:
			r = new SA07 ();
			break;
		case 8:
			r = new SA08 ();
			break;
		case 9:
			r = new SA09 ();
			break;
		case 10:
			r = new SA10 ();
			break;
		case 11:
			r = new SA11();
			break;
		case 12:
			r = new SA12();
			break;
		case 13:
			r = new SA13();
			break;
		case 14:
			r = new SA14();
			break;
		case 15:
			r = new SA15();
			break;
		case 16:
			r = new SA16();
			break;
		case 17:
			r = new SA17();
			break;
		case 18:
			r = new SA18();
			break;
		case 19:
			r = new SA19();
			break;
		case 20:
			r = new SA20();
			break;
		case 21:
			r = new SA21();
			break;
		case 22:
			r = new SA22();
			break;
		case 23:
			r = new SA23();
			break;
		case 24:
			r = new SA24();
			break;
		case 25:
			r = new SA25();
			break;
		case 26:
			r = new SA26();
			break;
		case 27:
			r = new SA27();
			break;
		// Any id outside 1–27, including 0 or negatives, falls back to SA00Template, so the result
		// is never null.
		default:
			r = new SA00Template ();
			break;
		}

		return r;
	}

}
