/*
 * Suit that reports MegaHealth as its type and adds no other members.
 */
using UnityEngine;
using dr;

public class Suit_MegaHealth : Suit
{    
    public override SuitType suitType { get { return Suit.SuitType.MegaHealth; } }    
}
