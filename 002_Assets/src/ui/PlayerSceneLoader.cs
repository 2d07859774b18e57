/*
 * Loads a player preview scene additively and drives its player model for a showroom view. Init
 * records any "ui_player" object already present, then starts the additive load. ManualUpdate
 * polls each frame until a new tagged object appears, then adopts it, disables the player's
 * cameras, picks a view camera and destroys the other tagged objects. Horizontal drags from an
 * event transmitter turn the model around the up axis, and on release it coasts to a stop over 0.4
 * seconds. With doNotInitPlayer, the loaded player is kept inactive as a template that ResetPlayer
 * clones with the given equipment.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ui
{

public class PlayerSceneLoader
{
    GameObject m_playerObject;
    /// <summary>
    /// The tagged object that existed before the load; it is skipped when looking for the loaded
    /// player.
    /// </summary>
    GameObject m_startExistPlayerObject;
    Camera m_playerCamera;
    Vector3 m_playerCameraInitialPos;
    Player m_player;
    /// <summary>
    /// Inactive template that ResetPlayer clones; it is set only when doNotInitPlayer was
    /// requested.
    /// </summary>
    Player m_initialPlayer;
    dr.Level m_level;

    float m_angle;

    Layer m_layer;

    RotationData m_rotData = new RotationData();

    bool m_doNotInitPlayer;
    bool m_initialized;

    public PlayerSceneLoader()
    {
    }

    
    public bool loaded
    {
        get
        {
            // Unity's object-to-bool conversion is false for null or destroyed objects, so this
            // stays false until polling finds the player.
            return m_playerObject;
        }
    }

    public bool visible
    {
        set
        {
            if (m_playerCamera)
            {
                m_playerCamera.enabled = value;
            }
        }
    }

    public void Init(string sceneName, dr.Level level, bool doNotInitPlayer = false)
    {
        // Init runs only once. An empty scene name returns before m_initialized is set, so a later
        // call can still succeed.
        if (m_initialized)
        {
            return;
        }

        if (sceneName == null ||
            sceneName.Length == 0)
        {
            return;
        }

        m_level = level;
        m_doNotInitPlayer = doNotInitPlayer;

        // Only the first object that already carries the tag is remembered and excluded.
        GameObject[] playerObjects = GameObject.FindGameObjectsWithTag("ui_player");
        if (playerObjects.Length > 0)
        {
            m_startExistPlayerObject = playerObjects[0];
        }

        // The additive load does not finish within this call, so the player object is found later
        // by ManualUpdate.
        Application.LoadLevelAdditive(sceneName);
        m_initialized = true;
    }

    public void ManualDestroy()
    {
        if (!m_initialized)
        {
            return;
        }
        if (m_playerObject)
        {
            Player player = m_playerObject.GetComponentInChildren<Player>();
            if (player)
            {
                player.ManualDestroy();
            }
            // DestroyImmediate removes the object at once rather than at the end of the frame.
            GameObject.DestroyImmediate(m_playerObject);
            m_playerObject = null;
        }
    }

    public void EnableManipulating(Rect rect, Layer layer)
    {
        // Only one layer can be attached; later calls are ignored, as are calls before Init.
        if (!m_initialized ||
            layer == null ||
            m_layer != null)
        {
            return;   
        }
        
        m_layer = layer;

        EventTransmitter.Params params1;
        params1 = new EventTransmitter.Params();
        params1.onTouchBeginDelegate = OnTouchBegin;
        params1.onTouchMoveDelegate = OnTouchMove;
        params1.onTouchEndDelegate = OnTouchEnd;
        params1.onTouchAbortDelegate = OnTouchAbort;
        m_layer.CreateEventTransmitter(params1);

        // Only touches that begin inside this rect start a rotation.
        m_rotData.rect = rect;
    }

    /// <summary>
    /// Moves the view camera so the player appears shifted by the screen offset pos. The offset is
    /// turned into world space at the player's depth by subtracting the world point of screen
    /// origin from that of pos. The camera then moves the opposite way from its initial position,
    /// so repeated calls do not add up.
    /// </summary>
    public void SetPlayerPos(Vector2 pos)
    {
        if (!m_playerCamera ||
            !m_player)
        {
            return;
        }

        bool ortho = m_playerCamera.orthographic;

        Vector3 d = new Vector3(
            pos.x,
            pos.y,
            ortho ? 0.0f : m_player.transform.position.z - m_playerCameraInitialPos.z);
        d = m_playerCamera.ScreenToWorldPoint(d) - m_playerCamera.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, d.z));
        d = m_playerCameraInitialPos - d;
        if (!ortho)
        {
            // A perspective camera keeps its original z, so only x and y change.
            d.z = m_playerCameraInitialPos.z;
        }
        m_playerCamera.transform.position = d;
    }

    public void ResetPlayer(dr.Suit suit, dr.WeaponState weapon, List<dr.FunItem> funItems, dr.Grenade grenade, int grenadeCount, int medkitCount)
    {
        // Requires the template, which exists only when Init was called with doNotInitPlayer.
        if (!m_initialPlayer)
        {
            return;
        }
        if (m_player)
        {
            m_player.ManualDestroy();
            GameObject.DestroyImmediate(m_player.gameObject);
        }
        // The clone is placed on the template's transform, parented like it and activated, because
        // the template itself is kept inactive.
        m_player = GameObject.Instantiate(m_initialPlayer, m_initialPlayer.transform.position, m_initialPlayer.transform.rotation) as Player;

        if (!m_player)
        {
            return;
        }

        m_player.transform.parent = m_initialPlayer.transform.parent;
        m_player.gameObject.SetActive(true);
        

        m_player.Init(weapon, grenade, suit, funItems, 0);
        m_player.Inventory.Reset(0, 0, grenadeCount, medkitCount, 0);
        m_player.EnableShowroomMode(true);

        Camera[] cameras = m_player.GetComponentsInChildren<Camera>();

        // The clone's own cameras are turned off so only the chosen view camera renders it.
        foreach (Camera cam in cameras)
        {
            cam.enabled = false;
        }
    }

    public void ManualUpdate()
    {
        if (!m_initialized)
        {
            return;
        }

        // Polls for the loaded player each frame until the additive scene has produced it.
        if (!m_playerObject)
        {
            TryLoadPlayer();
        }

        // Coasting rotation: angle = start + v*t + a*t*t/2 with a = -v/0.4, so the turn speed
        // reaches zero at 0.4 s. At 100 deg/s it coasts 40 - 20 = 20 degrees.
        if (m_rotData.onFreeRot)
        {
            m_rotData.freeRotTime += dri.App.realDeltaTime;
            
            if (m_rotData.freeRotTime >= m_rotData.freeRotDuration)
            {
                m_rotData.freeRotTime = m_rotData.freeRotDuration;
                m_rotData.onFreeRot = false;
            }
            float t = m_rotData.freeRotTime;
            m_angle = m_rotData.freeRotStartAngle + m_rotData.freeRotSpeed * t + m_rotData.freeRotA * t * t * 0.5f;
        }
        if (m_player)
        {
            // The rotation is rewritten from m_angle every frame, so any other local rotation on
            // the player is overwritten.
            m_player.transform.localRotation = Quaternion.AngleAxis(m_angle, Vector3.up);
            m_player.UpdateSuit();
        }
    }

    void TryLoadPlayer()
    {
        GameObject[] playerObjects = GameObject.FindGameObjectsWithTag("ui_player");
        foreach (GameObject playerObject in playerObjects)
        {
            if (playerObject == m_startExistPlayerObject) continue;

            m_playerObject = playerObject;
            m_player = m_playerObject.GetComponentInChildren<Player>();

            if (m_player)
            {
                // Starting from the loaded yaw keeps the model from snapping on the first update.
                m_angle = m_player.transform.localRotation.eulerAngles.y;

                Camera[] cameras = m_player.GetComponentsInChildren<Camera>();

                foreach (Camera cam in cameras)
                {
                    cam.enabled = false;
                }

                if (m_doNotInitPlayer)
                {
                    m_initialPlayer = m_player;
                    // Clearing m_player keeps the template from being rotated or updated; the
                    // visible player comes from ResetPlayer.
                    m_player = null;

                    m_initialPlayer.gameObject.SetActive(false);
                }
                else
                {
                    dr.WeaponState weapon;
                    dr.Grenade grenade;
                    dr.Suit suit;
                    List<dr.FunItem> funItems;
                    
                    Player.GetEquippedItems(m_level, out weapon, out grenade, out suit, out funItems);
                    
                    m_player.Init(weapon, grenade, suit, funItems, 0);
                    // The grenade count falls back to 0 when no grenade is equipped.
                    m_player.Inventory.Reset(0, 0, dri.App.account.equippedGrenade != null ? dri.App.account.equippedGrenade.count : 0, dri.App.account.firstAidKit, 0);
                    m_player.EnableShowroomMode(true);
                }
            }

            // The player's cameras were just disabled, so the first camera still enabled under the
            // object becomes the view camera.
            Camera[] cs = m_playerObject.GetComponentsInChildren<Camera>();
            
            foreach (Camera cam in cs)
            {
                if (!cam.enabled)
                {
                    continue;
                }

                m_playerCamera = cam;
                m_playerCameraInitialPos = m_playerCamera.transform.position;
                break;
            }

            // Every other tagged object is destroyed, including the one that existed before the
            // load.
            foreach (GameObject obj in playerObjects)
            {
                if (obj != m_playerObject)
                {
                    GameObject.Destroy(obj);
                }
            }
            // Only the first new tagged object is adopted.
            break;
        }
    }

    private bool OnTouchBegin(int x, int y)
    {
        if (!m_rotData.rect.Contains(new Vector2(x, y)))
        {
            return false;
        }

        // A new touch inside the rect cancels a rotation or coast that is still running.
        if (m_rotData.onRotation)
        {
            AbortRotation();
        }

        //Remember begin touch coords
        m_rotData.x = x;
        m_rotData.y = y;

        // The speed is reset so a tap with no movement does not start a coast.
        m_rotData.freeRotSpeed = 0.0f;
        m_rotData.onRotation = true;
        m_rotData.onFreeRot = false;

        return true;
    }

    private bool OnTouchMove(int x, int y)
    {
        if (!m_rotData.onRotation)
        {
            return false;
        }

        SetNewRot(x, y);
        return true;
    }

    private bool OnTouchEnd(int x, int y)
    {

        if (!m_rotData.onRotation)
        {
            return false;
        }

        m_rotData.onRotation = false;

        // Start rotating from current touch speed to zero.
        m_rotData.onFreeRot = true;
        m_rotData.freeRotTime = 0.0f;
        m_rotData.freeRotStartAngle = m_angle;
        // The deceleration is chosen so the last drag speed falls to zero exactly at
        // freeRotDuration.
        m_rotData.freeRotA = -m_rotData.freeRotSpeed / m_rotData.freeRotDuration;

        return true;
    }

    private bool OnTouchAbort(int x, int y)
    {
        if (!m_rotData.onRotation)
        {
            return false;
        }

        AbortRotation();

        return true;
    }

    private void AbortRotation()
    {
        m_rotData.onRotation = false;
        m_rotData.onFreeRot = false;
    }

    private void SetNewRot(int x, int y)
    {
        // Only horizontal movement changes the angle.
        int dx = x - m_rotData.x;

        m_rotData.x = x;
        m_rotData.y = y;

        // Each pixel turns the model by -0.2 degrees, so a 50 px drag to the right turns it by -10
        // degrees.
        float scale = -0.2f;
        float dAngle = (float)dx * scale;

        float d = m_layer.currentTouchDeltaTime;
        // The delta time is floored at 1 ms to avoid dividing by zero; 10 degrees over 0.016 s
        // gives 625 deg/s.
        if (d <= 0.001f)
        {
            d = 0.001f;
        }
        m_rotData.freeRotSpeed = dAngle / d;
        m_angle += dAngle;
    }

    private class RotationData
    {
        public bool onRotation;
        public int x;
        public int y;

        public bool onFreeRot;

        public float freeRotTime;
        public float freeRotSpeed;
        public float freeRotStartAngle;
        public float freeRotA;

        public Rect rect = new Rect();
        /// <summary>
        /// Length of the coast after release, in seconds.
        /// </summary>
        public float freeRotDuration = 0.4f;
    };
}

}
