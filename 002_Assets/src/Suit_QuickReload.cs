/*
 * Suit that reports QuickReload as its type and adds no other members.
 */
using UnityEngine;
using dr;

public class Suit_QuickReload : Suit
{
    public override SuitType suitType { get { return Suit.SuitType.QuickReload; } }
}
