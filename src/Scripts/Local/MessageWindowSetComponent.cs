/*
 * A scrollable message inbox with a detail view and a receive-all button, driven by a per-frame
 * state machine. OpenMessageSet builds the list from the given entries and keeps them in cache.
 * OnFrame routes input by lState: Listing handles close, receive-all and row taps; Detail forwards
 * input to DetailWindow; ComfirmIkkatsu forwards it to Win01. None and Closing ignore input, which
 * blocks taps while blink animations run. Submitting one message removes it from cache and
 * rebuilds the list, while receive-all hands the whole cache to OnIkkatsuComfirmPushed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageWindowSetComponent : LocalMono
{

    public PrefabTableView Root;
    public WindowMessageVerifyRootComponent DetailWindow;
	public Window01Component Win01;
    public SsSprite CloseButon;    
    public SsSprite HeaderBanner;
    public GameObject FooterPartsRoot;

    public SsSprite ButtonIkkatsu;

    public SsSprite    BaloonYuubinya;
    public TextMesh    LineMessage;
	/// <summary>
	/// Set each frame from the state: false while listing, and true in Detail or ComfirmIkkatsu.
	/// </summary>
	public bool SomeWindowOpened;
	/// <summary>
	/// The row index shown in the detail window, used to remove that entry from cache after a
	/// submit.
	/// </summary>
	private int currentOpeningIndex; 

    private LocalState lState;
    public Action OnClosed      = delegate (){};
	public Action<string> OnConsumePushed = delegate (string mid){};
	public Action<List<HCMessagesEntry>> OnIkkatsuComfirmPushed = delegate (List<HCMessagesEntry> c){};
	public Action OnIkkatsuPushed = delegate (){};
	
	public SsSprite    CaravanLvForMessageBanner;

	List<HCMessagesEntry> cache;
	MessageItemDataSouce ds;
    protected override void OnStart()
    {
        base.OnStart();
        this.HeaderBanner.SetPictAreaTemporary("title", 0, 624);
		CaravanScene.SetCaravanLvDisplay(this.CaravanLvForMessageBanner);

		this.DetailWindow.InitComponent();
        Root.ResetAll();
        Root.SetMouseRelease();
        Root.OnCellTapped = delegate (int n) {

			// Input stays blocked while the tapped row blinks and the detail window opens.
			lState = LocalState.None;
			InputExt.MouseProcessIfUpMultiKeyCallback(Camera.main, (pos) => {

                SsSprite hitSprite;
                
                // hitSprite receives the sprite of the tapped row, which is then blinked.
                string res = Root.TryHitTestAllCell(pos, out hitSprite );
                res.ToString();
                
                LssProc.BlinkWholeSprite(hitSprite, this, false, ()=> {
					currentOpeningIndex = n;
					DetailWindow.OnWindowClosedWithClose = delegate() {
						lState = LocalState.Listing;
					};

					DetailWindow.OnWindowClosedWithSubmit = delegate() {
						// Reports the message id, drops it from cache, then rebuilds the list so
						// the count and scroll limits follow the shorter list.
						OnConsumePushed(cache[currentOpeningIndex].MessageId);
						cache.RemoveAt(currentOpeningIndex);
						OpenMessageSet(cache);
					};
				
					// A false result means no detail opened, so input returns to the list at once.
					// On success, Detail is entered only when the window's open callback runs.
					if(
						!DetailWindow.OpenWindow(ds, n, () => {
							DetailWindow.MainSprite.SetPictAreaTemporary("bt_buy", 0, 576);
							lState = LocalState.Detail;
						})
					)
					{
						lState = LocalState.Listing;
					}
                });
            });
            
        };

        this.Root.gameObject.SetActive(false);
        this.CloseButon.gameObject.SetActive(false);
        LssProc.SetGameObjectActive(this.HeaderBanner, false);
		LssProc.SetGameObjectActive(this.CaravanLvForMessageBanner, false);
        this.FooterPartsRoot.SetActive(false);

        this.ButtonIkkatsu.SetPictAreaTemporary("text", 0, 224);
        // Starts in Closing so OnFrame ignores input until OpenMessageSet.
        lState = LocalState.Closing;
    }
		
    public void OpenMessageSet(List<HCMessagesEntry> source)
    {
        lState = LocalState.Listing;
		cache = source;
		if (source != null)
		{

			// Receive-all and the balloon are shown only when there is at least one message.
			if (source.Count <= 0)
			{
				LssProc.SetGameObjectActive (this.ButtonIkkatsu, false);
				LssProc.SetGameObjectActive (this.BaloonYuubinya, false);
			}
			else
			{
				LssProc.SetGameObjectActive (this.ButtonIkkatsu, true);
				LssProc.SetGameObjectActive (this.BaloonYuubinya, true);
			}



			int fsiz = source.Count;
			
			// Rows are 160 units tall, and the visible height is the orthographic view height
			// minus 480 plus 80. For example, 10 rows with orthographicSize 480 give an extent of
			// 1600 and a view of 560, so the maximum scroll is 1040. When all rows fit, Max clamps
			// it to 0.
			float extent = fsiz * 160-0.0f;
			
			float cameraHeight = Camera.main.orthographicSize *2.0f - 480.0f * 1.0f + 80.0f;
			Root.SetMaxScrollOffsetY(
				(int)Mathf.Max(0,(extent) - cameraHeight));
		}


		Root.SetMinScrollOffsetY(0);

    
			
        this.Root.gameObject.SetActive(true);
        this.CloseButon.gameObject.SetActive(true);

        
        // A fresh data source is built each time the list opens.
        ds = new MessageItemDataSouce();
        ds.ImportDataFromMessage(source);
        Root.SetData(ds);

		this.LineMessage.text = string.Format("{0}/100件", source.Count);

        LssProc.SetGameObjectActive(this.HeaderBanner, true);
		LssProc.SetGameObjectActive (this.CaravanLvForMessageBanner, true);
        this.FooterPartsRoot.SetActive(true);
    }


    public void OnFrame()
    {
		switch (lState) {
		case LocalState.Listing:	
			SomeWindowOpened = false;
		// Close is checked before receive-all, and both before row touches, so one press triggers
		// at most one of them.
		if (InputExt.MouseProcessIfDown(Camera.main, this.CloseButon.CheckPointForInput)) {
				backProcess ();
			} else if (InputExt.MouseProcessIfDown (Camera.main, this.ButtonIkkatsu.CheckPointForInput) &&
		           Ext.IsGameObjectActive (this.ButtonIkkatsu)) {
				// The button is only active when the list is non-empty, so receive-all never runs
				// on an empty cache.
				LssProc.BlinkSprite (this.ButtonIkkatsu, this, string.Empty, false, () => {
					AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
					lState = LocalState.None;
					// Submit leaves lState unchanged here; only Cancel returns the window to
					// Listing.
					Win01.OnSubmitted = delegate() {
						OnIkkatsuComfirmPushed(cache);
					};

					Win01.OnCanceled = delegate() {
						SomeWindowOpened = false;
						lState = LocalState.Listing;
					};

					string text = "メッセージに\n添付されたアイテムを\nすべて受け取りますか？\n\n※メッセージは一覧から\n削除されます。";
					Win01.SetActiveAndStart ( text, () => {
						lState = LocalState.ComfirmIkkatsu;
					});
				});
			} else {
				
				// Row touches and list scrolling are processed only when neither button was
				// pressed.
				LocalScene.TouchProcess2DOrderedSingleTap ("MainTouch", new Camera[] {
					Camera.main
				});
				
				Root     .OnFrame ();
			}
			break;
		
			
		case LocalState.Detail:
			SomeWindowOpened = true;
			// Returning after the back key keeps the same frame's tap from also being processed.
			if (InputExt.IfBackKeyProcess())
			{
				DetailWindow.BackKeyProcess();
				return;
			}
			
			InputExt.MouseProcessIfDown(Camera.main, DetailWindow.MouseProc);
			break;
	
		case LocalState.ComfirmIkkatsu:
			SomeWindowOpened = true;
			if (InputExt.IfBackKeyProcess()) {
				Win01.BackKeyProcess();
				return;
			}
			InputExt.MouseProcessIfDown (Camera.main, Win01.MouseProc);
			break;

		}
     

    }


	public void BackKeyProcess()
	{
		
		backProcess();
	}




	private void backProcess(){
		// None blocks input during the blink. Closing, set after the blink, keeps input ignored
		// until the list is reopened.
		lState = LocalState.None;
		
		LssProc.BlinkSprite(this.CloseButon, this, string.Empty, false, ( ) => {
			
			lState = LocalState.Closing;
			AudioMaster.ThisInstance.PlayWav( AudioMaster.SEId.SE02 );
			
			this.Root.gameObject.SetActive(false);
			this.CloseButon.gameObject.SetActive(false);
			 
			LssProc.SetGameObjectActive(this.HeaderBanner, false);
			LssProc.SetGameObjectActive (this.CaravanLvForMessageBanner, false);
			this.FooterPartsRoot.SetActive(false);
			
			
			this.OnClosed ();

		});
	}




private enum LocalState
{
    None,
    Closing,
    Listing,
		Detail,
		ComfirmIkkatsu
}
    
}
