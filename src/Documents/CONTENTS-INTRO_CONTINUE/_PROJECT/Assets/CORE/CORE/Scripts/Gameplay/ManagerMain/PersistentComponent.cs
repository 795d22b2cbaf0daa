/*
 * Holds references to the persistent audio and messaging objects. On start it initialises
 * purchasing and, only when that succeeds, calls ReplayIAP with callbacks that do nothing.
 */
using UnityEngine;
using LitJson;

public class PersistentComponent :  LocalMono
{
	public BGMComponent BgmComponent;
	public SEComponent SeComponent;
	public GameObject SERoot;
	public AudioMaster AudioMasterObject;
	public AudioSource JingleAudioSource;
	public AndroidMessagingRegisterCallback MessageRegister;//Android push-notification

	protected override void OnAwake ()
	{
		base.OnAwake ();
	}

	protected override void OnStart (){
		base.OnStart ();
		BCIAP.Purchaser.CallOnStart ((isSuccess, reason)=>{

			if(isSuccess){
				BCUnityIAP.ReplayIAP(this, (body,header)=>{},(err)=>{
				});
			}

		});
	}



}
