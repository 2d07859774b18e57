/*
 * Gates the start of the app on the Android expansion (OBB) file. Off Android, or when that file
 * already exists, Awake starts App at once. When the expansion path cannot be found, a message is
 * shown but the app still starts. Otherwise a download is requested, and Update polls each frame
 * until the main OBB path is reported. It then removes the message and the temporary camera and
 * starts App. SetMessage creates a black camera so the OnGUI text has a cleared screen behind it.
 */
using UnityEngine;
using dr;

public class Startup : MonoBehaviour
{
    Camera m_camera = null;
    string m_message = null;
    bool m_onDownloading = false;
    string m_expPath;

    void Awake()
    {
        bool ok = CheckAndDownloadOBB();
        if (ok)
        {
            App.Start();
        }
    }

    bool CheckAndDownloadOBB()
    {
        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            return true;
        }
        // The key that GetKey returns is what the downloader is initialised with.
        string sk = InAppPurchase_IAB.GetKey("ENCODED_LICENSE_KEY_PLACEHOLDER");
        GooglePlayDownloader.Init(sk);
        m_expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (m_expPath == null)
        {
            SetMessage("External storage is not available!");
            return true;
        }
        string mainPath = GooglePlayDownloader.GetMainOBBPath(m_expPath);
        if (mainPath != null)
        {
            return true;
        }
        GooglePlayDownloader.FetchOBB();
        m_onDownloading = true;
        SetMessage("Downloading... Please wait");
        // False keeps Awake from starting the app; Update starts it once the download finishes.
        return false;
    }

    void Update()
    {
        if (!m_onDownloading) return;
        string mainPath = GooglePlayDownloader.GetMainOBBPath(m_expPath);
        // Keeps waiting while the main OBB path is null or empty.
        if (string.IsNullOrEmpty(mainPath)) return;
        m_onDownloading = false;
        m_message = null;
        if (m_camera)
        {
            DestroyImmediate(m_camera.gameObject);
        }
        App.Start();

    }

    void OnGUI()
    {
        if (!string.IsNullOrEmpty(m_message))
        {
            GUIStyle style = new GUIStyle();
            style.alignment = TextAnchor.MiddleCenter;
            style.normal.textColor = Color.white;
            GUI.Label(new Rect(0, 0, Screen.width, Screen.height), m_message, style);
        }
    }

    void SetMessage( string message )
    {
		m_message = message;
        // Only one camera is created, however many messages are set.
        if ( m_camera ) return;
        GameObject go = new GameObject("@downloading_camera");
        m_camera = go.AddComponent<Camera>();
        m_camera.backgroundColor = Color.black;
    }
}
