/*
 * Inspector-set audio clip variants for each zombie action, plus an AudioSource reference.
 */
using UnityEngine;

namespace dr
{
    public class ZombieSounds : MonoBehaviour
    {
        public AudioClip[] _Idle;
        public AudioClip[] _Attack;
        public AudioClip[] _Death;
        public AudioClip[] _Headshot;
        public AudioClip[] _FrozenBreak;
        public AudioClip[] _Burst;
        public AudioSource _AudioSource;
    }
}
