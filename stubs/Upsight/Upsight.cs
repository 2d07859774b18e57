// Stand-in for the Upsight Unity plugin (the PlayHaven successor): in-app purchase tracking.
// A tracked purchase is written to the log; nothing answers.
using UnityEngine;

public static class Upsight
{
	public static void trackInAppPurchase(string sku, int quantity, UpsightAndroidPurchaseResolution resolution,
		double price, string orderId, string store)
	{
		Debug.Log("Upsight: purchase " + sku + " x" + quantity + " resolution " + (int)resolution
			+ " price " + price + " order " + orderId + " store " + store);
	}
}

// how an Android purchase ended; the game passes the plugin's value 1
public enum UpsightAndroidPurchaseResolution
{
}
