/*
 * A coroutine that receives every cached message's attachment, one message at a time. For each
 * entry it marks the message consumed, deletes it when that succeeds, and waits for the delete to
 * complete before moving on. It then waits one second and reloads the user's stock table into
 * local documents. Finally it clears the cache and sets connectionEndFlag, so a caller polling the
 * flag knows the run finished.
 */
using System;
using System.Collections;
using UnityEngine;
using LitJson;

using System.Collections.Generic;

public class MessageItemIkkatsuReceive
{

    private const string ClientId = "YOUR_CLIENT_ID";

    public bool connectionEndFlag = false;

	private bool deleteMsgFlag;
	private bool stockPlusFlag;



	public IEnumerator IkkatsuReceive(HSDLocalScene scene, List<HCMessagesEntry> cache)
	{
		// An empty cache exits without touching connectionEndFlag.
		if (cache.Count <= 0) {
			yield break;
		}
		this.connectionEndFlag = false;

		for (int i = 0; i < cache.Count; i++)
		{


			Debug.Log(string.Format("connectionFlag = {0}", this.connectionEndFlag));
			this.deleteMsgFlag = false;
			this.stockPlusFlag = false;

			HCMessagesPut comsume = new HCMessagesPut();
			comsume.CallMessagesPut(scene, HoneycombEnv.CurrentAccessToken, ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, cache[i].MessageId,

				new Action<JsonData, Dictionary<string,string>>((info, header) =>
				{
					// The delete is sent only after the put succeeds. cache[i] still refers to
					// this entry because the loop does not advance until deleteMsgFlag is set.
					HCMessagesDelete delete = new HCMessagesDelete();
					delete.CallMessagesDelete(scene, HoneycombEnv.CurrentAccessToken, ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, cache[i].MessageId, new Action<JsonData, Dictionary<string, string>>((infod, headerd) =>
					{
						Debug.LogWarning(headerd["DATE"]);
						this.deleteMsgFlag = true;
					}), new Action<string>((errord) =>
					{
						GlobalErrorScene.LoadErrorScene(SceneNameCode.MessageItemIkkatsuReceiveDel, errord);
					}));
				}), new Action<string>((error) =>
				{
					GlobalErrorScene.LoadErrorScene(SceneNameCode.MessageItemIkkatsuReceivePut, error);
				}));


			// Waiting here keeps the requests strictly sequential.
			while (!this.deleteMsgFlag)
				yield return null;
		}

		yield return new WaitForSeconds (1f);
	

		this.stockPlusFlag = false;
		HCObjectsTable inf = new HCObjectsTable();

		inf.CallObjectsTable(scene, HoneycombEnv.CurrentAccessToken, ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, "BcUserStock", new Action<JsonData, Dictionary<string, string>>((stock, header2) =>
			{
				
				this.stockPlusFlag = true;

				// Stock is read twice from the same response: first its item field, then its
				// update models.
				scene.GetLocalDocuments().ReadUserStockInfo(stock["item"]);

				scene.GetLocalDocuments().ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(stock)));

			}), new Action<string>((error) =>
			{
				GlobalErrorScene.LoadErrorScene(SceneNameCode.MessageItemIkkatsuReceive_StockRefresh, error);
			}));

		
		while (!this.stockPlusFlag)
			yield return null;

	
		this.connectionEndFlag = true;
		// This also empties the caller's list, since cache is the same list object.
		cache.Clear();
		Debug.Log(string.Format("connectionFlag = {0}", this.connectionEndFlag));
		
		yield return null;

	
	}
}
