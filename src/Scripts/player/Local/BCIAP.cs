using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// アプリ内課金(Unity IAP)のストア接続
/// </summary>
public static class BCIAP
{
	/// <summary>
	/// ストアの初期化・購入の窓口 (IStoreListener)
	/// 購入はサーバーでレシートを確認してから確定(ConfirmPendingPurchase)する
	/// </summary>
	public class Purchaser : IStoreListener
	{
		static Purchaser theInstance;

		IStoreController controller;
		bool initializing;
		Action<bool, string> onInitialized = (res, reason) => { };
		readonly List<Product> pendingPurchases = new List<Product>();

		/// <summary>購入が支払われた(サーバー確認前)</summary>
		public Action<Product> OnPurchaseCompleted;
		/// <summary>購入できなかった(キャンセル、支払い拒否…)</summary>
		public Action<Product, PurchaseFailureReason> OnPurchaseFailed;

		public static Purchaser GetInstance()
		{
			if (theInstance == null)
			{
				theInstance = new Purchaser();
			}
			return theInstance;
		}

		public bool IsInitialized { get { return controller != null; } }

		/// <summary>
		/// ストアに接続する(済みならすぐ通知)
		/// </summary>
		public static void CallOnStart(Action<bool, string> onFinished)
		{
			var p = GetInstance();
			if (p.IsInitialized)
			{
				onFinished(true, null);
				return;
			}

			p.onInitialized += onFinished;
			if (p.initializing)
			{
				return;
			}

			p.initializing = true;
			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (var id in ConsumableIds)
			{
				builder.AddProduct(id, ProductType.Consumable);
			}
			foreach (var id in NonConsumableIds)
			{
				builder.AddProduct(id, ProductType.NonConsumable);
			}
			UnityPurchasing.Initialize(p, builder);
		}

		/// <summary>
		/// 消費型の商品(マナストーン item_a)のID。ストアには起動時(マスターを読む前)に登録する
		/// </summary>
		public static readonly string[] ConsumableIds = { "item_a_001", "item_a_002", "item_a_003", "item_a_004", "item_a_005" };

		/// <summary>
		/// 非消費型の商品(広告の削除 item_d)のID
		/// </summary>
		public static readonly string[] NonConsumableIds = { "item_d_001" };

		/// <summary>
		/// ストアの通貨コード(接続前は空)
		/// </summary>
		public static string CurrentCurrencyCode
		{
			get
			{
				var p = GetInstance();
				if (!p.IsInitialized) { return string.Empty; }
				foreach (var prod in p.controller.products.all)
				{
					if (prod.metadata != null && !string.IsNullOrEmpty(prod.metadata.isoCurrencyCode))
					{
						return prod.metadata.isoCurrencyCode;
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// 購入を始める。userIdはレシートに載せる利用者の識別子
		/// 始められなければfalse
		/// </summary>
		public bool BuyConsumable(string productId, string userId)
		{
			if (!IsInitialized) { return false; }
			var product = controller.products.WithID(productId);
			if (product == null || !product.availableToPurchase) { return false; }
			controller.InitiatePurchase(product, userId);
			return true;
		}

		/// <summary>
		/// サーバーで確認の済んだ購入を確定する
		/// </summary>
		public void ConfirmPurchase(Product product)
		{
			pendingPurchases.Remove(product);
			if (IsInitialized)
			{
				controller.ConfirmPendingPurchase(product);
			}
		}

		/// <summary>
		/// 支払い済みでサーバー確認のまだの購入(前回の起動の分など)を取り出す
		/// </summary>
		public List<Product> TakePendingPurchases()
		{
			var res = new List<Product>(pendingPurchases);
			pendingPurchases.Clear();
			return res;
		}

		public void OnInitialized(IStoreController c, IExtensionProvider extensions)
		{
			controller = c;
			initializing = false;
			var a = onInitialized;
			onInitialized = (res, reason) => { };
			a(true, null);
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			initializing = false;
			IAPBridge.WriteNativeLog("IAP initialize failed: " + error);
			var a = onInitialized;
			onInitialized = (res, reason) => { };
			a(false, error.ToString());
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			var product = e.purchasedProduct;
			if (OnPurchaseCompleted != null)
			{
				var a = OnPurchaseCompleted;
				OnPurchaseCompleted = null;
				OnPurchaseFailed = null;
				a(product);
			}
			else
			{
				pendingPurchases.Add(product);
			}
			// サーバーで確認してから確定する
			return PurchaseProcessingResult.Pending;
		}

		void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			IAPBridge.WriteNativeLog("IAP purchase failed: " + reason);
			var a = OnPurchaseFailed;
			OnPurchaseCompleted = null;
			OnPurchaseFailed = null;
			if (a != null)
			{
				a(product, reason);
			}
		}
	}
}
