/*
 * Declares an empty global-namespace subclass of InspectorBackpack, adding no members.
 */
using static dr.Account;
using UnityEngine;

public class AccountBackpackInspector : InspectorBackpack {

}
