/*
 * Declares an empty global-namespace subclass of InspectorAccount, adding no members.
 */
using static dr.Account;
using UnityEngine;

public class AccountInspector : InspectorAccount {

}
