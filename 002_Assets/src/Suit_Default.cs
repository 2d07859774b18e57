/*
 * Suit that reports Default as its type and adds no other members.
 */
using UnityEngine;
using dr;


public class Suit_Default : Suit
{    
    public override SuitType suitType { get { return Suit.SuitType.Default; } }
}
