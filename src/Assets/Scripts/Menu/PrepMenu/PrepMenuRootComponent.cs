/*
 * Hit-tests a screen point against five named button parts of one sprite and reports the first
 * part hit to OnPrepMenuButtonClicked as a number from 1 to 5.
 */
using UnityEngine;

public class PrepMenuRootComponent : LocalMono {

	public System.Action<int> OnPrepMenuButtonClicked =(n)=>{};
	
	public SsSprite ThisMainWindowSprite;
	
	public bool MouseProc ( Vector3 v3 )
	{
		if ( ThisMainWindowSprite.CheckPointForInput (v3, "text_bt01") )
		{
			print ("1");
			OnPrepMenuButtonClicked(1);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "text_bt02") )
		{
			print ("2");
			OnPrepMenuButtonClicked(2);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "text_bt03") )
		{
			print ("3");
			OnPrepMenuButtonClicked(3);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "text_bt04") )
		{
			print ("4");
			OnPrepMenuButtonClicked(4);
		}
		else if ( ThisMainWindowSprite.CheckPointForInput (v3, "text_bt05") )
		{
			print ("5");
			OnPrepMenuButtonClicked(5);
		}
		
		// The result is false in every case, so a hit is reported only through the callback.
		return false;
	}
}
