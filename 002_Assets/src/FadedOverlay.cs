/*
 * Fades an overlay image in, holds it fully opaque, fades it out, then destroys its layer. An
 * outside caller drives it through ManualUpdate. Awake builds the layer at alpha 0 and enters In,
 * and each update then moves the state on through Opaque, Out and Complete using dri.App.realTime.
 * SetOpaque jumps straight to full alpha, and Pause stops the timer.
 */
using UnityEngine;
using ui;

public class FadedOverlay : MonoBehaviour 
{

	public Image.InspectorParams2 _Overlay = null;
	public float _FadeDuration = 0f;
	public float _OpaqueDuration = 0f;
	
	private Layer m_layer = null;
	private float m_fadeTime = 1f;
	private State m_state = State.NotInitialized;
	private float m_lastTime = 0f;
	private float m_stateTime = 0f;
	private bool m_paused = false;
	
	private enum State
	{
		NotInitialized,
		In,
		Opaque,
		Out,
		Complete,
	};
	
	void Awake()
	{
		m_layer = new Layer( "@overlay", Renderer2D.RenderLayer.Layer3, null );
		m_layer.SetOrder(1000);
		// A fade duration of zero or less falls back to 1 second, so the alpha divisions below
		// never divide by zero.
		m_fadeTime = _FadeDuration > 0 ? _FadeDuration : 1f;
        m_stateTime = 0f;
		m_layer.CreateImage( _Overlay );
		m_layer.SetAlpha( 0f );
		m_state = State.In;
		m_lastTime = dri.App.realTime;
        DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// True in Opaque, Out and Complete, because it relies on the order of the enum members.
	/// </summary>
	public bool opaque { get { return m_state >= State.Opaque; } }
	public bool complete { get { return m_state == State.Complete; } }
	public void SetOpaque()
	{
		m_stateTime = 0f;
		m_state = State.Opaque;
		m_layer.SetAlpha( 1f );
		m_layer.ManualUpdate();
	}
	
	public void Pause()
	{
		m_paused = true;
	}
	
	public void Unpause()
	{
		m_paused = false;
	}
	
	void OnDestroy()
	{
        Destroy();
	}
	
	public void ManualUpdate()
	{
		float time = dri.App.realTime;
		float deltaTime = time - m_lastTime;
		// The time stamp moves on before the pause check, so time spent paused is dropped rather
		// than applied in one jump after Unpause.
		m_lastTime = time;
		
		if (m_paused)
		{
			return;
		}
		
		m_stateTime += deltaTime;
		
		switch ( m_state )
		{
		case State.In:
			if ( m_stateTime < m_fadeTime )
			{
				m_layer.SetAlpha( m_stateTime / m_fadeTime );
			}
			else
			{
				m_layer.SetAlpha( 1f );
				// The overshoot carries into the next state: with a fade of 2 and a timer of 2.3,
				// Opaque starts at 0.3.
				m_stateTime -= m_fadeTime;
				m_state = State.Opaque;
			}
			break;
		case State.Opaque:
			if ( m_stateTime >= _OpaqueDuration )
			{
				m_stateTime -= _OpaqueDuration;
				m_state = State.Out;
			}
			break;
		case State.Out:
			if ( m_stateTime < m_fadeTime )
			{
				m_layer.SetAlpha( 1f - m_stateTime / m_fadeTime );
			}
			else
			{
				m_layer.SetAlpha( 0f );
                // Destroy nulls the layer, so the layer update after the switch is skipped on this
                // last frame.
                Destroy();
			}
			break;
		}
		
		if ( m_layer != null ) m_layer.ManualUpdate();
	}
    void Destroy()
    {
        if ( m_layer != null )
		{
			m_layer.Destroy();
			m_layer = null;
		}
        m_state = State.Complete;
    }
	
}
