/*
 * Wraps the inherited _GeneratedLevel, passing init, restart, manual destroy, per-frame update and
 * app-pause calls to it only when it is set, so a level without one does nothing. Init must run
 * before the light-probe methods, because it caches the generated level's sector manager, and
 * until then those calls are skipped.
 */
using dr;
using UnityEngine;

#pragma warning disable CS0649

public class LevelDesc : Level {
    public ui.Image.InspectorParams2[]	_Images;

    ISectorManager m_sectorManager;

    public		LevelDesc() {}

    public void Init() {
        if (_GeneratedLevel) {
            _GeneratedLevel.Init();
            // Stays null when _GeneratedLevel is unset, which makes AddLightProbeObject and
            // RemoveLightProbeObject no-ops.
            m_sectorManager = _GeneratedLevel.sectorManager;
        }
    }

    public void Restart() {
        if (_GeneratedLevel) {
            _GeneratedLevel.Restart();
        }
    }

	public void ManualDestroy() {
		if (_GeneratedLevel) {
			_GeneratedLevel.ManualDestroy();
		}
	}

    public void ManualUpdate() {
        if (_GeneratedLevel) {
            _GeneratedLevel.ManualUpdate();
        }
    }
	
    public void OnAppPause() {
        if (_GeneratedLevel) {
            _GeneratedLevel.OnAppPause();
        }
    }

	public ISectorManager sectorManager { get { return m_sectorManager; } }

	public static string tournamentID { get; set; }
    
    public void AddLightProbeObject(GameObject obj, bool autoDestroy) {
        if (sectorManager !=null) {
            sectorManager.AddLightProbeObject(obj, autoDestroy);
        }
    }

    public void RemoveLightProbeObject(GameObject obj) {
        if (sectorManager != null) {
            sectorManager.RemoveLightProbeObject(obj);
        }
    }
}
