/*
 * Small Facebook login popup on an opaque Layer2 with a login button and a close button. The login
 * button fires login_loginToFacebookWindow, and CloseWindow fires close_loginToFacebookWindow on
 * the layer. The class defines no OnEvent of its own, so handling both events is left to the
 * Window base class or other listeners.
 */
using UnityEngine;
using dri;
using ui;
using Event = ui.Event;
using Screen = ui.Screen;

public class Window_LoginToFacebook: Window 
{
	public Image.InspectorParams2 _Background;
	public TextButton.InspectorParams2 _ButtonLogin;
	public TextButton.InspectorParams2 _ButtonClose;

	public UI_ImageGroup[] _ImageGroups;
	public StaticText.InspectorParams[] _Texts;

	Layer m_layer;


    public override void CloseWindow()
    {
        m_layer.FireEvent(new Event("close_loginToFacebookWindow"));
    }

    public void Init(Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer)
	{
		if (createLayer == null)
			return;
		InitWindow(createLayer, destroyLayer);
        m_layer = createLayer("loginToFacebook_window", Renderer2D.RenderLayer.Layer2);
        if (m_layer == null)
            return;
		m_layer.opaque = true;
        CreateImage(_Background, m_layer);
        CreateImageGroups(_ImageGroups, m_layer);
        CreateTexts(_Texts, m_layer);
        CreateButton(_ButtonLogin, new Event("login_loginToFacebookWindow"), m_layer);
		CreateCloseButton(_ButtonClose, m_layer);
	}
	
	/// <summary>
	/// Releases the layer through the destroy callback given to Init, then lets the base class
	/// clean up.
	/// </summary>
	public override void ManualDestroy()
	{
        if (m_destroyLayer != null && m_layer != null)
        {
            m_destroyLayer(m_layer.name);
            m_layer = null;
        }
        base.ManualDestroy();
	}

}
