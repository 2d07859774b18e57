/*
 * Loading screen on an opaque Layer3 with a background and a Loading_Progress widget. ManualUpdate
 * advances the progress by real delta time each frame. ManualDestroy drops the progress before
 * releasing the layer.
 */
using UnityEngine;
using ui;
using dr;
using dri;
using pellavel;
using Screen = ui.Screen;

public class Window_Loading: Window 
{
    public Image.InspectorParams2 _Background;
    public Inspector_LoadingProgress _LoadingProgress;
    public InspectorPos _LoadingProgressPos;
    
    Loading_Progress m_progress;
    Layer m_layer;

    public Window_Loading()
    {
    }

    /// <summary>
    /// The param argument is not used.
    /// </summary>
    public override void Init(Screen.CreateLayer createLayer, Screen.DestroyLayer destroyLayer, object param)
    {
        if (createLayer == null)
            return;
        InitWindow(createLayer, destroyLayer);
        m_layer = createLayer("window_loading", Renderer2D.RenderLayer.Layer3);
        if (m_layer == null)
            return;
        m_layer.opaque = true;

        CreateImage(_Background, m_layer);
        
        m_progress = new Loading_Progress();
        // Progress is positioned inside m_windowRect, which InitWindow must set up before this
        // point.
        m_progress.Init(_LoadingProgress._LoadingProgress, _LoadingProgressPos, m_windowRect, m_layer);
        
    }


    public override void ManualDestroy()
    {
        m_progress = null;
        if (m_destroyLayer != null && m_layer != null)
        {
            m_destroyLayer(m_layer.name);
            m_layer = null;
        }
        
        base.ManualDestroy();
    }

    public override void ManualUpdate()
    {
        // Does not call base.ManualUpdate; only the progress widget is advanced.
        if (m_progress != null)
            m_progress.ManualUpdate(dri.App.realDeltaTime);
    }

}
