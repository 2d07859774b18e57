using UnityEngine;
using dr.Account;

public class SpecialOffers : InspectorSpecialOffers
{

}
