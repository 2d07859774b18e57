/*
 * Empty global-namespace subclass of InspectorSpecialOffers that adds no members.
 */
using UnityEngine;
using static dr.Account;

public class SpecialOffers : InspectorSpecialOffers
{

}
