/*
 * Suit of type Magnet with a distance, a magnet speed, and off and on colours.
 */
using UnityEngine;
using dr;

public class Suit_Magnet : Suit
{
    public float _Distance;
    public float _MagnetSpeed;
    public Color _OffColor;
    public Color _OnColor;

    public override SuitType suitType { get { return Suit.SuitType.Magnet; } }
}
