/*
 * Empty global-namespace subclass of dr.Account.InspectorSpecialLevels, adding no members of its
 * own.
 */
using UnityEngine;

public class AccountSpecialLevels : dr.Account.InspectorSpecialLevels
{

}
