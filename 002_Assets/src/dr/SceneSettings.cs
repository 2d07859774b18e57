/*
 * Per-scene tuning component that GeneratedLevel.LoadSceneSettings loads from the Scenes folder of
 * Resources. It holds turn, visible, clip and respawn distances, an enemy health multiplier, sky
 * and particle objects, repeating effects and items for the player.
 */
using UnityEngine;

namespace dr
{
    /// <summary>
    /// SceneSettings
    /// </summary>
    public class SceneSettings : MonoBehaviour
    {
        /// <summary>
        /// An effect object with min and max bounds for distance and for repeat time.
        /// </summary>
        [System.Serializable]
        public class Effect
        {
            public GameObject _Effect;
            public float _MinDistance;
            public float _MaxDistance;
            public float _MinRepeatTime;
            public float _MaxRepeatTime;
		}

        /// <summary>
        /// A player item paired with the name of a bone.
        /// </summary>
        [System.Serializable]
        public class PlayerItem
        {
            public GameObject _Item;
            public string _AttachBoneName;
		}

        public float _TurnDistance;
        public float _EnemyHealthMultiplier;
        public GameObject _Sky;
        public GameObject _Particles;
        public float _VisibleDistance;
        public float _CameraFarClipPlane;
        public float _RespawnDistance;
        public Effect[] _Effects;
        public PlayerItem[] _PlayerItems;
    }
}
