/*
 * Receives purchase data from native code. A Base64 receipt is logged and sent for server
 * verification along with the current access token and environment settings.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class IAPComponent : MonoBehaviour
{

    private const string ClientId = "YOUR_CLIENT_ID";

    /**
 * apple の TransactionReceiptで受け取ったBASE64をサーバーに送信する
 */
    public void CallbackBase64(string d)
    {
        Debug.Log(d);
		
		HCReceiptVerifyIap iap = new HCReceiptVerifyIap();
		iap.CallReceiptVerifyIap(this, HoneycombEnv.CurrentAccessToken, ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, d, new Action<LitJson.JsonData, Dictionary<string, string>>((boc, he) =>
        {


			
		}), new Action<string>((error) =>
		    {
					
				}));
    }

    public void CallbackEncoded(string d)
    {
        // Encoded payloads are only logged.
        Debug.Log(d);
    }
}
