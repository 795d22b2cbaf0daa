using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using LitJson;

/// <summary>
/// アプリ内課金の購入の流れ
/// ストアで購入 → レシートをサーバーで確認(サーバーが石を付与) → ストアの購入を確定
/// </summary>
public static class BCUnityIAP
{
	/// <summary>
	/// 商品を購入する
	/// onFinished: サーバーの確認まで済んだ / onPurchaseFailed: ストアで購入できなかった
	/// onServerCheckFail: サーバーの確認に失敗 / onIAPError: ストアに接続できない、商品がない
	/// </summary>
	public static void ProcessIAP(MonoBehaviour mono, string productId,
		Action<JsonData, Dictionary<string, string>> onFinished,
		Action<Product, PurchaseFailureReason> onPurchaseFailed,
		Action<string> onServerCheckFail,
		Action<string> onIAPError)
	{
		BCIAP.Purchaser.CallOnStart((isSuccess, reason) =>
		{
			if (!isSuccess)
			{
				onIAPError(reason);
				return;
			}

			var purchaser = BCIAP.Purchaser.GetInstance();
			purchaser.OnPurchaseCompleted = (product) =>
			{
				verifyAndConfirm(mono, product, onFinished, onServerCheckFail);
			};
			purchaser.OnPurchaseFailed = onPurchaseFailed;

			string userId = PlayerPrefs.GetString(BCPPKeys.UUID, string.Empty).GetSHA256Hash();
			if (!purchaser.BuyConsumable(productId, userId))
			{
				purchaser.OnPurchaseCompleted = null;
				purchaser.OnPurchaseFailed = null;
				onIAPError(productId);
			}
		});
	}

	/// <summary>
	/// 支払い済みでサーバーの確認が済んでいない購入(前回の起動で途切れた分)を確認し直す
	/// </summary>
	public static void ReplayIAP(MonoBehaviour mono,
		Action<JsonData, Dictionary<string, string>> onFinished,
		Action<string> onError)
	{
		foreach (var product in BCIAP.Purchaser.GetInstance().TakePendingPurchases())
		{
			verifyAndConfirm(mono, product, onFinished, onError);
		}
	}

	/// <summary>
	/// レシートをサーバーで確認し、通ったらストアの購入を確定する
	/// レシート: {"Store":..., "TransactionID":..., "Payload":...}
	/// GooglePlayのPayloadは {"json":..., "signature":...}、AppStoreはBase64のレシート
	/// </summary>
	static void verifyAndConfirm(MonoBehaviour mono, Product product,
		Action<JsonData, Dictionary<string, string>> onFinished,
		Action<string> onError)
	{
		if (product == null || string.IsNullOrEmpty(product.receipt))
		{
			onError("EC105");
			return;
		}

		JsonData receipt = JsonMapper.ToObject(product.receipt);
		string store = receipt.GetString("Store");
		string payload = receipt.GetString("Payload");

		Action<JsonData, Dictionary<string, string>> onVerified = (body, header) =>
		{
			BCIAP.Purchaser.GetInstance().ConfirmPurchase(product);
			onFinished(body, header);
		};

		if (store == "AppleAppStore")
		{
			new HCReceiptVerifyIap().CallReceiptVerifyIap(
				mono,
				HoneycombEnv.CurrentAccessToken,
				HoneycombEnv.ClientId,
				HoneycombEnv.UserAgent,
				HoneycombEnv.AlterMode,
				payload,
				onVerified,
				onError);
		}
		else
		{
			string data = payload;
			string signature = string.Empty;
			if (!string.IsNullOrEmpty(payload) && payload.TrimStart().StartsWith("{"))
			{
				JsonData gp = JsonMapper.ToObject(payload);
				data = gp.GetString("json");
				signature = gp.GetString("signature");
			}
			new HCReceiptVerifyIab().CallReceiptVerifyIab(
				mono,
				HoneycombEnv.CurrentAccessToken,
				HoneycombEnv.ClientId,
				HoneycombEnv.UserAgent,
				HoneycombEnv.AlterMode,
				data,
				signature,
				onVerified,
				onError);
		}
	}
}
