using dr.Account;
using UnityEngine;

public class AccountInspector : InspectorAccount {

}
