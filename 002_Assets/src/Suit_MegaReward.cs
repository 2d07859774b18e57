/*
 * Suit that reports MegaReward as its type and adds no other members.
 */
using UnityEngine;
using dr;


public class Suit_MegaReward : Suit
{
    public override SuitType suitType { get { return Suit.SuitType.MegaReward; } }
    
}
