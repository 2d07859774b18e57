/*
 * Empty global-namespace subclass of InspectorWatchRewards that declares no fields or methods.
 */
using static dr.Account;
using UnityEngine;

public class AccountWatchRewards : InspectorWatchRewards {

}
