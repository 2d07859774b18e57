using dr.Account;
using UnityEngine;

public class AccountWatchRewards : InspectorWatchRewards {

}
