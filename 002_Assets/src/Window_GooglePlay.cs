/*
 * Offers the platform's leaderboards and achievements screens from a small popup on Layer3. Init
 * takes the close event from the caller, and CloseWindow fires it on the layer. Each action button
 * opens its system UI through App.social and then closes this popup. Events other than the two
 * button events are ignored.
 */
using UnityEngine;
using ui;
using dri;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_GooglePlay : Window 
{

	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonClose;
	public TextButton.InspectorParams2 _ButtonLeaderboards;
	public TextButton.InspectorParams2 _ButtonAchievements;
	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	
	/// <summary>
	/// Supplied by the caller; Init returns early without setting up anything if it is null.
	/// </summary>
	Event m_closeEvent;
	Layer m_layer;


    public override void CloseWindow()
    {
        m_layer.FireEvent(m_closeEvent);
    }


    public void Init(Event closeEvent, Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null || closeEvent == null)
			return;
		m_closeEvent = closeEvent;
        InitWindow(createLayer, destroyLayer);
        m_layer = createLayer("window_googlePlay", Renderer2D.RenderLayer.Layer3);
        if (m_layer == null)
            return;
		m_layer.opaque = true;
		CreateImage(_Background, m_layer);
		// The close button routes through CloseWindow, which fires m_closeEvent.
		CreateCloseButton(_ButtonClose, m_layer);
		CreateButton(_ButtonLeaderboards, new Event("leaderboards_googlePlayWindow"), m_layer);
		CreateButton(_ButtonAchievements, new Event("achievements_googlePlayWindow"), m_layer);
		
		CreateImageGroups(_ImageGroups, m_layer);
		CreateTexts(_Texts, m_layer);
	}
	
	public override void ManualDestroy()
	{
        if (m_destroyLayer != null && m_layer != null)
        {
            m_destroyLayer(m_layer.name);
            m_layer = null;
        }

        base.ManualDestroy();
	}

    public override void OnEvent(Event e)
    {
        switch (e.name)
        {
            case "leaderboards_googlePlayWindow":
                // The popup is closed right after the platform UI is requested, so it is gone when
                // the player returns.
                App.social.ShowLeaderboardUI();

                CloseWindow();
                break;
            case "achievements_googlePlayWindow":
                App.social.ShowAchievementsUI();

                CloseWindow();
                break;
        }
    }
}
