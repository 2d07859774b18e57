/*
 * Holds the clip lists set up for each zombie action and picks one entry per list by relative
 * weight. InitializeAnimations turns each list's weights into running totals that end at 1, once
 * per component. GetRandomAnimation then returns the first entry whose total reaches a random
 * draw.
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
            public float _Weight = 1;
            public float _Speed;
            public AnimationEvent[] _Events;

            /// <summary>
            /// Running share of the list's total weight up to and including this entry, set by
            /// PrepareAnimations.
            /// </summary>
            private float m_cumulativeWeight;
            public float cumulativeWeight { get { return m_cumulativeWeight; } set { m_cumulativeWeight = value; } }
        }

        public Animation[] _Idle;
        public Animation[] _Walk;
        public Animation[] _Attack;
        public Animation[] _Hurt;
        public Animation[] _Death;
        public Animation[] _HeadShotDeath;

        private bool m_initialized;

        public void InitializeAnimations()
        {
            if (m_initialized)
                return;

            PrepareAnimations(_Idle);
            PrepareAnimations(_Walk);
            PrepareAnimations(_Attack);
            PrepareAnimations(_Hurt);
            PrepareAnimations(_Death);
            PrepareAnimations(_HeadShotDeath);

            m_initialized = true;
        }

        public Animation GetRandomAnimation(Animation[] anims)
        {
            if (anims == null || anims.Length == 0)
                return null;

            float rand = Rand.Value;

            int index = -1;
            // Example: with totals 0.25 and 1.0, a draw of 0.3 skips entry 0 and picks entry 1.
            for(int i = 0; i < anims.Length; ++i)
            {
                if (rand > anims[i].cumulativeWeight)
                    continue;

                index = i;
                break;
            }

            // A draw above every total falls back to the last entry.
            if (index == -1)
                index = anims.Length - 1;

            return anims[index];
        }

        private void PrepareAnimations(Animation[] anims)
        {
            if (anims == null || anims.Length == 0)
                return;

            float totalWeight = 0;
            foreach(Animation anim in anims)
                totalWeight += anim._Weight;

            // Weights 1 and 3 give a total of 4, so the running totals become 0.25 and 1.0.
            float cumulativeWeight = 0;
            foreach(Animation anim in anims)
            {
                float weight = anim._Weight / totalWeight;
                cumulativeWeight += weight;
                anim.cumulativeWeight = cumulativeWeight;

                // Clamps rounding that can push the last sum slightly past 1.
                if(anim.cumulativeWeight > 1)
                    anim.cumulativeWeight = 1;
            }
        }
    }
}
