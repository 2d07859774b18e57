/*
 * Suit that reports AdditionalHealth as its type and adds no other members.
 */
using UnityEngine;
using dr;


public class Suit_AdditionalHealth : Suit
{
    public override SuitType suitType { get { return Suit.SuitType.AdditionalHealth; } }
    
}
