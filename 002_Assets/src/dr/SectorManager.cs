using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

using UnityEngine;

namespace dr
{
    /// <summary>
    /// Serves both the general sector interface and the spawn interface. The public members that
    /// touch sectors return early until Init has fully succeeded, because m_initialized is only set
    /// at the end of Init.
    /// </summary>
    public class SectorManager
        : ISectorManager
        , ISectorManager_Spawn
    {
        /// <summary>
        /// Settings for Init. Init does nothing when data, startSectorPrefab, sectorContainer,
        /// enemyManager or enemyOverDistance is null. sectorPrefabsObject must also be set, because
        /// Init reads its transform before any other work.
        /// </summary>
        public class InitData
        {
            /// <summary>
            /// One bonus set. InitBonuses drops a set when it has no non-null pickables, when
            /// perSector is zero or below, or when throughSectors is negative.
            /// </summary>
            public class Bonuses
            {
                public Pickable[] bonuses = null;
                /// <summary>
                /// Upper limit of pickables from this set placed in one sector; the limit is lower
                /// when the sector runs out of free auto-pickable slots.
                /// </summary>
                public int perSector = 0;
                /// <summary>
                /// Number of sectors between two sectors that get this set. With 2, a sector that
                /// got bonuses is followed by two that get none, and the third one gets bonuses
                /// again. With 0, every loaded sector gets them.
                /// </summary>
                public int throughSectors = 0;
            }

            /// <summary>
            /// Copied into every SectorDesc and passed to Enemy.Reset each time an enemy is spawned
            /// into that sector.
            /// </summary>
            public float enemyHealthMultiplier = 1.0f;

            public DSector startSectorPrefab = null;
            public SectorPrefabs sectorPrefabsObject = null;
            public SectorContainer sectorContainer = null;
            /// <summary>
            /// When true, GetNextSector uses the player's direction as the sector rotation and
            /// never adds a random quarter turn.
            /// </summary>
            public bool disableSectorRotation = false;
            /// <summary>
            /// Loading continues while the exit point of the last loaded sector in the active chain
            /// is closer than this to the camera. It also sizes the respawn pools in Init. With 0
            /// or less, no sector is ever loaded past the start sector.
            /// </summary>
            public float forwardVisibleDistance = 0.0f;
            /// <summary>
            /// The respawn, interact and unload distances are kept squared after Init, so they can
            /// be compared with sqrMagnitude and Bounds.SqrDistance without a square root.
            /// </summary>
            public float respawnDistance = 0.0f;
            public float interactDistance = 0.0f;
            public float unloadDistance = 0.0f;
            /// <summary>
            /// Called with a sector's entry distance. The result, clamped to 0..1, becomes the
            /// sector's enemyCoeff, which sets the share of respawn points kept when SpawnObject
            /// first runs for that sector.
            /// </summary>
            public EnemyOverDistanceDelegate enemyOverDistance = null;
            public EnemyManager enemyManager = null;
            public Respawn defaultRespawn = null;
            /// <summary>
            /// Handed to InitBonuses. When null, InitBonuses returns before clearing, so bonus sets
            /// from an earlier Init stay in place.
            /// </summary>
            public Bonuses[] bonuses = null;
        }

        /// <summary>
        /// Maps a track distance in metres to an enemy density coefficient. Only the clamped 0..1
        /// range of the result is used.
        /// </summary>
        public delegate float EnemyOverDistanceDelegate(float distance);

        /// <summary>
        /// Runtime record for one placed sector instance. It holds where the instance sits, how it
        /// is turned, its connection points seen from the player's direction, and every object that
        /// belongs to it.
        /// </summary>
        private class SectorDesc
        {
            /// <summary>
            /// Respawn point already turned into world space when the sector is placed, so spawning
            /// needs no further transform math.
            /// </summary>
            public struct RespawnDesc
            {
                /// <summary>
                /// Either the respawn's own candidate list or, when that list is empty, the default
                /// respawn objects.
                /// </summary>
                public Respawn.RespawnObject[] objects;
                public Vector3 pos;
                public Quaternion rot;
            }

            public Sector sector = null;
            /// <summary>
            /// Stays -1 for the start sector, which has no pool entry; pooled copies carry the id
            /// of their cache entry.
            /// </summary>
            public int sectorID = -1;
            /// <summary>
            /// Boundary in nonactiveInteractionObjects. Entries before it have already been moved
            /// into dynamicObjects; entries from it onward are still waiting. The list itself is
            /// never shrunk, so DestroySector only destroys the entries from this index onward.
            /// </summary>
            public int nonactiveInterObjIndex = 0;
            /// <summary>
            /// Next entry of respawns that SpawnObject will handle.
            /// </summary>
            public int indexToSpawn = 0;
            /// <summary>
            /// Set after SpawnObject has made its one-time random removal of respawn points, so the
            /// removal never repeats.
            /// </summary>
            public bool respawnBegun = false;
            /// <summary>
            /// Clamped 0..1 from enemyOverDistance. A value of 1 keeps all respawn points, and 0
            /// makes SpawnObject skip the sector entirely.
            /// </summary>
            public float enemyCoeff = 0f;
            /// <summary>
            /// Pool entry this instance came from. Null only for the start sector, which
            /// DestroySector then destroys instead of returning to the pool.
            /// </summary>
            public SectorsCache.CachedSector cachedSector = null;
            /// <summary>
            /// sectorTransform is the quarter turn applied to the prefab. playerTransform is the
            /// travel direction in world quarter turns. Together they decide which of the prefab's
            /// own points faces each player-relative side.
            /// </summary>
            public Transformation sectorTransform = Transformation.None;
            public Transformation playerTransform = Transformation.None;
            /// <summary>
            /// Indexed by player-relative Side: Down is where the player enters, Up is straight on,
            /// Left and Right are branches. Each entry is the prefab point chosen by
            /// GetSectorPoint, or null if the prefab has no point there. The slot at Side.None is
            /// never filled.
            /// </summary>
            public Sector.Point[] points = new Sector.Point[(int)(Side.None+1)];
            /// <summary>
            /// Track distance in metres at each point. Down comes from the sector before; the other
            /// points add the X and Z offsets from the Down point (see UpdateSectorDistances).
            /// </summary>
            public float[] pointDistances = new float[(int)(Side.None+1)];
            /// <summary>
            /// Union of the root colliders' bounds, stretched vertically. It decides which sector
            /// the camera and tracked objects are in.
            /// </summary>
            public Bounds bounds = new Bounds();
            /// <summary>
            /// Objects this sector owns and updates. DestroySector destroys them or returns them to
            /// the pool.
            /// </summary>
            public List<DynamicObject> dynamicObjects = new List<DynamicObject>(64);
            /// <summary>
            /// Spawned enemies in the order they were spawned. They wait here until
            /// AddInteractableObjects finds them within interact distance along the camera's main
            /// axis.
            /// </summary>
            public List<DynamicObject> nonactiveInteractionObjects = new List<DynamicObject>(64);
            /// <summary>
            /// Physics props instantiated with the sector and kept as they came from the prefab
            /// until ActivatePhysicObjects enables their colliders and makes their rigidbodies
            /// non-kinematic.
            /// </summary>
            public List<DynamicObject> nonactivePhysicObjects = new List<DynamicObject>(64);
            public Vector3 position = Vector3.zero;
            /// <summary>
            /// initialPos is the position the copy had when it was cached (the prefab position).
            /// position and rotation give where it sits now. toInitialRot is the inverse rotation,
            /// used to map world positions back into prefab space.
            /// </summary>
            public Vector3 initialPos = Vector3.zero;
            public Quaternion rotation = Quaternion.identity;
            public Quaternion toInitialRot = Quaternion.identity;
            /// <summary>
            /// Track points at each connection side. Down is set in CreateSectorDesc; the others
            /// are filled while CreateLevelTrackPoint walks the sector's track graph.
            /// </summary>
            public LevelTrackPoint[] levelTrackPoints = new LevelTrackPoint[(int)(Side.None+1)];
            public List<RespawnDesc> respawns = new List<RespawnDesc>(64);
            /// <summary>
            /// Stays true when there is nothing to spawn. CreateSectorDesc sets it false only when
            /// at least one respawn point was collected.
            /// </summary>
            public bool respawnDone = true;
            public float enemyHealthMultiplier = 1.0f;
            public Pickable[] autoPickables = new Pickable[0];
            /// <summary>
            /// Per bonus set, the number of sectors since that set last placed bonuses in this
            /// chain. -1 marks the sector that just received them. The array length must equal
            /// m_bonuses.Count, or the counters are restarted and no bonuses are placed.
            /// </summary>
            public int[] bonusSectorSkipped = new int[0];

            /// <summary>
            /// Maps a prefab-space point into this instance's world space: subtract the cached
            /// position, turn, then add the placed position. Example: initialPos (100,0,0),
            /// position (0,0,50), identity rotation, pos (105,0,2) gives (5,0,52).
            /// </summary>
            public Vector3 CalculateInstancePos(Vector3 pos)
            {
                return rotation*(pos-initialPos)+position;
            }

            /// <summary>
            /// Post-multiplies by the sector rotation. CreateSectorDesc uses the same order for
            /// respawn rotations.
            /// </summary>
            public Quaternion CalculateInstanceRot(Quaternion rot)
            {
                return rot*rotation;
            }
        }

        /// <summary>
        /// Quarter turns about the up axis: the value times 90 gives the degrees (see ToDegree).
        /// None is 4, which doubles as the modulus in the wrap-around arithmetic, so the order of
        /// the members must not change.
        /// </summary>
        private enum Transformation
        {
            _0        = 0,  //No changes and up is last in turn
            _90       = 1,  //+90 degree and right is last in turn
            _180      = 2,  //+180 degree and down is last in turn
            _270      = 3,  //+270 degree and left is last in turn
            None      = 4
        }

        /// <summary>
        /// Connection sides in a fixed order. CombineSectorAndPlayerTransform adds quarter-turn
        /// counts to these values modulo 4, so the numbering is part of the rotation math. None (4)
        /// is also used as the length of the per-side arrays.
        /// </summary>
        private enum Side
        {
            Down  = 0,
            Left  = 1,
            Up    = 2,
            Right = 3,
            None  = 4
        }

        /// <summary>
        /// Finish placement mode. Force puts the finish sector in as soon as GetNextSector allows
        /// it. InMeters puts it in when the track distance gets within reach of m_finishDistance.
        /// </summary>
        private enum ShowFinishSector
        {
            None     = 0,
            Force    = 1,
            InMeters = 2
        }

        /// <summary>
        /// Scene child found by name under sectorPrefabsObject. Init and Restart instantiate a
        /// fresh start sector from it.
        /// </summary>
        private Sector m_startSectorPrefab = null;
        /// <summary>
        /// Sector whose bounds contained the camera when it was last entered. All side lists hang
        /// off this sector.
        /// </summary>
        private SectorDesc m_currentSector = null;
        /// <summary>
        /// Chains of loaded sectors by player-relative side. Up is the straight-ahead chain from
        /// the current sector, Left and Right are chains starting at the current sector's branch
        /// points, and Down holds the sector just left behind. The fifth slot, at Side.None, is
        /// never used.
        /// </summary>
        private List<SectorDesc>[] m_sectors = new List<SectorDesc>[(int)(Side.None+1)];
        /// <summary>
        /// Parent of every light-probe anchor. Init deactivates it; the anchors are only read as
        /// positions through Renderer.lightProbeAnchor.
        /// </summary>
        private GameObject m_anchorContainer = null;
        private bool m_disableSectorRotation = false;
        /// <summary>
        /// Sectors waiting for teardown. ManualUpdate destroys one per frame, oldest first, to
        /// spread the cost of DestroySector.
        /// </summary>
        private List<SectorDesc> m_sectorsToDestroy = new List<SectorDesc>(16);

        /// <summary>
        /// Objects added with AddLightProbeObject as User type. They belong to no sector and are
        /// updated every frame, but never destroyed because they were passed.
        /// </summary>
        private List<DynamicObject> m_dynamicObjects = new List<DynamicObject>(64);

        private float m_forwardVisibleDistance = 0.0f;
        private float m_respawnDistanceSq = 0.0f;
        private float m_interactDistanceSq = 0.0f;
        private float m_unloadDistanceSq = 0.0f;
        private float m_fadeOutTime = 0.0f;
        private float m_enemyHealthMultiplier = 1.0f;
        /// <summary>
        /// Read in ManualUpdate for the current and previous sector. When false, objects that are
        /// passed or fall below their sector are neither faded nor unloaded.
        /// </summary>
        private bool m_destroyPassedObjects = true;

        /// <summary>
        /// Number of recently used sector ids that GetNextSector avoids. It is also the divisor
        /// when RespawnManager sizes its pools.
        /// </summary>
        private int m_uniqSectorCount = 4;

        private EnemyManager m_enemyManager = null;
        private EnemyOverDistanceDelegate m_enemyOverDistance = null;
        /// <summary>
        /// Given to each enemy when it becomes interactive in AddInteractableObjects.
        /// </summary>
        private IAttackTarget m_enemiesTarget = null;

        /// <summary>
        /// Parent of all pooled sector copies. It is created when the manager is constructed, not
        /// in Init.
        /// </summary>
        private GameObject m_cacheGameObject = new GameObject("@sectors");
        /// <summary>
        /// One pool per sector type, indexed by the Sector.Type value, with Finish as the last
        /// index. A slot stays null when the level has no sectors of that type.
        /// </summary>
        private SectorsCache[] m_cachedSectors = new SectorsCache[(int)Sector.Type.Finish+1];


        public SectorManager()
        {
            m_anchorContainer = new GameObject("@sector_anchors");
        }

        private bool m_initialized = false;

        /// <summary>
        /// Side announced with BeginTurn. Side.None means straight on. It is cleared whenever the
        /// camera enters a new sector.
        /// </summary>
        private Side m_onTurn = Side.None;
        /// <summary>
        /// Set by TurnDone and consumed in the next ManualUpdate, where it prunes every branch
        /// except the announced one.
        /// </summary>
        private bool m_turnDone = false;

        private Vector3 m_cameraPos = Vector3.zero;
        private Vector3 m_cameraDir = Vector3.forward;

        /// <summary>
        /// Ids of the sectors entered most recently, oldest first, capped at m_uniqSectorCount.
        /// GetNextSector avoids reusing them.
        /// </summary>
        private List<int> m_lastSetcorsID = null;

        /// <summary>
        /// Largest distance passed to ManualUpdate so far; it never decreases.
        /// </summary>
        private float m_currentDistance = 0.0f;
        /// <summary>
        /// Progress from 0 to 1. ManualUpdate only raises it; LoadSector can lower it when the
        /// finish line moves farther away.
        /// </summary>
        private float m_currentProgress = 0.0f;
        /// <summary>
        /// Offset added to the distance ratio in ManualUpdate. LoadSector resets it with the drop
        /// in progress whenever it pushes m_finishDistance farther out.
        /// </summary>
        private LerpFloat m_progressCorrection = null;

        /// <summary>
        /// Counts frames since the last sector load. ManualUpdate loads a new sector only when this
        /// is at least 3.
        /// </summary>
        private int m_framesFromLastSectorLoad = 0;

        private ShowFinishSector m_showFinishSector = ShowFinishSector.None;
        /// <summary>
        /// Target distance for InMeters mode. It only grows, through SetShowFinishSectorInMeters or
        /// when LoadSector finds a sector point past it.
        /// </summary>
        private float m_finishDistance = 0.0f;

        private List<BonusSet> m_bonuses = new List<BonusSet>(8);

        /// <summary>
        /// Clears the per-run state before a start sector is built, in both Init and Restart.
        /// Loaded sectors, pools, bonus sets and the public settings are not touched here.
        /// </summary>
        private void Reset()
        {
            m_onTurn = Side.None;
            m_turnDone = false;
            m_cameraPos = Vector3.zero;
            m_cameraDir = Vector3.forward;
            m_lastSetcorsID = new List<int>(4);
            m_currentDistance = 0.0f;
            m_currentProgress = 0.0f;
            m_progressCorrection = new LerpFloat();
            m_framesFromLastSectorLoad = 0;
            m_showFinishSector = ShowFinishSector.None;
            m_finishDistance = 0.0f;
        }

        /// <summary>
        /// Entry track point of the current sector. It is null until Init has succeeded.
        /// </summary>
        public LevelTrackPoint CurrentStartPoint
        {
            get
            {
                if(!m_initialized)
                {
                    return null;
                }

                return m_currentSector.levelTrackPoints[(int)Side.Down];
            }
        }

        /// <summary>
        /// The current sector, but only while the camera is inside the finish sector; null
        /// otherwise.
        /// </summary>
        public Sector FinishSector
        {
            get
            {
                if(!m_initialized)
                {
                    return null;
                }
                if(m_currentSector.sector.SectorType!=Sector.Type.Finish)
                    return null;
                return m_currentSector.sector;
            }
        }

        /// <summary>
        /// Value between 0 and 1 kept by ManualUpdate and LoadSector.
        /// </summary>
        public float distanceProgress
        {
            get
            {
                return m_currentProgress;
            }
        }

        /// <summary>
        /// Bonus pickables that CreateAutoPickableObjects placed in the current sector. The array
        /// is empty for the start sector.
        /// </summary>
        public Pickable[] currentAutoPickableObjects
        {
            get
            {
                if(!m_initialized || null==m_currentSector)
                {
                    return null;
                }

                return m_currentSector.autoPickables;
            }
        }

        /// <summary>
        /// Pools of spawned objects. They are filled once in Init and survive Restart.
        /// </summary>
        private RespawnManager m_respawnManager = new RespawnManager();
        /// <summary>
        /// Candidates used by every respawn point that lists no objects of its own. InitRespawns
        /// fills it from the default Respawn.
        /// </summary>
        private Respawn.RespawnObject[] m_defaultRespawnObjects = new Respawn.RespawnObject[0];

        //Public
        public void Destroy()
        {
            if(!m_initialized)
            {
                return;
            }

            for(int i=0; i<(int)(Side.None); ++i)
            {
                foreach(SectorDesc desc in m_sectors[i])
                {
                    // A foreach variable cannot be passed by ref, so each entry is copied into a
                    // local first.
                    SectorDesc destroyDesc = desc;
                    DestroySector(ref destroyDesc);
                }
            }

            DestroySector(ref m_currentSector);

            m_initialized = false;
        }

        /// <summary>
        /// Order matters. Bonus sets and default respawn objects must exist before
        /// CreateStartSector, because CreateSectorDesc reads both. The sector pools and respawn
        /// pools are built afterwards from the available sectors. Any early return leaves
        /// m_initialized false, so later calls stay no-ops.
        /// </summary>
        public void Init(InitData data)
        {
            if(null==data
                || null==data.startSectorPrefab
                || null==data.sectorContainer
                || null==data.enemyManager
                || null==data.enemyOverDistance)
            {
                return;
            }

            if(m_initialized)
            {
                Log.Error("SectorManager has been already initialized");
                return;
            }

            Reset();

            // Also done on Restart's path indirectly: anchors are only positioned, never shown.
            m_anchorContainer.SetActive(false);

            // Transform.FindChild searches only the direct children of the prefab holder. The
            // start sector is therefore the scene child with the same name as
            // data.startSectorPrefab, not that object itself.
            Transform sectorTr = data.sectorPrefabsObject.transform.FindChild(data.startSectorPrefab.name);
            if(!sectorTr)
            {
                DR_LOG.Error("unable to find start sector prefab "+data.startSectorPrefab.name);
                return;
            }

            m_startSectorPrefab = sectorTr.GetComponent<Sector>();
            if(null==m_startSectorPrefab)
            {
                DR_LOG.Error("start sector is not of Sector type");
                return;
            }

            m_enemyManager = data.enemyManager;
            m_enemyOverDistance = data.enemyOverDistance;
            m_disableSectorRotation = data.disableSectorRotation;
            m_forwardVisibleDistance = data.forwardVisibleDistance;
            m_respawnDistanceSq = data.respawnDistance*data.respawnDistance;
            m_interactDistanceSq = data.interactDistance*data.interactDistance;
            m_unloadDistanceSq = data.unloadDistance*data.unloadDistance;
            m_enemyHealthMultiplier = data.enemyHealthMultiplier;

            // Replaced with five fresh empty lists, so the per-side lookups in ManualUpdate never
            // see null.
            m_sectors = new List<SectorDesc>[(int)(Side.None+1)];
            for(int i=0; i<(int)(Side.None+1); ++i)
            {
                m_sectors[i] = new List<SectorDesc>();
            }

            // The start sector's bonus counters are sized from m_bonuses, so the bonus sets must
            // be built before the sector.
            InitBonuses(data.bonuses);
            InitRespawns(data.defaultRespawn);

            if(!CreateStartSector(m_startSectorPrefab))
            {
                return;
            }

            Sectors avalaibleSectors = new Sectors();
            avalaibleSectors.Init(data.sectorContainer, data.sectorPrefabsObject.gameObject);

            // CacheSectors instantiates two copies of each street, turn and junction prefab and
            // one copy of the finish prefab. All of them stay inactive under the "@sectors"
            // holder.
            CacheSectors(avalaibleSectors);
            CollectRespawnsData(avalaibleSectors);
            // Worked example: a forward visible distance of 100 gives ceil(100/30)=4, doubled to 8
            // respawn-carrying sectors for pool sizing.
            int maxRespawnCount = Mathf.CeilToInt(m_forwardVisibleDistance/30f)*2; //see all sectors from east to west and vise versa
            // Passing this lets cached zombies get the manager and lets each pooled instance be
            // wrapped as a DynamicObject.
            m_respawnManager.CacheObjects(maxRespawnCount, m_uniqSectorCount, this);

            m_initialized = true;
        }

        /// <summary>
        /// Rebuilds the run from a fresh start sector while keeping the sector pools and respawn
        /// pools. User objects are released first. All side chains are then torn down right away
        /// instead of one per frame, and if the new start sector fails, the manager falls back to
        /// uninitialized.
        /// </summary>
        public void Restart()
        {
            if(!m_initialized)
            {
                Log.Error("SectorManager has not been initialized");
                return;
            }

            foreach(DynamicObject dobj in m_dynamicObjects)
            {
                DestroyDynamicObject(dobj);
            }
            m_dynamicObjects.Clear();

            // AddToDestroy empties each side list in place, so the lists stay valid for the next
            // run.
            foreach(List<SectorDesc> ss in m_sectors)
            {
                AddToDestroy(ss);
            }
            foreach(SectorDesc s in m_sectorsToDestroy)
            {
                SectorDesc destroyS = s;
                // DestroySector(ref m_currentSector) below nulls the field, so the new start
                // sector is built with m_currentSector null and gets no auto pickables.
                DestroySector(ref destroyS); //very slow
            }
            m_sectorsToDestroy.Clear(); //just in case
            DestroySector(ref m_currentSector);

            Reset();

            if(!CreateStartSector(m_startSectorPrefab))
            {
                m_initialized = false;
                return;
            }
        }

        /// <summary>
        /// Instantiates the start prefab at its own position, adds its quality-dependent decals and
        /// particles, then moves it to the origin without rotation. Because initialPos is the
        /// prefab position, CalculateInstancePos maps prefab space onto the origin-based copy. Both
        /// transforms are _0, so the prefab's own Up is the forward direction.
        /// </summary>
        private bool CreateStartSector(Sector startSector)
        {
            if(!startSector)
            {
                return false;
            }

            Transformation sectorTransform = Transformation._0;
            Transformation playerTransform = Transformation._0;
            Quaternion sectorrot = Quaternion.identity;

            GameObject newGO
                = MonoBehaviour.Instantiate(
                                        startSector.gameObject,
                                        startSector.transform.position,
                                        Quaternion.identity) as GameObject;
            if(!newGO)
            {
                DR_LOG.Error("unable to instantiate start sector "+startSector.name);
                return false;
            }
            newGO.SetActive(true);

            Sector newSector = newGO.GetComponent<Sector>();
            if(!newSector)
            {
                DR_LOG.Error("start sector is not sector. "+startSector.name);
                return false;
            }
            newSector.Init();
            // Runs before the move to the origin. The added decals and particles are parented to
            // the sector, so they travel with it.
            CreateSectorObjectsByQuality(newSector);
            newSector.transform.position = Vector3.zero;
            newSector.transform.rotation = sectorrot;

            m_currentSector = CreateSectorDesc(newSector,
                                                sectorTransform,
                                                playerTransform,
                                                0.0f,
                                                startSector.transform.position,
                                                null,
                                                null);
            if(m_currentSector==null)
            {
                Log.Error("unable to create start sector "+newSector.name);
                return false;
            }
            // Forced to true, so no respawn objects are ever spawned in the start sector, even if
            // it has respawn points.
            m_currentSector.respawnDone = true;

            // The player starts inside this sector, so its physics props are switched on at once
            // instead of waiting for ManualUpdate.
            ActivatePhysicObjects(m_currentSector);

            return true;
        }

        public void SetFadeOutTime(float time)
        {
            m_fadeOutTime = time;
        }

        /// <summary>
        /// Forwards the target to m_enemyManager, which is only set by Init, so this must be called
        /// after Init.
        /// </summary>
        public void SetEnemiesTarget(IAttackTarget target)
        {
            m_enemiesTarget = target;
            m_enemyManager.SetEnemiesTarget(target);
        }

        public void SetDestroyPassedOjects(bool destroy)
        {
            m_destroyPassedObjects = destroy;
        }

        /// <summary>
        /// Registers an existing object so its light-probe anchor follows it. The owning sector is
        /// the first one whose bounds contain the object: the current sector, then the Down, Left,
        /// Up and Right lists in that order, falling back to the current sector. User objects go to
        /// the global list and keep their parent. Autodestroy objects are parented to that sector
        /// and destroyed with it.
        /// </summary>
        public void AddLightProbeObject(GameObject go, bool autoDestroy)
        {
            if(!m_initialized)
            {
                return;
            }

            if(!go)
            {
                return;
            }

            Vector3 oPos = go.transform.position;
            SectorDesc s = m_currentSector;
            if(!s.bounds.Contains(oPos))
            {
                for(int i=0; i<(int)(Side.None); ++i)
                {
                    bool found = false;
                    List<SectorDesc> secs = m_sectors[i];
                    foreach(SectorDesc sec in secs)
                    {
                        if(!sec.bounds.Contains(oPos))
                            continue;

                        s = sec;
                        found = true;
                        break;
                    }

                    if(found)
                        break;
                }
            }

            DynamicObject.Type t = autoDestroy ? DynamicObject.Type.User_Autodestroy : DynamicObject.Type.User;
            // With the Autodestroy type this call already re-parents the object under the sector,
            // before the duplicate check below runs.
            DynamicObject d = CreateDynamicObject(go, t, s);
            if(null==d)
            {
                return;
            }

            switch(t)
            {
                case DynamicObject.Type.User:
                    foreach(DynamicObject dobj in m_dynamicObjects)
                    {
                        if(dobj.objectTransform.gameObject!=go)
                            continue;

                        Log.Error("light probe object "+go.name+" has been already added to dobjects");
                        return;
                    }
                    m_dynamicObjects.Add(d);
                break;
                
                case DynamicObject.Type.User_Autodestroy:
                    foreach (DynamicObject dobj in s.dynamicObjects)
                    {
                        if(dobj.objectTransform.gameObject!=go)
                            continue;

                        Log.Error("light probe object "+go.name+" has been already added to sector");
                        return;
                    }
                    s.dynamicObjects.Add(d);
                break;
            }
        }

        /// <summary>
        /// Only searches the global User list, so objects added with autoDestroy are not found
        /// here. Releasing a User object unparents it and deletes its anchor, but leaves the
        /// GameObject alive.
        /// </summary>
        public void RemoveLightProbeObject(GameObject go)
        {
            if(!m_initialized)
            {
                return;
            }

            if(!go)
            {
                return;
            }

            for (int n=0, nn=m_dynamicObjects.Count; n<nn; ++n)
            {
                DynamicObject dobj = m_dynamicObjects[n];
                if(dobj.objectTransform.gameObject!=go)
                    continue;

                DestroyDynamicObject(dobj);
                m_dynamicObjects.RemoveAt(n);
                return;
            }

            Log.Error("RemoveLightProbeObject: light probe object "+go.name+" not found");
        }

        /// <summary>
        /// Releases the tracked object with this transform, looking in the current sector and then
        /// in every side list. The effect depends on the object's type: pooled objects go back to
        /// their pool, Physic and Autodestroy objects are destroyed, and User objects are only
        /// unparented. Returns whether a match was found.
        /// </summary>
        public bool DestroyObject(Transform obj)
        {
            if(!m_initialized)
            {
                return false;
            }

            if(DestroyDynamicObject(obj, m_currentSector.dynamicObjects))
            {
                return true;
            }

            foreach(List<SectorDesc> ss in m_sectors)
            {
                foreach(SectorDesc s in ss)
                {
                    if(DestroyDynamicObject(obj, s.dynamicObjects))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The list is changed only just before returning, so the foreach never continues after the
        /// list has been modified.
        /// </summary>
        private bool DestroyDynamicObject(Transform obj, List<DynamicObject> dynamicObjects)
        {
            foreach(DynamicObject dobj in dynamicObjects)
            {
                if(dobj.objectTransform!=obj)
                    continue;

                DestroyDynamicObject(dobj);
                dynamicObjects.Remove(dobj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses which branch list ManualUpdate loads, spawns into and activates. The choice
        /// lasts until the camera enters another sector.
        /// </summary>
        public void BeginTurn(bool right)
        {
            if(!m_initialized)
            {
                return;
            }

            m_onTurn = right ? Side.Right : Side.Left;
        }

        public void TurnDone()
        {
            if(!m_initialized)
            {
                return;
            }

            m_turnDone = true;
        }

        /// <summary>
        /// From now on GetNextSector tries to place the finish sector at the next opportunity; see
        /// the Force case there.
        /// </summary>
        public void SetShowFinishSector()
        {
            m_showFinishSector = ShowFinishSector.Force;
        }

        /// <summary>
        /// Only moves the finish farther away. For example, with m_finishDistance at 500, a call
        /// with 400 is ignored; the first call after Reset sets it because the field starts at 0.
        /// </summary>
        public void SetShowFinishSectorInMeters(float distance)
        {
            if(distance<m_finishDistance)
                return;
            
            m_finishDistance = distance;
            m_showFinishSector = ShowFinishSector.InMeters;
        }

        /// <summary>
        /// Per-frame driver. In order, it: updates progress; moves the current sector forward when
        /// the camera has crossed into a following sector; unloads the old sector once it is far
        /// enough behind; prunes branches after TurnDone; does one of destroy, load or spawn; and
        /// finally updates tracked objects in the previous, current, ahead and branch sectors.
        /// </summary>
        public void ManualUpdate(float dt, Vector3 cameraPos, Vector3 cameraDir, float distance)
        {
            if(!m_initialized)
            {
                return;
            }

            if(null==m_currentSector)
            {
                return;
            }

            // Example: with a finish at 1000, distance 250 and a correction of 0, progress becomes
            // 0.25. Progress only rises here, and only on frames where the distance grows.
            if(m_currentDistance<distance)
            {
                m_currentDistance = distance;

                float cp = Mathf.Clamp01(m_currentDistance/m_finishDistance+m_progressCorrection.Value);
                if(cp>m_currentProgress)
                {
                    m_currentProgress = cp;
                }
            }

            m_cameraPos = cameraPos;
            m_cameraDir = cameraDir;

            // The correction is stepped after it has been used, so this frame's progress reads the
            // previous frame's value.
            m_progressCorrection.Update(dt);

            // Stays true while this frame's single heavy job (sector switch, destroy, load or
            // spawn) has not been used yet.
            bool reset = true;

            ++m_framesFromLastSectorLoad;
            if(!m_currentSector.bounds.Contains(m_cameraPos))
            {
                List<SectorDesc> onTurnSectorContainer = null;
                Side newSide = Side.None;
                // Only the first sector of the Left, Up and Right lists is checked, and Down is
                // skipped, so moving backwards never changes the current sector.
                for(int i=(int)Side.Left; i<(int)Side.None; ++i)
                {
                    List<SectorDesc> secs = m_sectors[i];
                    if(0==secs.Count)
                        continue;

                    SectorDesc probabelSector = secs[0];
                    if(!probabelSector.bounds.Contains(m_cameraPos))
                        continue;

                    onTurnSectorContainer = secs;
                    newSide = (Side)i;
                    break;
                }

                if(null!=onTurnSectorContainer)
                {
                    m_onTurn = Side.None;

                    // Every other side list is queued for teardown. The entered branch's slot gets
                    // a fresh empty list, unless it is the Up list, whose slot is overwritten with
                    // the same list a few lines below.
                    for(int i=0; i<(int)Side.None; ++i)
                    {
                        if(m_sectors[i]==onTurnSectorContainer)
                        {
                            if(newSide!=Side.Up)
                            {
                                m_sectors[i] = new List<SectorDesc>();
                            }
                        }
                        else
                        {
                            AddToDestroy(m_sectors[i]);
                        }
                    }

                    // Down was emptied in place by AddToDestroy above, so after this it holds
                    // exactly the sector just left. Example: entering Left [L1,L2] queues the Up
                    // and Right chains, then the current sector becomes L1, Up becomes [L2] and
                    // Left becomes empty.
                    m_sectors[(int)Side.Down].Add(m_currentSector);
                    m_currentSector = onTurnSectorContainer[0];
                    onTurnSectorContainer.RemoveAt(0);
                    m_sectors[(int)Side.Up] = onTurnSectorContainer;
                    ActivatePhysicObjects(m_currentSector);

                    // The start sector adds its id of -1 here the first time it is left behind.
                    m_lastSetcorsID.Add(m_currentSector.sectorID);
                    if(m_lastSetcorsID.Count>m_uniqSectorCount)
                    {
                        m_lastSetcorsID.RemoveAt(0);
                    }

                    // Re-bases the track distances on the distance actually travelled. The new
                    // current sector starts at m_currentDistance, and each following sector starts
                    // at the Up distance of the one before it.
                    if(m_showFinishSector==ShowFinishSector.InMeters)
                    {
                        UpdateSectorDistances(m_currentSector, m_currentDistance);

                        float prevDistance = m_currentSector.pointDistances[(int)Side.Up];
                        for(int i=0, ii=onTurnSectorContainer.Count; i<ii; ++i)
                        {
                            SectorDesc desc = onTurnSectorContainer[i];
                            UpdateSectorDistances(desc, prevDistance);
                            prevDistance = desc.pointDistances[(int)Side.Up];
                        }
                    }

                    reset = false;
                }
            }

            // The previous sector is released once the camera is at least the unload distance away
            // from its bounds.
            List<SectorDesc> prevSectors = m_sectors[(int)Side.Down];
            if(prevSectors.Count>0)
            {
                if(prevSectors[0].bounds.SqrDistance(m_cameraPos)>=m_unloadDistanceSq)
                {
                    AddToDestroy(prevSectors);
                }
            }

            // After a finished turn only the chosen branch survives. m_onTurn is kept, so loading
            // and spawning keep following that branch until the camera enters it.
            if(m_turnDone)
            {
                m_turnDone = false;

                if(m_onTurn!=Side.None)
                {
                    //destroy previous sectors as they never be reused currently
                    List<SectorDesc> prevSectors2 = m_sectors[(int)Side.Down];
                    if(prevSectors2.Count>0)
                    {
                        AddToDestroy(prevSectors2);
                    }

                    //destroy up sectors as wrong road has been choosen
                    List<SectorDesc> currentSectors = m_sectors[(int)Side.Up];
                    if(currentSectors.Count>0)
                    {
                        AddToDestroy(currentSectors);
                    }

                    //destroy not used sectors
                    List<SectorDesc> sideSectors = m_sectors[(m_onTurn==Side.Left) ? (int)Side.Right : (int)Side.Left];
                    if(sideSectors.Count>0)
                    {
                        AddToDestroy(sideSectors);
                    }
                }
            }

            // Tears down one queued sector per frame, oldest first, and uses up this frame's job
            // slot.
            if(reset && m_sectorsToDestroy.Count>0)
            {
                SectorDesc destroyS = m_sectorsToDestroy[0];
                DestroySector(ref destroyS);
                m_sectorsToDestroy.RemoveAt(0);
                reset = false;
            }

            // Loads at most one sector every three frames, onto the announced branch if there is
            // one, otherwise straight ahead. Nothing is loaded when the current sector has no
            // connection point on that side, for example a plain street while a turn is announced.
            if(reset && m_framesFromLastSectorLoad>=3)
            {
                int idx = (int)((m_onTurn!=Side.None) ? m_onTurn : Side.Up);

                Sector.Point cp = m_currentSector.points[idx];
                if(null!=cp)
                {
                    List<SectorDesc> sectors = m_sectors[idx];

                    float maxVisibleDistance = m_forwardVisibleDistance;
                    float curDist = 0.0f;
                    // Every path through the body ends in a break, so this runs at most once per
                    // frame. Example with a visible distance of 60: if the last sector's exit is
                    // 45 m from the camera, one more sector is loaded; at 70 m nothing is loaded.
                    while(curDist<maxVisibleDistance)
                    {
                        SectorDesc prevSector = m_currentSector;
                        if(sectors.Count>0)
                        {
                            SectorDesc lastSector = sectors[sectors.Count-1];
                            Sector.Point lastSectorEndPoint = lastSector.points[(int)Side.Up];
                            if(null==lastSectorEndPoint)
                            {
                                break;
                            }

                            curDist = Vector3.Distance(lastSectorEndPoint.connectionPoint.transform.position, m_cameraPos);
                            if(curDist>maxVisibleDistance)
                            {
                                break;
                            }

                            prevSector = lastSector;
                        }

                        // The first sector of a chain attaches to the current sector's branch
                        // side; later sectors attach to the Up point of the last sector in the
                        // chain.
                        SectorDesc loadedSector = LoadSector(prevSector, (prevSector==m_currentSector) ? (Side)idx : Side.Up, sectors);
                        if(loadedSector==null)
                        {
                            break;
                        }

                        sectors.Add(loadedSector);
                        reset = false;
                        m_framesFromLastSectorLoad = 0;
                        break;
                    }
                }
            }

            // Spawning runs only when no other job used the frame. The current sector's respawns
            // come first, then the first unfinished sector of the active chain.
            if(reset)
            {
                if(!m_currentSector.respawnDone)
                {
                    reset = SpawnObject(m_currentSector);
                }
                else if(m_onTurn!=Side.None)
                {
                    List<SectorDesc> onTurnSectors = m_sectors[(int)m_onTurn];
                    reset = SpawnObjects(onTurnSectors);
                }
                else
                {
                    List<SectorDesc> currentSectors = m_sectors[(int)Side.Up];
                    reset = SpawnObjects(currentSectors);
                }
            }

            // Dominant horizontal axis of the view: 0 for X, 2 for Z. Example: direction
            // (0.3,0,-0.9) gives 2, so interaction ranges are measured along Z only.
            int axisIndex = (Mathf.Abs(m_cameraDir.x)>Mathf.Abs(m_cameraDir.z)) ? 0 : 2;

            // The User objects: they are tracked but never destroyed for being passed.
            UpdateDynamicObjects(m_dynamicObjects, false);

            {//current sector;
                AddInteractableObjects(m_currentSector, axisIndex);
                UpdateDynamicObjects(m_currentSector.dynamicObjects, m_destroyPassedObjects); //may add new objects
            }

            {//up sectors
                // Only the first sector ahead has its objects updated. Physics activation and
                // enemy activation walk the whole chain but stop at the first sector that still
                // has an enemy out of range, so farther sectors wait for nearer ones.
                List<SectorDesc> upSectors = m_sectors[(int)Side.Up];
                int maxActiveSectors = Mathf.Min(upSectors.Count, 1);
                for(int j=0; j<maxActiveSectors; ++j)
                {
                    SectorDesc curSector = upSectors[j];
                    UpdateDynamicObjects(curSector.dynamicObjects, false); //may add new objects
                }

                foreach(SectorDesc curSector in upSectors)
                {
                    ActivatePhysicObjects(curSector);
                    if(AddInteractableObjects(curSector, axisIndex))
                        break;
                }
            }

            {//on turn sectors
                if(m_onTurn!=Side.None)
                {
                    List<SectorDesc> onTurnSectors = m_sectors[(int)m_onTurn];
                    int maxActiveOnTurnSectors = Mathf.Min(onTurnSectors.Count, 1);
                    for(int j=0; j<maxActiveOnTurnSectors; ++j)
                    {
                        SectorDesc curSector = onTurnSectors[j];
                        UpdateDynamicObjects(curSector.dynamicObjects, false); //may add new objects
                    }

                    foreach(SectorDesc curSector in onTurnSectors)
                    {
                        ActivatePhysicObjects(curSector);
                        if(AddInteractableObjects(curSector, axisIndex))
                            break;
                    }
                }
            }

            {//previous sector
                // The sector just left keeps updating, so its objects can still fade and unload
                // once they are behind the camera and far enough away.
                List<SectorDesc> previousSectors = m_sectors[(int)Side.Down];
                if(previousSectors.Count>0)
                {
                    SectorDesc previousSector = previousSectors[0];
                    UpdateDynamicObjects(previousSector.dynamicObjects, m_destroyPassedObjects); //may add new objects
                }
            }
        }

        /// <summary>
        /// Activates waiting spawned objects in spawn order, starting from nonactiveInterObjIndex.
        /// It stops at the first one farther than the interact distance along axisIndex, which
        /// returns true. It returns false when nothing is waiting. Example: interact distance 20
        /// (squared 400) and an object 25 ahead on Z gives 625&gt;400, so it stops there.
        /// </summary>
        private bool AddInteractableObjects(SectorDesc s, int axisIndex)
        {
            if(s.nonactiveInterObjIndex>=s.nonactiveInteractionObjects.Count)
            {
                return false;
            }

            int count = s.nonactiveInteractionObjects.Count;
            while(s.nonactiveInterObjIndex<count)
            {
                DynamicObject io = s.nonactiveInteractionObjects[s.nonactiveInterObjIndex];
                Vector3 ioPos = io.objectTransform.position;
                Vector3 posDelta = ioPos-m_cameraPos;
                {
                    float coord = posDelta[axisIndex];
                    if((coord*coord)>m_interactDistanceSq) //check for XZ only
                    {
                        return true;
                    }

                    switch(io.type)
                    {
                        // Only spawned enemies are handed a target and registered with
                        // EnemyManager; other spawned objects are simply moved into
                        // dynamicObjects.
                        case DynamicObject.Type.SpawnedEnemy:
                            {
                                Enemy e = io.objectTransform.GetComponent<Enemy>();
                                e.Attack(m_enemiesTarget); //probably this is too early to set target
                                m_enemyManager.AddEnemy(e);
                            }
                        break;
                    }

                    s.dynamicObjects.Add(io); //may be sync problem
                }

                // The entry stays in the list; advancing the index is what marks it as active, so
                // DestroySector will not release it twice.
                ++s.nonactiveInterObjIndex;
            }

            return false;
        }

        /// <summary>
        /// Instantiates the prepared sector's physics props at this instance's placement, using the
        /// same position mapping as CalculateInstancePos. It must run after the desc's rotation,
        /// position and initialPos are set. A non-empty list means the props already exist, so
        /// nothing is created twice.
        /// </summary>
        private void CreatePhysicObjects(SectorDesc s)
        {
            if(s.nonactivePhysicObjects.Count>0)
            {
                return; //already created
            }

            SectorPrepared prepared = s.sector.PreparedSector;
            if(!prepared)
            {
                return;
            }

            GameObject[] physicObjects = prepared.PhysicObjects;
            if(null==physicObjects)
            {
                return;
            }

            foreach(GameObject physicObject in physicObjects)
            {
                Transform physicObjectTransform = physicObject.transform;
                Vector3 instPos = s.rotation*(physicObjectTransform.position-s.initialPos)+s.position;
                GameObject instance
                    = MonoBehaviour.Instantiate(physicObject
                                                , instPos
                                                , s.rotation*physicObjectTransform.rotation)
                            as GameObject;
                if(!instance)
                {
                    continue;
                }

                DynamicObject d = CreateDynamicObject(instance, DynamicObject.Type.Physic, s);
                if(null==d)
                {
                    // Instances rejected by CreateDynamicObject (for example static objects) are
                    // destroyed right away instead of being left untracked in the scene.
                    MonoBehaviour.Destroy(instance);
                    continue;
                }

                s.nonactivePhysicObjects.Add(d);
            }
        }

        /// <summary>
        /// Enables every collider and makes every rigidbody non-kinematic on the waiting props,
        /// then moves them to dynamicObjects. Because the waiting list is cleared, later calls do
        /// nothing.
        /// </summary>
        private void ActivatePhysicObjects(SectorDesc s)
        {
            if(0==s.nonactivePhysicObjects.Count)
            {
                return;
            }

            foreach(DynamicObject d in s.nonactivePhysicObjects)
            {
                Collider[] cs = d.objectTransform.GetComponentsInChildren<Collider>();
                foreach(Collider c in cs)
                {
                    c.enabled = true;
                }

                Rigidbody[] rbs = d.objectTransform.GetComponentsInChildren<Rigidbody>();
                foreach(Rigidbody rb in rbs)
                {
                    rb.isKinematic = false;
                }
            }
            s.dynamicObjects.AddRange(s.nonactivePhysicObjects);
            s.nonactivePhysicObjects.Clear();
        }

        /// <summary>
        /// Builds the next sector attached to fromSector's point on the given side. It works out
        /// the new travel direction, asks GetNextSector for a pool copy and rotation, places that
        /// copy so its entry point meets fromSector's exit point, and wraps it in a SectorDesc. It
        /// returns null on any failure, and also once a finish sector has been reached while a
        /// finish mode is on, which stops further loading past it.
        /// </summary>
        private SectorDesc LoadSector(SectorDesc fromSector, Side side, List<SectorDesc> prevSectors)
        {
            if(null==fromSector || side==Side.None)
            {
                return null;
            }

            if(m_showFinishSector!=ShowFinishSector.None && fromSector.sector.SectorType==Sector.Type.Finish)
            {
                return null;
            }

            Sector.Point fromSectorPoint = fromSector.points[(int)side];
            if(null==fromSectorPoint)
            {
                Log.Error("invalid sector connection point. sector="+fromSector.sector.name+" side="+side);
                return null;
            }

            Transformation newPlayerTransform = Transformation.None;
            switch(side)
            {
                case Side.Up: newPlayerTransform = fromSector.playerTransform; break;
                // Turning left adds 90 degrees and turning right adds 270. Example: player _90
                // turning right gives 90+270=360, which wraps to _0.
                case Side.Left: newPlayerTransform = CombineTransforms(fromSector.playerTransform, Transformation._90); break;
                case Side.Right: newPlayerTransform = CombineTransforms(fromSector.playerTransform, Transformation._270); break;
                default:
                    Log.Error("unable to calculate new player transformation. sector="+fromSector.sector.name
                                +" player transfrom="+fromSector.playerTransform+" side="+side);
                    return null;
            }

            Sector newSectorPrefab = null;
            Transformation newSectorTransform = Transformation.None;
            SectorsCache.CachedSector cachedSect = null;
            // The current sector plus the chain being extended. GetNextSector uses this to avoid
            // recent ids and to look for junctions before placing the finish.
            List<SectorDesc> lastSectors = new List<SectorDesc>(prevSectors.Count+1);
            if(m_currentSector!=null)
            {
                lastSectors.Add(m_currentSector);
            }
            lastSectors.AddRange(prevSectors);
            if(!GetNextSector(fromSector, side, lastSectors, out cachedSect, out newSectorTransform))
            {
                Log.Error("unbale to get next sector prefab");
                return null;
            }

            newSectorPrefab = cachedSect.sector;
            Vector3 prefabPos = cachedSect.initialPos;

            Sector.Point prefabStartPoint = GetSectorPoint(newSectorPrefab, newSectorTransform, newPlayerTransform, Side.Down); //sector is disabled now, so we calculate with sector\player transformations
            if(null==prefabStartPoint)
            {
                Log.Error("unable to get start(down) sector point. "+newPlayerTransform+" "+newSectorTransform);
                return null;
            }
            // Offset from the entry point to the sector origin in prefab space, turned by the new
            // rotation and added to the exit point. Example with identity rotation: prefab at
            // (0,0,0) with its entry at (0,0,-10), exit at (0,0,40), places the sector at
            // (0,0,50), so the entry lands on (0,0,40).
            Vector3 newPosition = prefabPos-prefabStartPoint.connectionPoint.transform.position;
            Quaternion newRotation = Quaternion.AngleAxis(-ToDegree(newSectorTransform), Vector3.up);
            newPosition = newRotation*newPosition;
            Vector3 newSectorPos = fromSectorPoint.connectionPoint.transform.position+newPosition;

            // Marked before activation, so later GetNextSector calls skip this copy until
            // DestroySector frees it.
            cachedSect.inUse = true;
            Sector newSector = newSectorPrefab;
            newSector.transform.position = newSectorPos;
            newSector.transform.rotation = newRotation;
            newSector.gameObject.SetActive(true);

            SectorDesc newSectorDesc = CreateSectorDesc(newSector,
                                                        newSectorTransform,
                                                        newPlayerTransform,
                                                        fromSector.pointDistances[(int)side],
                                                        prefabPos,
                                                        fromSector,
                                                        cachedSect);
            if(newSectorDesc==null)
            {
                return null;
            }
            // Links the exit track point of the previous sector to the new sector's entry, joining
            // the track graph across sectors.
            fromSector.levelTrackPoints[(int)side].SetForwardLevelTrackPoint(newSectorDesc.levelTrackPoints[(int)Side.Down]);

            // If any point of the new sector, plus 5 m, reaches the current finish distance, the
            // finish is pushed out to that point and progress is recomputed. Example: progress 0.8
            // at distance 400, and a point at 520 gives a finish of 525, a new progress of
            // 400/525≈0.762, and a correction reset with 0.038.
            if(m_showFinishSector==ShowFinishSector.InMeters)
            {
                for(int i=0; i<(int)Side.None; ++i)
                {
                    float dist = newSectorDesc.pointDistances[i]+5.0f;
                    if(dist<m_finishDistance)
                        continue;

                    float newProgress = Mathf.Clamp01(m_currentDistance/dist);
                    m_progressCorrection.Reset(m_currentProgress-newProgress, 0.0f, 3.0f);
                    m_currentProgress = newProgress;
                    m_finishDistance = dist;
                }
            }

            // Creates a User-type record for the finish door with this sector. That places the
            // door's light-probe anchor in the sector's prefab space; the door is not re-parented.
            if(newSectorDesc.sector.SectorType==Sector.Type.Finish)
            {
                Sector_Finish endSector = newSectorDesc.sector as Sector_Finish;
                if(endSector.Door)
                {
                    CreateDynamicObject(endSector.Door.gameObject
                                        , DynamicObject.Type.User
                                        , newSectorDesc);
                }
            }
            return newSectorDesc;
        }

        /// <summary>
        /// Fills a SectorDesc in a fixed order: bounds, connection points, distances, enemy
        /// coefficient, track points, transforms, respawn points, physics props, bonus counters and
        /// pickables. A missing root collider or missing entry point sends it to the error path,
        /// which releases the instance through DestroySector and returns null.
        /// </summary>
        private SectorDesc CreateSectorDesc(Sector sector,
                                            Transformation sectorTransform,
                                            Transformation playerTransform,
                                            float downPointDistance,
                                            Vector3 initialSectorPos,
                                            SectorDesc prevSector,
                                            SectorsCache.CachedSector cachedSector)
        {
            if(!sector)
            {
                return null;
            }

            SectorDesc desc = new SectorDesc();
            desc.sector = sector;
            desc.cachedSector = cachedSector;
            if(null!=cachedSector)
            {
                desc.sectorID = cachedSector.id;
            }

            // A break anywhere in the block skips to the error path after the loop. The only
            // successful exit is the return at its end.
            do   //goto block
            {
                //prepare
                if(!CalculateColliderBounds(desc.sector.gameObject, ref desc.bounds))
                {
                    break;
                }
                for(int i=0; i<(int)Side.None; ++i)
                {
                    desc.points[i] = GetSectorPoint(desc.sector, sectorTransform, playerTransform, (Side)i);
                }
                if(null==desc.points[(int)Side.Down])
                {
                    Log.Error("sector "+sector.name+" has no down point. sector type="+desc.sector.SectorType+" id="+sector.GetInstanceID());
                    break;
                }
                UpdateSectorDistances(desc, downPointDistance);
            
                // Example: if the delegate returns 0.25 for this entry distance, a quarter of the
                // respawn points are kept on the first spawn.
                desc.enemyCoeff = Mathf.Clamp01(m_enemyOverDistance(downPointDistance));

                // The entry track point is built first. SetLevelTrackPoint then walks the track
                // graph from it and fills levelTrackPoints for the other sides it reaches.
                LevelTrackPoint trackPoint = new LevelTrackPoint(desc.points[(int)Side.Down].trackPoint.name, desc.sector.name);
                SetLevelTrackPoint(trackPoint, desc.points[(int)Side.Down].trackPoint, desc);
                desc.levelTrackPoints[(int)Side.Down] = trackPoint;

                //apply
                desc.sectorTransform = sectorTransform;
                desc.playerTransform = playerTransform;
                desc.position = desc.sector.transform.position;
                desc.initialPos = initialSectorPos;
                desc.enemyHealthMultiplier = m_enemyHealthMultiplier;

                // The same negative-degree rotation that LoadSector used to place the copy, so the
                // stored mapping matches the scene.
                Quaternion invertedRotation = Quaternion.AngleAxis(-ToDegree(sectorTransform), Vector3.up);
                desc.rotation = invertedRotation;
                desc.toInitialRot = Quaternion.Inverse(invertedRotation);

                //respawns
                SectorPrepared sectorPrepared = desc.sector.PreparedSector;
                if(sectorPrepared)
                {
                    // Respawns are requested for the prefab side that acts as the entry, as chosen
                    // from the two transforms.
                    Respawn[] resp = sectorPrepared.GetSortedRespawns((int)CombineSectorAndPlayerTransform(sectorTransform, playerTransform, Side.Down));
                    if(resp!=null)
                    {
                        desc.respawns.Capacity = resp.Length;
                        foreach(Respawn respawn in resp)
                        {
                            if(null==respawn)
                                continue;

                            SectorDesc.RespawnDesc resp2;
                            // Respawn points without their own candidates share the default list.
                            resp2.objects = (respawn._Objects.Length>0) ? respawn._Objects : m_defaultRespawnObjects;
                            // Same mapping as CalculateInstancePos, worked out once here.
                            resp2.pos = desc.rotation*(respawn.transform.position-initialSectorPos)+desc.position;
                            resp2.rot = respawn.transform.rotation*desc.rotation;
                            desc.respawns.Add(resp2);
                        }
                    }
                }
                desc.respawnDone = (desc.respawns.Count==0);

                //additional objects (for example electricity or others)
                if(Quality.physicObjects)
                {
                    CreatePhysicObjects(desc);
                }

                desc.sector.SetSectorDesc(desc);
                InitSectorAutoPickableObjects(desc, prevSector);
                // m_currentSector is still null while the start sector is built, so the start
                // sector never gets bonus pickables.
                if(m_currentSector!=null)
                {
                    CreateAutoPickableObjects(desc);
                }

                return desc;
            }while(false);

            //error processing
            DestroySector(ref desc);
            return null;
        }

        /// <summary>
        /// Picks a pool copy and a quarter-turn rotation for the sector leaving fromSector through
        /// side. Finish modes can return the finish copy or ban junctions. Otherwise it makes a
        /// weighted random pick among free copies whose id was not used recently, falling back to
        /// recently used ones, and then picks a rotation allowed for that sector type.
        /// </summary>
        private bool GetNextSector(SectorDesc fromSector, Side side, List<SectorDesc> prevSectors, out SectorsCache.CachedSector cachedSector, out Transformation sectorTransform)
        {
            cachedSector = null;
            sectorTransform = Transformation.None;

            // New travel direction after leaving through side; Down reverses it by 180 degrees.
            Transformation newPlayerTransform = CalculateTransform(fromSector.playerTransform, side);
            if(newPlayerTransform==Transformation.None)
            {
                return false;
            }

            bool forceInfinity = false;
            // In InMeters or Force mode, having no cached finish sector returns false, so
            // LoadSector logs an error and nothing further is loaded.
            switch(m_showFinishSector)
            {
                case ShowFinishSector.InMeters:
                {
                    SectorsCache finishSectors = m_cachedSectors[(int)Sector.Type.Finish];
                    if(finishSectors==null || finishSectors.sectors.Length==0 || finishSectors.sectors[0].Count==0) //avalaible not setted, so don't setup finish line
                    {
                        return false;
                    }

                    float finishVisibleDist = 15.0f;
                    // Example: finish at 500 and visible distance 100. From a point at 485 the
                    // finish sector is placed, unless the chain contains a crossroads or
                    // T-junction; from 370 onward the next check bans junctions so the road stays
                    // single.
                    if(fromSector.pointDistances[(int)side]>=m_finishDistance-finishVisibleDist) //last metres before and under finish line
                    {
                        //check: do we have crosses or tjuncts between streets
                        bool hasCrossOrTJunct = false;
                        foreach(SectorDesc s in prevSectors)
                        {
                            if(s.sector.SectorType==Sector.Type.Crossroads || s.sector.SectorType==Sector.Type.TJunction)
                            {
                                hasCrossOrTJunct = true;
                                break;
                            }
                        }
                        if(!hasCrossOrTJunct)
                        {
                            cachedSector = finishSectors.sectors[0][0];
                            sectorTransform = newPlayerTransform;
                            return true;
                        }
                        else
                        {
                            //else we need infinity
                            Log.Warning("unable to show finish now");
                            forceInfinity = true;
                        }
                    }

                    if(fromSector.pointDistances[(int)side]>=m_finishDistance-finishVisibleDist-15.0f-m_forwardVisibleDistance)
                    {
                        forceInfinity = true;
                    }
                }
                break;

                case ShowFinishSector.Force:
                {
                    SectorsCache finishSectors = m_cachedSectors[(int)Sector.Type.Finish];
                    if(finishSectors==null || finishSectors.sectors.Length==0 || finishSectors.sectors[0].Count==0)
                    {
                        return false;
                    }

                    // A branch side always gets the finish at once. Straight on, the finish is
                    // placed only when every sector in the chain is a street or turn.
                    if(side!=Side.Up)
                    {
                        cachedSector = finishSectors.sectors[0][0];
                        sectorTransform = newPlayerTransform;
                        return true;
                    }

                    bool hasTransform = true;
                    foreach(SectorDesc prevSector in prevSectors)
                    {
                        if(prevSector.sector.SectorType!=Sector.Type.Street && prevSector.sector.SectorType!=Sector.Type.RightTurn && prevSector.sector.SectorType!=Sector.Type.LeftTurn)
                        {
                            hasTransform = false;
                            break;
                        }
                    }
                    if(hasTransform)
                    {
                        cachedSector = finishSectors.sectors[0][0];
                        sectorTransform = newPlayerTransform;
                        return true;
                    }

                    forceInfinity = true;
                }
                break;
            }

            // Ids to avoid: the chain's own ids from the newest back, then the recently entered
            // ids, m_uniqSectorCount in total. Duplicate ids can fill the slots, because copies of
            // one prefab share an id.
            List<int> usedSectors = new List<int>(m_uniqSectorCount);
            for(int i=prevSectors.Count-1; i>=0 && usedSectors.Count<m_uniqSectorCount; --i)
            {
                usedSectors.Add(prevSectors[i].sectorID);
            }
            for(int i=m_lastSetcorsID.Count-1; i>=0 && usedSectors.Count<m_uniqSectorCount; --i)
            {
                usedSectors.Add(m_lastSetcorsID[i]);
            }

            List<SectorsCache.CachedSector> availableSectors = new List<SectorsCache.CachedSector>(32);
            List<SectorsCache.CachedSector> unavalaibleSectors = new List<SectorsCache.CachedSector>(32);
            float prevWeights = 0.0f;
            // Builds cumulative weights over the free copies. Example: weights 2, 1 and 3 give
            // cweights 2, 3 and 6; a draw of 2.5 of 6 picks the second copy, the first whose
            // cweight is not below the draw.
            for(int j=0; j<m_cachedSectors.Length; ++j)
            {
                if(j==(int)Sector.Type.Finish)
                    continue;

                if(forceInfinity && (j==(int)Sector.Type.TJunction || j==(int)Sector.Type.Crossroads))
                    continue;
                SectorsCache cachedSects = m_cachedSectors[j];
                if(null == cachedSects)
                {
                    continue;
                }

                foreach(List<SectorsCache.CachedSector> css in cachedSects.sectors)
                {
                    foreach(SectorsCache.CachedSector cs in css)
                    {
                        if(cs.inUse)
                            continue;

                        if(usedSectors.Contains(cs.id))
                        {
                            unavalaibleSectors.Add(cs);
                            continue;
                        }

                        cs.cweight = cs.weight+prevWeights;
                        prevWeights += cs.weight;
                        availableSectors.Add(cs);
                    }
                }
            }
            // When every free copy was used recently, the pick is made among those copies instead.
            // It fails only when no free copy exists at all.
            if(availableSectors.Count==0)
            {
                if(unavalaibleSectors.Count==0)
                {
                    return false;;
                }

                availableSectors = unavalaibleSectors;

                prevWeights = 0.0f;
                foreach(SectorsCache.CachedSector s in availableSectors)
                {
                    if(s.weight<0.0f) //infinity
                        continue;

                    s.cweight = s.weight+prevWeights;
                    prevWeights += s.weight;
                }
            }

            float randomWeight = Rand.Value*prevWeights;
            SectorsCache.CachedSector nextCachedSector = null;
            for(int i=0, ii=availableSectors.Count; i<ii; ++i)
            {
                SectorsCache.CachedSector sector = availableSectors[i];
                if(sector.cweight<randomWeight)
                    continue;

                nextCachedSector = sector;
                break;
            }
            // If no cumulative weight reaches the draw, the last candidate is taken.
            if(null==nextCachedSector)
            {
                nextCachedSector = availableSectors[availableSectors.Count-1];
            }
            cachedSector = nextCachedSector;

            if(m_disableSectorRotation)
            {
                sectorTransform = newPlayerTransform;
                return true;
            }

            // Rotation allowed per type, added to the travel direction. A street gets _0 or _180,
            // a left turn _0 or _90, a right turn _0 or _270, a crossroads any of the four, and a
            // T-junction _0, _90 or _270. For a street, a result of 1 gives 1*2, that is _180.
            switch(cachedSector.sector.SectorType)
            {
                case Sector.Type.Street:
                {
                    int rnd = Rand.Random(2);
                    sectorTransform = CombineTransforms(newPlayerTransform, (Transformation)(rnd*2));
                }
                break;
                case Sector.Type.LeftTurn:
                {
                    int rnd = Rand.Random(2);
                    sectorTransform = CombineTransforms(newPlayerTransform, (Transformation)(rnd*1));
                }
                break;
                case Sector.Type.RightTurn:
                {
                    int rnd = Rand.Random(2);
                    sectorTransform = CombineTransforms(newPlayerTransform, (Transformation)(rnd*3));
                }
                break;
                case Sector.Type.Crossroads:
                {
                    int rnd = Rand.Random(4);
                    sectorTransform = CombineTransforms(newPlayerTransform, (Transformation)(rnd));
                }
                break;
                case Sector.Type.TJunction:
                {
                    int rnd = Rand.Random(3);
                    if(rnd<2)
                    {
                        sectorTransform = CombineTransforms(newPlayerTransform, (Transformation)(rnd*1));
                    }
                    else
                    {
                        sectorTransform = CombineTransforms(newPlayerTransform, Transformation._270);
                    }
                }
                break;
                default:
                    Log.Error("invalid sector type");
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the distance of every connection point from the entry distance, adding the
        /// absolute X and Z offsets of each point from the entry point with height ignored.
        /// Example: entry at 100 and an Up point 30 m ahead and 10 m sideways gives 140. The entry
        /// point must exist.
        /// </summary>
        private void UpdateSectorDistances(SectorDesc s, float downPointDistance)
        {
            if(null==s)
            {
                return;
            }
            s.pointDistances[(int)Side.Down] = downPointDistance;
            Vector3 startPosition = s.points[(int)Side.Down].connectionPoint.transform.position;
            for(int j=1; j<(int)Side.None; ++j)
            {
                Sector.Point p = s.points[j];
                if(null==p)
                {
                    continue;
                }
                Vector3 delta = p.connectionPoint.transform.position-startPosition;
                delta.y = 0;
                Vector3 deltaZ = Vector3.Project(delta, Vector3.forward);
                Vector3 deltaX = Vector3.Project(delta, Vector3.left);
                s.pointDistances[j] = downPointDistance+Mathf.Abs(deltaZ.z)+Mathf.Abs(deltaX.x);
            }
        }

        /// <summary>
        /// Returns which of the prefab's own sides faces the given player-relative side: (sector
        /// turns − player turns) wrapped to 0..3, plus the side, modulo 4. Example: sector _90,
        /// player _0, side Down gives 1, so the prefab's Left point is the entry.
        /// </summary>
        private Side CombineSectorAndPlayerTransform(Transformation sectorTransform, Transformation playerTransform, Side side)
        {
            if(sectorTransform==Transformation.None || playerTransform==Transformation.None || side==Side.None)
            {
                return Side.None;
            }

            int sectorTransformDeg = (int)sectorTransform;
            int playerTransformDeg = (int)playerTransform;
            int deg = sectorTransformDeg-playerTransformDeg;
            if(deg<0)
            {
                deg += (int)Transformation.None;
            }
            deg += (int)side;
            deg %= (int)Transformation.None;

            return (Side)deg;
        }

        /// <summary>
        /// Resolves a player-relative side to one of the prefab's four point fields. The result may
        /// be null when the prefab has no point on that side.
        /// </summary>
        private Sector.Point GetSectorPoint(Sector sector, Transformation sectorTransform, Transformation playerTransform, Side side)
        {
            if(!sector)
            {
                return null;
            }

            Side combinedSide = CombineSectorAndPlayerTransform(sectorTransform, playerTransform, side);
            if(combinedSide==Side.None)
            {
                DR_LOG.Error("invalid sector "+sector.name+" point side");
                return null;
            }

            switch(combinedSide)
            {
                case Side.Down: return sector.DownPoint;
                case Side.Left: return sector.LeftPoint;
                case Side.Up: return sector.UpPoint;
                case Side.Right: return sector.RightPoint;
            }

            Log.Error("unable to get sector point"+sectorTransform+" "+playerTransform+" "+side);
            return null;
        }

        /// <summary>
        /// Travel direction after leaving through the given side; Side.None gives
        /// Transformation.None.
        /// </summary>
        private Transformation CalculateTransform(Transformation t, Side side)
        {
            switch(side)
            {
                case Side.Down:
                    return CombineTransforms(t, Transformation._180);
                case Side.Left:
                    return CombineTransforms(t, Transformation._90);
                case Side.Up:
                    return t;
                case Side.Right:
                    return CombineTransforms(t, Transformation._270);
            }

            return Transformation.None;
        }

        /// <summary>
        /// Adds two quarter-turn values with wrap-around. Example: _270 plus _180 gives 450
        /// degrees, which is 5 quarter turns and wraps to _90. None on either side gives None.
        /// </summary>
        private Transformation CombineTransforms(Transformation t1, Transformation t2)
        {
            if(t1==Transformation.None || t2==Transformation.None)
            {
                return Transformation.None;
            }

            int t1deg = ToDegree(t1);
            int t2deg = ToDegree(t2);

            int summarizeDeg = t1deg+t2deg;
            return ToTransformation(summarizeDeg);
        }

        private int ToDegree(Transformation t)
        {
            if(t==Transformation.None)
            {
                return 0;
            }
            return 90*(int)t;
        }

        /// <summary>
        /// Converts degrees back to quarter turns. Negative input is logged and treated as 0. Input
        /// that is not a multiple of 90 is logged and truncated, so 135 becomes _90.
        /// </summary>
        private Transformation ToTransformation(int degree)
        {
            if(degree<0)
            {
                Log.Error("negative sector transfrom. degree="+degree);
                degree = 0;
            }

            int real = degree/90;
            if(real*90!=degree)
            {
                Log.Error("fractional sector transfrom. degree="+degree);
            }
            real %= (int)Transformation.None;

            return (Transformation)real;
        }

        /// <summary>
        /// Releases everything a sector owns, then either destroys the start sector object or
        /// returns a pooled copy, inactive and back at its cached position with identity rotation,
        /// as free for reuse. The objects are released first, so pooled ones are moved under the
        /// pool root before the copy is deactivated. The ref parameter nulls the caller's variable.
        /// </summary>
        private void DestroySector(ref SectorDesc sector)
        {
            if(null==sector)
            {
                return;
            }

            foreach(DynamicObject d in sector.dynamicObjects)
            {
                DestroyDynamicObject(d);
            }
            // Only the waiting entries from the index onward; earlier ones already sit in
            // dynamicObjects and were released above.
            for(int i=sector.nonactiveInterObjIndex, ii=sector.nonactiveInteractionObjects.Count; i<ii; ++i)
            {
                DestroyDynamicObject(sector.nonactiveInteractionObjects[i]);
            }
            foreach(DynamicObject d in sector.nonactivePhysicObjects)
            {
                DestroyDynamicObject(d);
            }
            sector.nonactivePhysicObjects.Clear();

            sector.sector.SetSectorDesc(null);
            foreach(Pickable p in sector.autoPickables)
            {
                if(p)
                {
                    UnityEngine.Object.Destroy(p.gameObject);
                }
            }

            if(null==sector.cachedSector)
            {
                GameObject.DestroyObject(sector.sector.gameObject); //permamently damaged objects will not be reused - doesn't generate garbage here
            }
            else
            {
                sector.sector.gameObject.SetActive(false);
                sector.sector.transform.position = sector.cachedSector.initialPos;
                sector.sector.transform.rotation = Quaternion.identity;
                sector.cachedSector.inUse = false;
            }
            sector = null;
        }

        /// <summary>
        /// Moves the sectors into the teardown queue and empties the given list object itself.
        /// ManualUpdate keeps references to these lists, for example adding the old current sector
        /// to Down right after.
        /// </summary>
        private void AddToDestroy(List<SectorDesc> sectors)
        {
            if(null==sectors)
            {
                return;
            }

            for(int i=0; i<sectors.Count; ++i)
            {
                m_sectorsToDestroy.Add(sectors[i]);
            }
            
            sectors.Clear();
        }

        /// <summary>
        /// Depth first: an object with a renderer adds its bounds and its children are not visited;
        /// an object without one recurses into its children. encapsulate tells whether result
        /// already holds bounds.
        /// </summary>
        private void CalculateRendererBounds(GameObject o, ref Bounds bounds, ref bool encapsulate)
        {
            if(o.renderer)
            {
                if(encapsulate)
                {
                    bounds.Encapsulate(o.renderer.bounds);
                }
                else
                {
                    encapsulate = true;
                    bounds = o.renderer.bounds;
                }
                return;
            }

            Transform tr = o.transform;
            for(int i=0, ii=tr.childCount; i<ii; ++i)
            {
                CalculateRendererBounds(tr.GetChild(i).gameObject, ref bounds, ref encapsulate);
            }
        }

        /// <summary>
        /// Only colliders on the root object are used. A root without a collider returns false,
        /// which makes CreateSectorDesc fail. Each collider box grows by 100 in height, 50 up and
        /// 50 down, so objects over or under the road still count as inside.
        /// </summary>
        private bool CalculateColliderBounds(GameObject o, ref Bounds result)
        {
            if(!o.collider)
            {
                return false;
            }

            const float heightAdd = 100.0f;

            bool encapsulate = false;

            Collider[] cs = o.GetComponents<Collider>();
            foreach(Collider c in cs)
            {
                //  (as bounds needed to prevent spawn of additional sectors)

                //bounds.center is center of real bouds, not local 0,0,0
                Bounds b = new Bounds(c.bounds.center, c.bounds.size);
                b.Expand(new Vector3(0, heightAdd, 0));

                if(encapsulate)
                {
                    result.Encapsulate(b);
                }
                else
                {
                    result = b;
                    encapsulate = true;
                }
            }

            return encapsulate;
        }

        /// <summary>
        /// One pool per sector type, with one list of copies per prefab variant.
        /// </summary>
        private class SectorsCache
        {
            public class CachedSector
            {
                public Sector sector = null;
                public bool inUse = false;
                /// <summary>
                /// weight is the pick weight from the level data. cweight is the running sum that
                /// GetNextSector writes before each draw.
                /// </summary>
                public float weight = -1.0f;
                public int id = -1;
                public float cweight = -1.0f;
                public Vector3 initialPos = Vector3.zero;
            }

            public List<CachedSector>[] sectors = new List<CachedSector>[0];
        }

        /// <summary>
        /// Rebuilds all pools: two copies of every street, turn and junction variant, and one
        /// finish copy with weight 1. A variant can therefore be on the road at most twice at once,
        /// because copies in use are skipped.
        /// </summary>
        private void CacheSectors(Sectors avalaibleSectors)
        {
            if(null==avalaibleSectors)
            {
                return;
            }

            ClearSectorsCache();

            const int maxSector = 2;
            CacheSectors(avalaibleSectors.Streets, Sector.Type.Street, maxSector);
            CacheSectors(avalaibleSectors.LeftTurns, Sector.Type.LeftTurn, maxSector);
            CacheSectors(avalaibleSectors.RightTurns, Sector.Type.RightTurn, maxSector);
            CacheSectors(avalaibleSectors.T_Junctions, Sector.Type.TJunction, maxSector);
            CacheSectors(avalaibleSectors.Crossroads, Sector.Type.Crossroads, maxSector);
            if(avalaibleSectors.Finish)
            {
                Sectors.SectorData[] sd = new Sectors.SectorData[]{ new Sectors.SectorData() };
                sd[0].sector = avalaibleSectors.Finish;
                sd[0].weight = 1.0f;
                CacheSectors(sd, Sector.Type.Finish, 1);
            }
        }

        private void CacheSectors(Sectors.SectorData[] sectors, Sector.Type type, int count)
        {
            int idx = (int)type;
            if(idx>=m_cachedSectors.Length)
            {
                return;
            }

            // ClearSectorsCache has emptied every slot, so each type is filled by its first call
            // only.
            if(m_cachedSectors[idx]!=null || null==sectors || 0==sectors.Length)
            {
                return;
            }

            if(m_cachedSectors[idx]==null)
            {
                m_cachedSectors[idx] = new SectorsCache();
            }

            SectorsCache sc = m_cachedSectors[idx];
            sc.sectors = new List<SectorsCache.CachedSector>[sectors.Length];
            for(int i=0; i<sectors.Length; ++i)
            {
                List<SectorsCache.CachedSector> instances = new List<SectorsCache.CachedSector>();
                Sectors.SectorData d = sectors[i];
                Vector3 prefabPos = d.sector.transform.position;
                sc.sectors[i] = instances;
                for(int j=0; j<count; ++j)
                {
                    SectorsCache.CachedSector c = new SectorsCache.CachedSector();
                    c.sector = MonoBehaviour.Instantiate(d.sector, prefabPos, Quaternion.identity) as Sector;
                    if(!c.sector)
                    {
                        continue;
                    }
                    c.sector.Init();
                    c.sector.transform.parent = m_cacheGameObject.transform;
                    if(d.sector.PreparedSector)
                    {
                        d.sector.PreparedSector.inUse = true;
                    }
                    CreateSectorObjectsByQuality(c.sector);
                    c.sector.gameObject.SetActive(false);
                    c.weight = d.weight;
                    // All copies of one variant share this id, so uniqueness is per variant.
                    // Example: a type with value 2 and variant index 3 gives 2*65536+3=131075.
                    c.id = ((int)c.sector.SectorType)*65536+i; //assume we have not more than 65536 sectors of each type
                    c.initialPos = prefabPos;
                    c.inUse = false;
                    instances.Add(c);
                }
            }
        }

        private void ClearSectorsCache()
        {
            for(int i=0; i<m_cachedSectors.Length; ++i)
            {
                SectorsCache sc = m_cachedSectors[i];
                if(sc==null)
                {
                    continue;
                }

                for(int j=0; j<sc.sectors.Length; ++j)
                {
                    List<SectorsCache.CachedSector> instances = sc.sectors[j];
                    foreach(SectorsCache.CachedSector c in instances)
                    {
                        if(c.sector)
                        {
                            GameObject.DestroyObject(c.sector.gameObject);
                        }
                    }
                }
                m_cachedSectors[i] = null;
            }
        }

        /// <summary>
        /// Adds the prepared sector's decals (only when Quality.decals is on, and without their
        /// rotation) and its particle objects (always, keeping their rotation). Both are parented
        /// to the sector, so they move with it when it is placed or returned to the pool.
        /// </summary>
        private void CreateSectorObjectsByQuality(Sector sector)
        {
            if(null==sector || !sector.PreparedSector)
            {
                return;
            }

            if(Quality.decals && null!=sector.PreparedSector.DecalObjects)
            {
                foreach(GameObject o in sector.PreparedSector.DecalObjects)
                {
                    if(!o)
                        continue;

                    GameObject newo = MonoBehaviour.Instantiate(o, o.transform.position, Quaternion.identity) as GameObject;
                    if(!newo)
                        continue;

                    newo.transform.parent = sector.transform;
                }
            }

            if(null!=sector.PreparedSector.particles)
            {
                foreach(GameObject o in sector.PreparedSector.particles)
                {
                    if(!o)
                        continue;

                    GameObject newo = MonoBehaviour.Instantiate(o, o.transform.position, o.transform.rotation) as GameObject;
                    if(!newo)
                        continue;

                    newo.transform.parent = sector.transform;
                }
            }
        }

        /// <summary>
        /// Fills p with its left, forward and right neighbours from the sector's track graph,
        /// recursively through CreateLevelTrackPoint.
        /// </summary>
        private void SetLevelTrackPoint(LevelTrackPoint p, TrackPoint trackPoint, SectorDesc sector)
        {
            if(null==p || null==trackPoint || null==sector)
            {
                return;
            }

            LevelTrackPoint left = CreateLevelTrackPoint(trackPoint.leftPoint, sector);
            LevelTrackPoint forward = CreateLevelTrackPoint(trackPoint.forwardPoint, sector);
            LevelTrackPoint right = CreateLevelTrackPoint(trackPoint.rightPoint, sector);

            p.ResetLevelTrackPoint(trackPoint.position, left, forward, right, trackPoint.name, sector.sector.name);
        }

        /// <summary>
        /// A track point used by one of the sector's connection points becomes a leaf: it is stored
        /// in levelTrackPoints for that side and not expanded further. LoadSector later links those
        /// leaves to the next sector. Other track points are expanded recursively.
        /// </summary>
        private LevelTrackPoint CreateLevelTrackPoint(TrackPoint trackPoint, SectorDesc sector)
        {
            if(trackPoint==null)
            {
                return null;
            }

            LevelTrackPoint ltp = new LevelTrackPoint(trackPoint.name, sector.sector.name);
            ltp.SetLevelTrackPointPosition(trackPoint.position);

            for(int j=0; j<(int)Side.None; ++j)
            {
                Sector.Point p = sector.points[j];
                if(p!=null && p.trackPoint==trackPoint)
                {
                    sector.levelTrackPoints[j] = ltp;
                    return ltp;
                }
            }

            SetLevelTrackPoint(ltp, trackPoint, sector);
            return ltp;
        }

        /// <summary>
        /// Pools of spawned objects per prefab. AddSector collects the expected per-sector counts,
        /// CacheObjects creates the instances once, Spawn takes from the end of a pool and Inspawn
        /// pushes back. Nothing is instantiated after caching, so an empty pool makes Spawn return
        /// null.
        /// </summary>
        private class RespawnManager
        {
            private class PrefabData
            {
                /// <summary>
                /// One expected count per sector variant that can spawn this prefab.
                /// </summary>
                public List<int> sectorsInstanceCount = new List<int>();
            }
            private Dictionary<GameObject, PrefabData> m_sectorPrefabs = new Dictionary<GameObject, PrefabData>();
            /// <summary>
            /// Inactive root for pooled objects, deactivated in the constructor, so parked
            /// instances stay hidden.
            /// </summary>
            private Transform m_gameObject = new GameObject("@respawns").transform;

            private class Objects
            {
                public List<DynamicObject> objects = new List<DynamicObject>();
            }
            private Dictionary<GameObject, Objects> m_cachedObjects = new Dictionary<GameObject, Objects>();
            /// <summary>
            /// Reverse lookup so Inspawn can find the pool of any cached instance, including zombie
            /// pieces cached without a pool argument.
            /// </summary>
            private Dictionary<DynamicObject, Objects> m_object2Objects = new Dictionary<DynamicObject, Objects>();

            public RespawnManager()
            {
                m_gameObject.gameObject.SetActive(false);
            }

            public void AddSector(SectorRespawnCollector collector)
            {
                if(collector==null)
                {
                    return;
                }

                SectorRespawnCollector.Prefab[] sectorPrefabs = collector.CalculateSectorRespawnObjects();
                foreach(SectorRespawnCollector.Prefab p in sectorPrefabs)
                {
                    PrefabData d;
                    if(!m_sectorPrefabs.TryGetValue(p.prefab, out d))
                    {
                        d = new PrefabData();
                        m_sectorPrefabs[p.prefab] = d;
                    }
                    d.sectorsInstanceCount.Add(p.instanceCount);
                }
            }

            /// <summary>
            /// Sizes each prefab's pool from the largest per-sector counts. Example: 8 sectors and
            /// 4 unique give a multiplier of 2; counts [1,2,3,5] read from the largest give
            /// 10+6+4+2=22. Since that is over 8, it is halved to 11 but kept at 8 or more. Totals
            /// of 8 or less are used as they are. Zombie prefabs also get pieces and decals.
            /// </summary>
            public void CacheObjects(int maxSimultaneouslySectors, int uniqSectorCount, SectorManager sectorManager)
            {
                if(maxSimultaneouslySectors<=0 || uniqSectorCount<=0 || null==sectorManager)
                {
                    return;
                }

                if(uniqSectorCount>maxSimultaneouslySectors)
                {
                    uniqSectorCount = maxSimultaneouslySectors;
                }

                int multiplyCoeff = Mathf.CeilToInt((float)maxSimultaneouslySectors/(float)uniqSectorCount);
                
                int cacheSize = 0;
                foreach(KeyValuePair<GameObject, PrefabData> pair in m_sectorPrefabs)
                {
                    pair.Value.sectorsInstanceCount.Sort();
                    Objects objs = new Objects();
                    m_cachedObjects[pair.Key] = objs;

                    int cachedObjCount = 0;
                    int i = 0;
                    int sectorsScaned = 0;
                    while(i<pair.Value.sectorsInstanceCount.Count && sectorsScaned<maxSimultaneouslySectors)
                    {
                        // The last group is trimmed so the scanned sectors never exceed
                        // maxSimultaneouslySectors.
                        int mult = ((sectorsScaned+multiplyCoeff) <= maxSimultaneouslySectors) ? multiplyCoeff : maxSimultaneouslySectors-sectorsScaned;
                        int objPermanentCount = pair.Value.sectorsInstanceCount[pair.Value.sectorsInstanceCount.Count-1-i]*mult;
                        cachedObjCount += objPermanentCount;
                        ++i;
                        sectorsScaned += multiplyCoeff;
                    }

                    const float cacheMultiplyCoeff = 0.5f; //generate garbage if we have not enough objects
                    const int minRequireInstancePerPrefab = 8;
                    if(cachedObjCount>minRequireInstancePerPrefab)
                    {
                        cachedObjCount = Mathf.CeilToInt(cachedObjCount*cacheMultiplyCoeff);
                        if(cachedObjCount<minRequireInstancePerPrefab)
                        {
                            cachedObjCount = minRequireInstancePerPrefab;
                        }
                    }

                    objs.objects.Capacity = cachedObjCount;
                    cacheSize += cachedObjCount;
                    for(i=0; i<cachedObjCount; ++i)
                    {
                        CacheObject(pair.Key, objs, sectorManager);
                    }
                    if(objs.objects.Count>0)
                    {
                        Zombie_Animated zombieAnimated = objs.objects[0].objectTransform.gameObject.GetComponent<Zombie_Animated>();
                        if(zombieAnimated)
                        {
                            // Pieces and decals are capped at 20 and 10 instances, no matter how
                            // many zombies are cached.
                            int bloodExplodeCount = (objs.objects.Count>20) ? 20 : objs.objects.Count;
                            int explodeZombiePartsCount = (objs.objects.Count>10) ? 10 : objs.objects.Count;
                            int bloodDecalCount = Mathf.Max(bloodExplodeCount, explodeZombiePartsCount); //we create ONE blood per-explode = BecaseBlood count must be equal to max explode objects count

                            foreach(GameObject piece in zombieAnimated._HeadShotPieces)
                            {
                                for(int j=0; j<explodeZombiePartsCount; ++j)
                                {
                                    CacheObject(piece, null, sectorManager);
                                }
                            }

                            foreach(GameObject piece in zombieAnimated._ExplodePieces)
                            {
                                for(int j=0; j<bloodExplodeCount; ++j)
                                {
                                    CacheObject(piece, null, sectorManager);
                                }
                            }

                            for(int i2=0; i2<bloodDecalCount; ++i2)
                            {
                                CacheObject(zombieAnimated._BloodDecal, null, sectorManager);
                            }

                            for(int i2=0; i2<explodeZombiePartsCount; ++i2)
                            {
                                CacheObject(zombieAnimated._HeadShotBloodDecal, null, sectorManager);
                            }
                        }
                    }
                }
                Log.LogMessage("respawn objects cache: prefabs:"+m_sectorPrefabs.Count+" total objects:"+cacheSize);
                // The collected counts are dropped, so they are only used once.
                m_sectorPrefabs = new Dictionary<GameObject, PrefabData>();
            }

            /// <summary>
            /// Creates one parked instance: enemies are pre-cached and zombies get the sector
            /// manager. It is wrapped as a DynamicObject of the right type, parented with its
            /// anchor under the inactive root, deactivated, and recorded in both maps. A null objs
            /// looks up or creates the pool keyed by the prefab.
            /// </summary>
            private void CacheObject(GameObject prefab, Objects objs, SectorManager sectorManager)
            {
                GameObject instance = MonoBehaviour.Instantiate(prefab) as GameObject;
                if(!instance)
                {
                    return;
                }

                Enemy e = instance.GetComponent<Enemy>();
                if(e)
                {
                    e.CacheAll();

                    Zombie_Animated za = e.GetComponent<Zombie_Animated>();
                    if(za)
                    {
                        za.SetSectorManager(sectorManager);
                    }
                }

                if(null==objs && !m_cachedObjects.TryGetValue(prefab, out objs))
                {
                    objs = new Objects();
                    m_cachedObjects.Add(prefab, objs);
                }

                DynamicObject d = sectorManager.CreateDynamicObject(instance, (e) ? DynamicObject.Type.SpawnedEnemy : DynamicObject.Type.Spawned);
                if(null==d)
                {
                    UnityEngine.Object.Destroy(instance);
                    return;
                }

                if(d.lightProbe.exist)
                {
                    d.lightProbe.anchorTransform.parent = m_gameObject;
                }
                instance.transform.parent = m_gameObject;

                SetDynamicObjectActive(d, false);
                objs.objects.Add(d);
                m_object2Objects[d] = objs;
            }


            /// <summary>
            /// Draws one random value and takes the first candidate whose scaledWeight is not below
            /// it and whose pool is not empty. Example: scaledWeights 0.3 and 1.0 with a draw of
            /// 0.5 pick the second. The instance is moved to pos and rot and then activated.
            /// </summary>
            public DynamicObject Spawn(Respawn.RespawnObject[] prefabs, Vector3 pos, Quaternion rot)
            {
                Objects objs = null;
                float r = Rand.Value;
                foreach(Respawn.RespawnObject prefab in prefabs)
                {
                    if(!prefab._Object || prefab.scaledWeight<r)
                        continue;

                    Objects objs2;
                    if(!m_cachedObjects.TryGetValue(prefab._Object, out objs2) || 0==objs2.objects.Count)
                        continue;

                    objs = objs2;
                    break;
                }

                if(null==objs)
                {
                    Log.Warning("empty spawn objects pool");
                    return null;
                }

                DynamicObject d = objs.objects[objs.objects.Count-1];
                objs.objects.RemoveAt(objs.objects.Count-1);
                
                d.objectTransform.position = pos;
                d.objectTransform.rotation = rot;
                SetDynamicObjectActive(d, true);
                return d;
            }

            /// <summary>
            /// Takes an instance of an exact cached prefab, including zombie pieces and decals;
            /// null for unknown prefabs or empty pools.
            /// </summary>
            public DynamicObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
            {
                if(!prefab)
                {
                    return null;
                }

                Objects objs;
                if(!m_cachedObjects.TryGetValue(prefab, out objs))
                {
                    return null;
                }
                if(0==objs.objects.Count)
                {
                    return null;
                }

                DynamicObject d = objs.objects[objs.objects.Count-1];
                objs.objects.RemoveAt(objs.objects.Count-1);
                SetDynamicObjectActive(d, true);
                
                d.objectTransform.position = pos;
                d.objectTransform.rotation = rot;
                return d;
            }

            /// <summary>
            /// Parks an instance again and makes it available for the next Spawn. The caller must
            /// have detached it from sectors first.
            /// </summary>
            public void Inspawn(DynamicObject d)
            {
                if(null==d)
                {
                    return;
                }

                Objects objs;
                if(!m_object2Objects.TryGetValue(d, out objs))
                {
                    Log.Error("unknown spawned object");
                    return;
                }

                SetDynamicObjectActive(d, false);
                d.objectTransform.transform.parent = m_gameObject;
                if(d.lightProbe.exist)
                {
                    d.lightProbe.anchorTransform.parent = m_gameObject;
                }
                
                objs.objects.Add(d);
            }

            private void SetDynamicObjectActive(DynamicObject d, bool active)
            {
                if(null==d)
                {
                    return;
                }

                if(d.lightProbe.exist)
                {
                   d.lightProbe.anchorTransform.gameObject.SetActive(active); 
                }
                d.objectTransform.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Copies only candidates that have an object and a positive weight. Respawn.Prepare then
        /// fills the derived weights on the copies.
        /// </summary>
        private void InitRespawns(Respawn defaultRespawn)
        {
            if(!defaultRespawn || null==defaultRespawn._Objects)
            {
                return;
            }

            List<Respawn.RespawnObject> respawns = new List<Respawn.RespawnObject>(defaultRespawn._Objects.Length);
            foreach(Respawn.RespawnObject prefab in defaultRespawn._Objects)
            {
                if(!prefab._Object || prefab._Weight<=0.0f)
                    continue;

                Respawn.RespawnObject r = new Respawn.RespawnObject();
                r._Object = prefab._Object;
                r._Weight = prefab._Weight;
                respawns.Add(r);
            }
            m_defaultRespawnObjects = respawns.ToArray();
            Respawn.Prepare(m_defaultRespawnObjects);
        }

        /// <summary>
        /// Spawns for the first sector in the list that still has respawns pending, and returns
        /// that result. It returns false when every sector is done.
        /// </summary>
        private bool SpawnObjects(List<SectorDesc> sectors)
        {
            if(null==sectors)
            {
                return true;
            }

            for(int i=0, ii=sectors.Count; i<ii; ++i)
            {
                SectorDesc desc = sectors[i];
                if(desc.respawnDone)
                    continue;

                return SpawnObject(desc);
            }

            return false;
        }

        /// <summary>
        /// Handles one respawn point per call. The first call removes a random share of points
        /// based on enemyCoeff. A point beyond the respawn distance returns without advancing, so
        /// spawning waits until the camera comes closer. Points with no candidates, or an empty
        /// pool, are passed over.
        /// </summary>
        private bool SpawnObject(SectorDesc s)
        {
            if(s.indexToSpawn>=s.respawns.Count || s.indexToSpawn<0)
            {
                s.respawnDone = true;
                return false;
            }

            if(!s.respawnBegun)
            {
                //how many obstacle must be destroyed

                float enemyCoeff = Mathf.Clamp01(1.0f-s.enemyCoeff);
                // Example: enemyCoeff 0.25 with 8 points removes floor(0.75*8)=6 random points,
                // leaving 2. A coefficient of 0 would remove all of them, so the sector is simply
                // marked done.
                int count = (int)Mathf.Floor(enemyCoeff*s.respawns.Count);
                if(count>=s.respawns.Count)
                {
                    s.respawnDone = true;
                    return false;
                }
                for(int i=0; i<count; ++i)
                {
                    int random = Rand.Random(s.respawns.Count);
                    s.respawns.RemoveAt(random);
                }
                s.indexToSpawn = 0;
                s.respawnBegun = true;
            }

            DynamicObject spawnedObject = null;
            SectorDesc.RespawnDesc respawn = s.respawns[s.indexToSpawn];

            if(respawn.objects!=null && respawn.objects.Length>0)
            {
                Vector3 deltaPos = respawn.pos-m_cameraPos;
                if(deltaPos.sqrMagnitude>m_respawnDistanceSq)
                {
                    return false;
                }

                // Each spawned object gets a random yaw; the respawn point's own rotation is not
                // used.
                Quaternion rot = Quaternion.AngleAxis(Rand.Value*360.0f, Vector3.up);
                spawnedObject = m_respawnManager.Spawn(respawn.objects, respawn.pos, rot);
            }

            ++s.indexToSpawn;
            if(s.indexToSpawn>=s.respawns.Count)
            {
                s.respawnDone = true;
            }

            if(spawnedObject==null)
            {
                return false;
            }

            // Takes the object into the sector (parent, destroy height, anchor) before FinishSpawn
            // decides whether it is active right away.
            ReinitDynamicObject(spawnedObject, s);
            FinishSpawn(spawnedObject, s);
            return true;
        }

        /// <summary>
        /// Non-enemies are tracked at once. Enemies are reset with the sector's health multiplier
        /// and wait in the interaction list until they come into range.
        /// </summary>
        private void FinishSpawn(DynamicObject d, SectorDesc s)
        {
            Enemy e = d.objectTransform.GetComponent<Enemy>();
            if(!e)
            {
                s.dynamicObjects.Add(d);
                return;
            }

            e.Reset(s.enemyHealthMultiplier);
            s.nonactiveInteractionObjects.Add(d);
        }

        /// <summary>
        /// Enemies are removed from EnemyManager and deactivated before going back to the pool, so
        /// they stop being managed while parked.
        /// </summary>
        private void Inspawn(DynamicObject d)
        {
            if(null==d)
            {
                return;
            }

            Enemy e = d.objectTransform.GetComponent<Enemy>();
            if(e)
            {
                m_enemyManager.RemoveEnemy(e);
                e.Deactivate();
            }

            m_respawnManager.Inspawn(d);
        }

        /// <summary>
        /// Adds up, per sector variant, the expected instances of each respawn prefab for pool
        /// sizing. Respawns sorted for side 0 are used, and points without candidates count the
        /// default list.
        /// </summary>
        private void CollectRespawnsData(Sectors.SectorData[] sectors)
        {
            if(null==sectors)
            {
                return;
            }

            foreach(Sectors.SectorData sd in sectors)
            {
                SectorPrepared prepared = sd.sector.PreparedSector;
                if(prepared==null)
                {
                    Log.Error("prepared sector has not been set. sector="+sd.sector.name);
                    continue;
                }

                Respawn[] respawns = prepared.GetSortedRespawns((int)Side.Down);
                if(respawns==null)
                {
                    Log.Error("prepared sector respawns have not been set. sector="+sd.sector.name);
                    continue;
                }

                SectorRespawnCollector collector = new SectorRespawnCollector();
                foreach(Respawn respawn in respawns)
                {
                    collector.AddRespawn((respawn._Objects.Length>0) ? respawn._Objects : m_defaultRespawnObjects);
                }
                m_respawnManager.AddSector(collector);
            }
        }

        private void CollectRespawnsData(Sectors avalaibleSectors)
        {
            if(null==avalaibleSectors)
            {
                return;
            }

            CollectRespawnsData(avalaibleSectors.Streets);
            CollectRespawnsData(avalaibleSectors.LeftTurns);
            CollectRespawnsData(avalaibleSectors.RightTurns);
            CollectRespawnsData(avalaibleSectors.T_Junctions);
            CollectRespawnsData(avalaibleSectors.Crossroads);
            if(avalaibleSectors.Finish)
            {
                Sectors.SectorData[] sd = new Sectors.SectorData[]{ new Sectors.SectorData() };
                sd[0].sector = avalaibleSectors.Finish;
                sd[0].weight = 1.0f;
                CollectRespawnsData(sd);
            }
        }

        /// <summary>
        /// Per sector variant, sums each prefab's normalized weight over all respawn points and
        /// rounds up. Example: three points giving prefab A 0.5 each add up to 1.5, so 2 instances
        /// are needed.
        /// </summary>
        private class SectorRespawnCollector
        {
            public class Prefab
            {
                public GameObject prefab;
                public int instanceCount;
            }

            private Dictionary<GameObject, float> m_prefabs = new Dictionary<GameObject, float>();

            public void AddRespawn(Respawn.RespawnObject[] prefabs)
            {
                if(prefabs==null || prefabs.Length==0)
                {
                    return;
                }

                foreach(Respawn.RespawnObject p in prefabs)
                {
                    if(!p._Object)
                    {
                        continue;
                    }

                    float r = 0.0f;
                    m_prefabs.TryGetValue(p._Object, out r);
                    m_prefabs[p._Object] = r+p.normalizedWeight;
                }
            }

            public Prefab[] CalculateSectorRespawnObjects()
            {
                List<Prefab> prefabs = new List<Prefab>(m_prefabs.Count);
                foreach(KeyValuePair<GameObject, float> pair in m_prefabs)
                {
                    Prefab p = new Prefab();
                    p.prefab = pair.Key;
                    p.instanceCount = Mathf.CeilToInt(pair.Value);
                    prefabs.Add(p);
                }
                return prefabs.ToArray();
            }
        }


        /// <summary>
        /// Tracking record for a scene object: its owning sector, the last seen position, the
        /// fall-out height, the fade state and an optional light-probe anchor.
        /// </summary>
        private class DynamicObject
        {
            public enum Type
            {
                /// <summary>
                /// User objects stay in the global list and are never destroyed. User_Autodestroy
                /// and Physic objects are destroyed with their sector. Spawned and SpawnedEnemy
                /// objects return to their pool.
                /// </summary>
                None,
                User,
                User_Autodestroy,
                Spawned,
                SpawnedEnemy,
                Physic
            }

            public struct LightProbe
            {
                public bool exist;
                public Transform anchorTransform;
                /// <summary>
                /// Set to 0.3 up when the anchor is created; added to the mapped position every
                /// time the anchor moves.
                /// </summary>
                public Vector3 anchorShift;
            }

            public Transform objectTransform = null;
            /// <summary>
            /// UpdateDynamicObjects skips all sector and anchor work while this matches the current
            /// position.
            /// </summary>
            public Vector3 lastObjPos = Vector3.zero;
            public SectorDesc currentSector = null;
            /// <summary>
            /// One metre below the owning sector's bounds. An object below it counts as fallen out.
            /// </summary>
            public float destroyHeight = 0.0f;
            public Type type = Type.None;
            /// <summary>
            /// Ensures FadeOut is started only once per spawn; ReinitDynamicObject clears it.
            /// </summary>
            public bool onFade = false;
            public LightProbe lightProbe = new LightProbe();
        }

        private DynamicObject CreateDynamicObject(GameObject go, DynamicObject.Type type, SectorDesc currentSector)
        {
            DynamicObject d = CreateDynamicObject(go, type);
            if(null==d)
            {
                return null;
            }

            SetDynamicObjectSector(d, currentSector);
            return d;
        }

        /// <summary>
        /// Static objects are rejected with null. When any child renderer uses light probes, one
        /// anchor object is created under the anchor container and shared by all such renderers of
        /// this object.
        /// </summary>
        private DynamicObject CreateDynamicObject(GameObject go, DynamicObject.Type type)
        {
            if (!go || go.isStatic)
            {
                return null;
            }

            Transform goTr = go.transform;
            
            DynamicObject d = new DynamicObject();
            d.objectTransform = goTr;
            d.currentSector = null;
            d.lastObjPos = goTr.position;
            d.destroyHeight = 0.0f;
            d.type = type;
            d.onFade = false;

            Renderer[] goRenderers = go.GetComponentsInChildren<Renderer>();
            if(goRenderers.Length==0)
            {
                Debug.LogWarning("NULL RENDERERS "+go.name+"active"+go.activeInHierarchy);
            }
            if(goRenderers.Length>0)
            {

                bool enableProbes = false;
                foreach(Renderer r in goRenderers)
                {
                    if(!r.useLightProbes)
                        continue;

                    enableProbes = true;
                    break;
                }

                if(enableProbes)
                {
                    GameObject anchorGo = new GameObject();
                    anchorGo.name = "@lpa_"+go.name;
                    Transform anchor = anchorGo.transform;
                    anchor.parent = m_anchorContainer.transform;
                    foreach(Renderer r in goRenderers)
                    {
                        if(!r.useLightProbes)
                            continue;

                        r.lightProbeAnchor = anchor;
                    }
                    d.lightProbe.exist = true;
                    d.lightProbe.anchorTransform = anchor;
                    d.lightProbe.anchorShift = new Vector3(0, 0.3f, 0);
                }
            }

            return d;
        }

        /// <summary>
        /// Binds the object to a sector and sets its fall-out height. It re-parents every type
        /// except User, and places the anchor at the object's position mapped back into prefab
        /// space. Example: sector at (0,0,50), cached at (100,0,0), no rotation, object at (5,0,52)
        /// puts the anchor at (105,0.3,2).
        /// </summary>
        private void SetDynamicObjectSector(DynamicObject d, SectorDesc sector)
        {
            if(null==d || null==sector)
            {
                return;
            }

            d.currentSector = sector;
            d.destroyHeight = sector.bounds.min.y-1.0f;
            if(d.type!=DynamicObject.Type.User)
            {
                d.objectTransform.parent = sector.sector.transform;
            }
            if(d.lightProbe.exist)
            {
                Vector3 pos = d.currentSector.toInitialRot*(d.objectTransform.position-d.currentSector.position)+d.currentSector.initialPos;
                d.lightProbe.anchorTransform.position = pos+d.lightProbe.anchorShift;
            }
        }

        /// <summary>
        /// Clears per-spawn state before a pooled object is reused.
        /// </summary>
        private void ReinitDynamicObject(DynamicObject d, SectorDesc sector)
        {
            if(null==d)
            {
                return;
            }

            d.onFade = false;
            d.lastObjPos = d.objectTransform.position;
            SetDynamicObjectSector(d, sector);
        }

        /// <summary>
        /// Walks backwards so RemoveAt(i) never skips an entry. With destroy on, objects behind the
        /// camera or below their sector start fading (enemies) and are released once also at least
        /// the unload distance away. Moved objects that left their sector switch to the current
        /// sector or to one in the Up, Right or Left lists. Non-User objects move to that sector's
        /// list.
        /// </summary>
        private void UpdateDynamicObjects(List<DynamicObject> dynamicObjects, bool destroy)
        {
            for(int i=dynamicObjects.Count-1; i>=0; --i)
            {
                DynamicObject dobj = dynamicObjects[i];
                Vector3 objPos = dobj.objectTransform.position;
                Vector3 objDeltaPos = objPos-m_cameraPos;
                if(destroy && (objPos.y<dobj.destroyHeight || Vector3.Dot(objDeltaPos, m_cameraDir)<0.0f))
                {
                    if(dobj.type==DynamicObject.Type.SpawnedEnemy && !dobj.onFade)
                    {
                        dobj.onFade = true;
                        Enemy e = dobj.objectTransform.GetComponent<Enemy>();
                        e.FadeOut(m_fadeOutTime);
                    }

                    if(objDeltaPos.sqrMagnitude>=m_unloadDistanceSq)
                    {
                        DestroyDynamicObject(dobj);
                        dynamicObjects.RemoveAt(i);
                        continue;
                    }
                }

                if(objPos==dobj.lastObjPos)
                {
                    continue;
                }
                dobj.lastObjPos = objPos;

                if(null == dobj.currentSector || !dobj.currentSector.bounds.Contains(objPos))
                {
                    SectorDesc newSector = null;
                    if(m_currentSector.bounds.Contains(objPos))
                    {
                        newSector = m_currentSector;
                    }
                    else
                    {
                        int[] sideOrder = new int[]{ (int)Side.Up, (int)Side.Right, (int)Side.Left};
                        for(int j=0; j<sideOrder.Length && newSector==null; ++j)
                        {
                            List<SectorDesc> sectors = m_sectors[sideOrder[j]];
                            foreach(SectorDesc s in sectors)
                            {
                                if(!s.bounds.Contains(objPos))
                                    continue;

                                newSector = s;
                                break;
                            }
                        }
                    }

                    // No containing sector found: the old sector is kept, and the anchor is not
                    // moved this frame.
                    if(newSector==null)
                        continue;

                    dobj.currentSector = newSector;
                    dobj.destroyHeight = newSector.bounds.min.y-1.0f;
                    if(dobj.type!=DynamicObject.Type.User)
                    {
                        dobj.objectTransform.parent = newSector.sector.transform;
                        dynamicObjects.RemoveAt(i);
                        newSector.dynamicObjects.Add(dobj);
                    }
                }

                if(dobj.lightProbe.exist)
                {
                    objPos = dobj.currentSector.toInitialRot*(objPos-dobj.currentSector.position)+dobj.currentSector.initialPos;
                    dobj.lightProbe.anchorTransform.position = objPos+dobj.lightProbe.anchorShift;
                }
            }
        }

        /// <summary>
        /// Unparents the object and its anchor, then handles it by type. Pooled objects go back to
        /// their pool and return early, so they keep their anchor for reuse. Other types lose their
        /// anchor, and their record no longer points at the object.
        /// </summary>
        private void DestroyDynamicObject(DynamicObject d)
        {
            if(null==d)
            {
                return;
            }

            if(d.objectTransform)
            {
                d.objectTransform.parent = null;
                d.currentSector = null;
                if(d.lightProbe.anchorTransform)
                {
                    d.lightProbe.anchorTransform.parent = null;
                }

                switch(d.type)
                {
                    case DynamicObject.Type.Spawned:
                    case DynamicObject.Type.SpawnedEnemy:
                        Inspawn(d);
                    return;

                    case DynamicObject.Type.User:
                        //none
                    break;

                    case DynamicObject.Type.User_Autodestroy:
                        GameObject.Destroy(d.objectTransform.gameObject);
                    break;

                    case DynamicObject.Type.Physic:
                        GameObject.Destroy(d.objectTransform.gameObject);
                    break;

                    default:
                        Log.Warning("unknown dynamic object type");
                    break;
                }

                d.objectTransform = null;
            }
            if(d.lightProbe.anchorTransform)
            {
                GameObject.DestroyObject(d.lightProbe.anchorTransform.gameObject);
                d.lightProbe.anchorTransform = null;
            }
        }

        //ISectorManager_Spawn
        public GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
        {
            if(!m_initialized)
            {
                return null;
            }

            DynamicObject d = m_respawnManager.Spawn(prefab, pos, rot);
            if(null==d)
            {
                return null;
            }

            SectorDesc s = m_currentSector;
            if(!s.bounds.Contains(pos))
            {
                for(int i=0; i<(int)Side.None; ++i)
                {
                    bool found = false;
                    List<SectorDesc> secs = m_sectors[i];
                    foreach(SectorDesc sec in secs)
                    {
                        if(!sec.bounds.Contains(pos))
                            continue;

                        s = sec;
                        found = true;
                        break;
                    }

                    if(found)
                        break;
                }
            }

            ReinitDynamicObject(d, s);
            FinishSpawn(d, s);
            return d.objectTransform.gameObject;
        }

        /// <summary>
        /// A validated bonus set built by InitBonuses.
        /// </summary>
        private class BonusSet
        {
            public List<Pickable> bonuses = new List<Pickable>();
            public int bonusPerSector = 0;
            public int bonusThroughSectors = 0;
        }

        private void InitBonuses(InitData.Bonuses[] bonuses)
        {
            if(null==bonuses)
            {
                return;
            }

            m_bonuses.Clear();

            foreach(InitData.Bonuses b in bonuses)
            {
                if(null==b.bonuses || b.bonuses.Length==0 || b.perSector<=0 || b.throughSectors<0)
                {
                    continue;
                }

                BonusSet s = new BonusSet();
                s.bonuses.Capacity = b.bonuses.Length;
                foreach(Pickable p in b.bonuses)
                {
                    if(!p)
                        continue;
                    s.bonuses.Add(p);
                }
                if(s.bonuses.Count==0)
                {
                    continue;
                }
                s.bonusPerSector = b.perSector;
                s.bonusThroughSectors = b.throughSectors;
                m_bonuses.Add(s);
            }
        }

        /// <summary>
        /// Continues each set's counter from the sector this one attaches to, adding one per
        /// sector. With no predecessor, or one whose counter array has a different length, every
        /// counter restarts at 0.
        /// </summary>
        private void InitSectorAutoPickableObjects(SectorDesc sector, SectorDesc prevSector)
        {
            if(null==sector)
            {
                return;
            }

            if(prevSector!=null && prevSector.bonusSectorSkipped.Length!=m_bonuses.Count)
            {
                prevSector = null;
            }

            sector.bonusSectorSkipped = new int[m_bonuses.Count];
            for(int i=0, ii=m_bonuses.Count; i<ii; ++i)
            {
                sector.bonusSectorSkipped[i] = (prevSector==null) ? 0 : prevSector.bonusSectorSkipped[i]+1;
            }
        }

        /// <summary>
        /// Places bonus pickables once per sector in its auto slots. Each set whose counter has
        /// reached throughSectors resets the counter to -1 and fills up to perSector random slots
        /// that are not taken yet. All sets share the slots, so with 3 slots and two sets wanting 2
        /// each, the second set gets only 1. The sector's PreparedSector must exist.
        /// </summary>
        private void CreateAutoPickableObjects(SectorDesc sector)
        {
            if(null==sector || sector.bonusSectorSkipped.Length!=m_bonuses.Count || sector.autoPickables.Length!=0)
            {
                return;
            }

            AutoPickable[] autoSlots = sector.sector.PreparedSector.autoPickables;
            if(null==autoSlots || autoSlots.Length==0)
            {
                return;
            }
            List<int> indexes = new List<int>(autoSlots.Length);
            for(int i=0, ii=autoSlots.Length; i<ii; ++i)
            {
                indexes.Add(i);
            }

            List<Pickable> createdBonuses = new List<Pickable>(16);
            for(int i=0, ii=m_bonuses.Count; i<ii; ++i)
            {
                BonusSet bs = m_bonuses[i];
                if(sector.bonusSectorSkipped[i]<bs.bonusThroughSectors)
                {
                    continue;
                }

                sector.bonusSectorSkipped[i] = -1;
                for(int j=0; j<bs.bonusPerSector && indexes.Count>0; ++j)
                {
                    int index = Rand.Random(indexes.Count);
                    int slotIndex = indexes[index];
                    indexes.RemoveAt(index);

                    Transform slot = autoSlots[slotIndex].transform;
                    Pickable prefab = bs.bonuses[Rand.Random(bs.bonuses.Count)];
                    // Slot positions are in prefab space, so they are mapped onto the placed
                    // sector. Parenting keeps the pickable with the sector, and DestroySector
                    // destroys it.
                    Pickable inst = MonoBehaviour.Instantiate(prefab, sector.CalculateInstancePos(slot.position), Quaternion.identity) as Pickable;
                    if(!inst)
                    {
                        continue;
                    }

                    inst.transform.parent = sector.sector.transform;
                    createdBonuses.Add(inst);
                }
            }

            sector.autoPickables = createdBonuses.ToArray();
        }
    }
}
