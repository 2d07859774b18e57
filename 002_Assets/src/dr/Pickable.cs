/*
 * Data component for a pickup: its type, amount, pickup sound, and a picked flag that Awake clears
 * and other code sets.
 */
using UnityEngine;
using System;

namespace dr
{
    public class Pickable : MonoBehaviour
    {
        public enum Type
        {
            None = 0,
            Ammo,
            Grenade,
            FirstAidKit,
            Food,
            Cash,
            Random
        }

        public Type type;
        public int amount;
        public AudioClip PickUpSound;
        private bool m_picked;

        void Awake()
        {
            // Every new instance starts unpicked, whatever value was serialized for the private
            // flag.
            m_picked = false;
        }

        // properties
        public bool picked
        {
            get { return m_picked; }
            set { m_picked = value; }
        }
    }
}
