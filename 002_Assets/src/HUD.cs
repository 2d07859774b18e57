/*
 * Base HUD component: every member is a virtual no-op and paused always reports false, so a
 * subclass overrides only the hooks its level needs.
 */
using UnityEngine;


public class HUD : MonoBehaviour
{
    
    public virtual bool paused { get { return false; } }

    public virtual void Init(Player player, LevelDesc level, GeneratedLevel generatedLevel, dr.LevelProgress levelProgress, int levelTargetValue)
    {
    }
    
    public virtual void ResetPlayer(Player player)
    {
    }
    
    public virtual void ManualUpdate()
    {
    }

    public virtual void ManualDestroy()
    {
    }

    public virtual void OnAppPause()
    {
    }
    
    public virtual void ShowDeathScreen()
    {
    }

    public virtual void SetLevelProgress(float progress)
    {
    }
}
