/*
 * Holds a weighted list of objects and precomputes running weight totals over it. Prepare clears
 * unusable entries, scales each weight by the total, and stores a running sum, so a single value
 * in the range 0 to 1 can later be matched against those sums.
 */
using System;
using UnityEngine;

namespace dr
{
    public class Respawn : MonoBehaviour
    {
        [Serializable]
        public class RespawnObject
        {
            public GameObject _Object;
            public float      _Weight;
    
            [HideInInspector]
            public float normalizedWeight;
            [HideInInspector]
            public float scaledWeight;
        }
    
        public RespawnObject[] _Objects;
    
        public void Prepare() { Prepare(_Objects); } 
    
        /// <summary>
        /// Runs two passes: the first validates entries and sums the positive weights, and the
        /// second fills in the normalized and running weights.
        /// </summary>
        public static void Prepare(RespawnObject[] objects)
        {
            if(objects==null) return;
            float sumw = 0;
    
            foreach(RespawnObject ro in objects)
            {
                ro.normalizedWeight = 0;
                ro.scaledWeight     = 0;
    
                // An entry with no object keeps its object reference but has its weight forced to
                // zero, so it adds nothing to the sum.
                if(!ro._Object)         { ro._Weight             = 0; continue; }
                if(ro._Weight > 0)      { sumw                  += ro._Weight; continue; }
    
                // An entry with an object but a weight of zero or less is cleared, so the second
                // pass skips it.
                ro._Object = null;
                ro._Weight = 0;
            }
    
            // The sum becomes its reciprocal. If nothing had positive weight, it becomes 0 and
            // every normalized weight stays 0.
            sumw = sumw>0 ? 1.0f / sumw : 0;
            float scaledWeight = 0;
            foreach(RespawnObject ro in objects)
            {
                if(!ro._Object) continue;
                ro.normalizedWeight  = ro._Weight * sumw;
                scaledWeight        += ro.normalizedWeight;
                // Running total. For weights 1 and 3, normalized weights are 0.25 and 0.75, and
                // scaledWeight is 0.25 and 1.0.
                ro.scaledWeight      = scaledWeight;
            }
        }
    }
}
