/*
 * An animated seven-day login bonus card drawn from one sprite, whose parts use two-digit keys
 * such as item01 or stamp07. Open plays the card forward, stamps the days already earned and fills
 * the item icons. When that ends, it shows the message and plays a stamp effect on today's slot
 * before calling the opener's callback. A tap on the close part or the back key blinks the button,
 * plays the card in reverse, hides it and raises OnWindowClosed.
 */
using System;
using UnityEngine;

public class LoginBonusComponent : LocalMono
{

    public Material         IconBaseFrameMaterial;
    public SsSprite         MainSprite;

    public SsSprite			StampEffect;  
    public TextMesh			TextDisplay;


    public Action OnWindowClosed    = delegate(){};
    
    protected override void OnStart()
    {
        base.OnStart();
        // Resets all seven slots to grade 0 and unstamped. Slot numbers start at 1 to match the
        // part keys.
        for (int i = 0; i < 7; ++i)
        {
            SetItemGrade(i + 1, 0);
            SetStamp( i+ 1, false );
        }

		this.MainSprite.gameObject.SetActive (false);
		this.StampEffect.gameObject.SetActive (false);
		this.TextDisplay.gameObject.SetActive (false);

    }

    public void OpenStamped(int stamped)
    {
        // Stamps slots 1 through stamped; zero or a negative value stamps nothing.
        for (int i = 0; i < stamped; ++i)
        {
            SetStamp(i + 1, true);
        }
    }

    public void SetIcons(LoginBonusMaster.LoginBonusEntry entries)
    {
        // Reads Entries[0] through Entries[6], so entries must hold at least seven items.
        for (int i = 0; i < 7; ++i)
        {
            SetItemTexture(i + 1, PossesionRootComponent.GetConsumableItemTexture(entries.Entries[i].IconName));
        }
    }



    public bool MouseProc(Vector3 pos)
    {
        if (this.MainSprite.CheckPointForInput(pos, "bt_close"))
        {
            this.closeProcess();

            return true;
        }

        return false;

    }

    public void BackKeyProcess()
    {
		this.closeProcess ();
    }

    private void closeProcess()
    {
		LssProc.BlinkSprite (this.MainSprite, this, "bt_close_on", false, () => {
			this.CloseWindow(()=>{

				this.OnWindowClosed();
			});
		});
     }

	 public void CloseWindow(Action onClosed)
	 {

        
		this.TextDisplay.gameObject.SetActive(false);
		this.StampEffect.gameObject.SetActive (false);
        MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		// Assigning replaces the open handler, so only this close continuation runs when the
		// reverse playback ends.
		MainSprite.AnimationFinished = delegate(SsSprite sss) {
			this.MainSprite.gameObject.SetActive(false);
			onClosed();
		};
        MainSprite.Play();
	 }

    public void Open(int currentCount, LoginBonusMaster.LoginBonusEntry entries, Action onWindowOpened)
    {

        this.MainSprite.gameObject.SetActive (true);
        // Earlier days are stamped at once, while today's slot is animated afterwards. For
        // example, currentCount 3 stamps slots 1 and 2 now and plays the effect on stamp03.
        OpenStamped(currentCount - 1);
        SetIcons(entries);

        // Rewinds to the first frame so the forward playback always starts from the beginning.
        MainSprite.AnimFrame = 0.0f;
        MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
		MainSprite.AnimationFinished = delegate(SsSprite sss) {
			

			TextDisplay.text = entries.Message;
			TextDisplay.gameObject.SetActive(true);

			string key = string.Format("stamp{0:D2}", currentCount);
			Vector2 posv2 = this.MainSprite.GetCenterOfPart(key);
			
			Ext.SetPosition2D(this.StampEffect, posv2);

			this.StampEffect.gameObject.SetActive(true);
			this.StampEffect.AnimFrame = 0;
            
			// The opener's callback runs only after the stamp effect finishes.
			StampEffect.AnimationFinished = delegate(SsSprite ss)
			{
			     onWindowOpened(); 
			};
            StampEffect.Play();
        };
        MainSprite.Play();
    }


    public void SetItemTexture(int no, Texture itemTex)
    {
        string key = string.Format("item{0:D2}", no);

        // A null texture hides the slot instead of swapping its image.
        if (itemTex == null)
        {
            MainSprite.SetHideFlagTemporary(key, 5, true);
        }
        else
        {
            
            MainSprite.SetHideFlagTemporary(key, 5, false);
            MainSprite.SetNewTexture(key, itemTex);
        }
    }

    public void SetItemGrade(int no, int grade0to3)
    {
        string key = string.Format("icon_base{0:D2}", no);
        MainSprite.ChangeMaterialAndSetNewSize(key, IconBaseFrameMaterial);
        // Passes a 96 by 96 area with grade0to3 as the unit index along X.
        MainSprite.SetPictAreaTemporaryForUnitRepeatX(key, 0, 0, 96, 96  , grade0to3);
    }

    public void SetStamp(int no, bool visible)
    {
        // The hide flag is the inverse of visible.
        MainSprite.SetHideFlagTemporary(string.Format("stamp{0:D2}", no), 5, !visible);
    }

}
