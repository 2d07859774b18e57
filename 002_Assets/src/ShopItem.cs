/*
 * Empty global-namespace subclass of dr.ShopItem that adds no members.
 */
using UnityEngine;

public class ShopItem : dr.ShopItem
{

}
