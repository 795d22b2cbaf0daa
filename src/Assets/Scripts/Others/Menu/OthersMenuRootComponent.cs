/*
 * Hit-tests a screen point against eight named button parts, bt01 to bt08, and reports the first
 * part hit to OnOtherMenuButtonClicked as a number from 1 to 8. It also exposes public references
 * to the sound and push sub-menus, which it does not use itself.
 */
using UnityEngine;

public class OthersMenuRootComponent : LocalMono {

	public System.Action<int> OnOtherMenuButtonClicked =(n)=>{};

	public SsSprite ThisMainWindowSprite;

	public SoundMenuRootComponent SoundMenu;

	public PushMenuRootComponent PushMenu;

	public bool MouseProc ( Vector3 v3 )
	{
		if ( ThisMainWindowSprite.CheckPointForInput (v3, "bt01") )
		{
			print ("1");
			OnOtherMenuButtonClicked(1);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "bt02") )
		{
			print ("2");
			OnOtherMenuButtonClicked(2);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "bt03") )
		{
			print ("3");
			OnOtherMenuButtonClicked(3);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "bt04") )
		{
			print ("4");
			OnOtherMenuButtonClicked(4);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "bt05") )
		{
			print ("5");
			OnOtherMenuButtonClicked(5);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "bt06") )
		{
			print ("6");
			OnOtherMenuButtonClicked(6);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "bt07") )
		{
			print ("7");
			OnOtherMenuButtonClicked(7);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "bt08") )
		{
			print ("8");
			OnOtherMenuButtonClicked(8);
		}
		
		// The result is false in every case, so a hit is reported only through the callback.
		return false;
	}
}
