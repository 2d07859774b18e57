/*
 * Describes one generated level: its scene, sector container, start sector and line, restart time
 * and the LevelProgress that judges it. The lifecycle and sectorManager members are empty virtual
 * hooks in this base. LoadSceneSettings builds a Resources path from the Scene enum name and loads
 * the matching SceneSettings component.
 */
using UnityEngine;

namespace dr
{
    public class GeneratedLevel : MonoBehaviour
    {
        public enum Scene
        {
            City_Night,
            City_Day,
            Overpass,
            Park,
            Canalization,
            Roofs,
            NightRoad,
            Dump,
            /// <summary>
            /// Tutorial is pinned at 100, apart from the scene values numbered from 0.
            /// </summary>
            Tutorial = 100,
        }

        public Scene _Scene;
        public SectorContainer _Sectors;
        public DSector _StartSector;
        public int _StartLine;
        public float _RestartTime;
        public LevelProgress _LevelProgress;

        /// <summary>
        /// The base returns null, so callers must cope with a level that has no sector manager.
        /// </summary>
        public virtual ISectorManager sectorManager { get { return null; } }

        public virtual void Init() { }

        public virtual void Restart() { }

        public virtual void ManualDestroy() { }

        public virtual void ManualUpdate() { }

        public virtual void OnAppPause() { }

        public virtual SceneSettings LoadSceneSettings()
        {
            // The path is the enum member name, so Scene.Park gives "Scenes/Park". Renaming a
            // member changes which resource is loaded, and Resources.Load returns null when no
            // such asset exists.
            var path = "Scenes/" + _Scene.ToString();
            return Resources.Load<SceneSettings>(path);
        }
    }
}
