/*
 * Derives from InspectorDailyChallenge and adds no members of its own.
 */
using static dr.Account;
using UnityEngine;

public class DailyChallenge : InspectorDailyChallenge {

}
