// Stand-in for the OpenIAB Unity plugin's OpenIABEventManager: the MonoBehaviour (a prefab loaded from
// Resources "core/OpenIABEventManager") that receives the store's answers and raises them as static events.
// OnePF.OpenIAB queues its answers here; a live manager raises them in its Update, so without one nothing
// is reported (as in Unity).
using System;
using System.Collections.Generic;
using OnePF;
using UnityEngine;

public class OpenIABEventManager : MonoBehaviour
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<Inventory> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<Purchase> purchaseSucceededEvent;
	public static event Action<int, string> purchaseFailedEvent;
	public static event Action<Purchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	static readonly List<Action> s_pending = new List<Action>();

	internal static void Send(Action answer)
	{
		s_pending.Add(answer);
	}

	void Awake()
	{
		gameObject.name = GetType().ToString();
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		var answers = s_pending.ToArray();
		s_pending.Clear();
		foreach (var a in answers) {
			// each answer is a message of its own (UnitySendMessage): one that throws does not stop the others
			try {
				a();
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
	}

	internal static void SendBillingSupported()
	{
		if (billingSupportedEvent != null) billingSupportedEvent();
	}

	internal static void SendQueryInventorySucceeded(Inventory inventory)
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory);
	}

	internal static void SendQueryInventoryFailed(string error)
	{
		if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error);
	}

	internal static void SendPurchaseSucceeded(Purchase purchase)
	{
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
	}

	internal static void SendPurchaseFailed(int errorCode, string error)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(errorCode, error);
	}

	internal static void SendConsumePurchaseSucceeded(Purchase purchase)
	{
		if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
	}

	internal static void SendConsumePurchaseFailed(string error)
	{
		if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
	}
}
