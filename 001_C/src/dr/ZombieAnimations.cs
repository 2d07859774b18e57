/*
 * Inspector-set clip variants for each zombie action. Each entry holds a clip, a playback speed
 * and frame-keyed named events; ZombieAnimation picks one entry per action when it initializes.
 */
using System;
using UnityEngine;

namespace dr
{
    public class ZombieAnimations : MonoBehaviour
    {
        [Serializable]
        public class Animation
        {
            [Serializable]
            public class AnimationEvent
            {
                public int _Frame;
                public string _Name;
            }

            public AnimationClip _Animation;
            public float _Speed;

            public AnimationEvent[] _Events;
        }

        public Animation[] _Idle;
        public Animation[] _Walk;
        public Animation[] _Attack;
        public Animation[] _Hurt;
        public Animation[] _Death;
        public Animation[] _HeadShotDeath;
    }
}
