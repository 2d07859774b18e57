/*
 * Draws screen-space quads by grouping them per texture into one mesh per texture, shown by one of
 * four shared orthographic overlay cameras. CreateQuad finds or creates the TextureBatch for a
 * texture, reserves four vertices in it and records a sort key. The returned Quad writes pixel
 * rectangles and UVs into that batch's lists through delegates. ManualUpdate must run each frame:
 * after new quads it sorts all keys and rebuilds submeshes, then every batch uploads dirty data
 * into one of two alternating meshes. Resource textures are reference counted by name in a static
 * table shared by all renderers.
 */
using UnityEngine;
using System.Collections.Generic;
using dr;
using dr.render;
using Game.Track;

public class Renderer2D
{
  /// <summary>
  /// The integer value indexes the cameras array, whose cameras have depths 10, 20, 30 and 40, so a
  /// higher layer's camera renders later.
  /// </summary>
  public enum RenderLayer
  {
    Layer0,
    Layer1,
    Layer2,
    Layer3
  }

  ////////////////////////////////////////////////////////////////////////////////
  public class Quad
  {
    /// <summary>
    /// A Quad is a handle on four vertices of one TextureBatch: m_Index is its slot there and the
    /// delegates are that batch's SetQuad methods, so every setter writes straight into the batch's
    /// lists.
    /// </summary>
    internal delegate void SetRectDelegate( int index, Rect rect );

    /// <summary>
    /// Last rectangle assigned, kept so that showing the quad again can restore its vertices; it is
    /// an empty Rect until rect is first set.
    /// </summary>
    Rect m_Rect;
    SetRectDelegate m_SetRect;

    internal delegate void SetUVDelegate( int index, Rect uv );

    SetUVDelegate m_SetUV;

    internal delegate void SetUVCornersDelegate( int index, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3 );

    SetUVCornersDelegate m_SetUV2;

    internal delegate void SetVisibilityDelegate( int index, bool visible, Rect rect );

    SetVisibilityDelegate m_SetVisibility;

    int m_Index;
    /// <summary>
    /// While hidden, rect assignments are only stored here and not pushed to the batch.
    /// </summary>
    bool m_Visible = true;

    internal Quad( int index, SetRectDelegate setRect, SetUVDelegate setUV, SetUVCornersDelegate setUV2, SetVisibilityDelegate setVisibility )
    {
      m_Index         = index;
      m_SetRect       = setRect;
      m_SetUV         = setUV;
      m_SetUV2        = setUV2;
      m_SetVisibility = setVisibility;
    }

    public Rect rect
    {
      set
      {
        m_Rect = value;
        if( m_Visible )
          m_SetRect( m_Index, m_Rect );
      }
    }

    /// <summary>
    /// UV changes go through even while hidden, since hiding only moves vertex positions.
    /// </summary>
    public Rect uv
    {
      set { m_SetUV( m_Index, value ); }
    }

    public void SetUV( Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3 )
    {
      m_SetUV2( m_Index, uv0, uv1, uv2, uv3 );
    }

    public bool visible
    {
      set
      {
        if( m_Visible == value )
          return;

        m_Visible = value;

        // Assigning the current value returns early above; showing passes the stored rect, which
        // rewrites all four vertices through SetQuadRect.
        m_SetVisibility( m_Index, m_Visible, m_Rect );
      }
    }
  }

  ////////////////////////////////////////////////////////////////////////////////
  private class TextureBatch
  {
    /// <summary>
    /// Render queue distance between consecutive layer orders; SetLayerOrder and UploadMesh add
    /// order times this step to the base queue.
    /// </summary>
    private const int LayerQueueStep = 1000;

    /// <summary>
    /// Each counter is set to the number of mesh buffers (2) on a change and decremented once per
    /// upload, so the change reaches both alternating meshes over the next two uploads.
    /// </summary>
    private int m_VerticesDirty;
    private int m_UVsDirty;
    private int m_TrianglesDirty;

    private GameObject   m_GameObject;
    private MeshFilter   m_MeshFilter;
    private MeshRenderer m_MeshRenderer;
    private Texture      m_Texture;

    /// <summary>
    /// Index of the buffer written by the last upload; UploadMesh advances it before writing, so
    /// the first upload uses buffer 1.
    /// </summary>
    private int  m_CurrentMesh;
    private int  m_BaseRenderQueue;
    private int  m_LayerOrder;
    private bool m_IsResourceTexture;

    /// <summary>
    /// Quad i owns entries 4i to 4i+3 of m_Vertices and m_UVs; slots are never removed.
    /// </summary>
    private List<Quad>      m_Quads    = new List<Quad>( 64 );
    private List<Vector3>   m_Vertices = new List<Vector3>( 256 );
    private List<Vector2>   m_UVs      = new List<Vector2>( 256 );
    /// <summary>
    /// Triangle lists and queue offsets of the submeshes built by the latest PrepareMeshs,
    /// index-aligned with each other and with m_Materials.
    /// </summary>
    private List<List<int>> m_SubMeshTriangles = new List<List<int>>( 4 );
    private List<int>       m_SubMeshOrders    = new List<int>( 4 );

    /// <summary>
    /// Half the screen size captured by InitCamerasIfNeeded, read when the batch is constructed;
    /// used to move pixel coordinates to the camera's centred origin.
    /// </summary>
    private float m_HalfWidth  = Renderer2D.cameraWidth * 0.5f;
    private float m_HalfHeight = Renderer2D.cameraHeight * 0.5f;
    private float m_Depth      = 0.5f;
    /// <summary>
    /// Last alpha sent to the materials; materials added later in UploadMesh copy it.
    /// </summary>
    private float m_Alpha      = 1.0f;

    /// <summary>
    /// Two meshes used alternately by UploadMesh; entry 0 is the MeshFilter's own mesh.
    /// </summary>
    private Mesh[]         m_MeshBuffers = new Mesh[ 2 ];
    /// <summary>
    /// One material per submesh: entry 0 comes from the constructor, further ones are copies added
    /// by UploadMesh when submeshes outnumber them; the list does not shrink before Dispose.
    /// </summary>
    private List<Material> m_Materials   = new List<Material>();

    /// <summary>
    /// Renderer-wide key for one quad: sortOrder is the caller's draw order, batchIndex the
    /// position in m_Meshes and quadIndex the slot within that batch; both indices are stored as
    /// ushort, so values above 65535 do not survive the casts in CreateQuad.
    /// </summary>
    internal struct QuadSortKey
    {
      public int sortOrder;

      public ushort batchIndex;
      public ushort quadIndex;
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal TextureBatch( Texture texture, bool isResourceTexture, Material sharedMaterial, GameObject parent )
    {
      // half-texel offset for Direct3D
      if( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer )
      {
        // Example: on an 800-pixel-wide screen the half width becomes 400.5, so a rect at x = 0
        // maps to -400.5.
        m_HalfWidth  += 0.5f;
        m_HalfHeight += 0.5f;
      }

      // One child GameObject per texture, on the parent's layer so the same camera draws it.
      m_GameObject = new GameObject( texture.name );
      m_GameObject.transform.parent = parent.transform;
      m_GameObject.transform.localScale = Vector3.one;
      m_GameObject.layer = parent.layer;

      m_MeshFilter = m_GameObject.AddComponent<MeshFilter>();
      m_MeshBuffers[ 0 ] = m_MeshFilter.mesh;
      m_MeshBuffers[ 1 ] = new Mesh();
      m_MeshRenderer = m_GameObject.AddComponent<MeshRenderer>();

      // Each batch copies the shared material so it can carry its own texture, render queue and
      // alpha.
      Material material = new Material( sharedMaterial );
      material.mainTexture = texture;
      // The shader's queue is kept as the base that SetLayerOrder and UploadMesh add offsets to.
      m_BaseRenderQueue = material.renderQueue;
      m_Materials.Add( material );

      m_Texture = texture;
      m_IsResourceTexture = isResourceTexture;
      // Only resource textures are counted, matching the release in Dispose.
      if( isResourceTexture )
        Renderer2D.AddTextureRef( m_Texture );
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal Texture GetTexture()
    {
      return m_Texture;
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void Dispose()
    {
      foreach( Mesh mesh in m_MeshBuffers )
        Object.Destroy( mesh );

      Object.Destroy( m_GameObject );

      foreach( Material material in m_Materials )
      {
        if( material )
          Object.Destroy( material );
      }
      m_Materials.Clear();

      // The texture returns to TextureCache only when the count for its name drops to 0;
      // ReleaseTextureRef also returns 0 for a name it never counted.
      if( m_IsResourceTexture && Renderer2D.ReleaseTextureRef( m_Texture ) == 0 )
        TextureCache.Release( m_Texture );
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void SetLayerOrder( int order )
    {
      m_LayerOrder = order;
      // Queue = base + order * 1000 + submesh order; for example base 3000, order 2 and submesh
      // order 3 give 5003. Only materials that already have a submesh are updated here; the rest
      // get their queue in the next full upload.
      for( int count = Mathf.Min( m_SubMeshOrders.Count, m_Materials.Count ), i = 0; i < count; ++i )
        m_Materials[ i ].renderQueue = m_BaseRenderQueue + m_LayerOrder * LayerQueueStep + m_SubMeshOrders[ i ];
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal Quad AddQuad( out int index )
    {
      // The new slot gets four zeroed vertices and UVs, and it is not drawn until the next
      // PrepareMeshs puts it into a submesh.
      Quad quad = new Quad( m_Quads.Count, SetQuadRect, SetQuadUV, SetQuadUVCorners, SetQuadVisible );
      m_Quads.Add( quad );
      m_Vertices.AddRange( new Vector3[ 4 ] );
      m_UVs.AddRange( new Vector2[ 4 ] );
      index = m_Quads.Count - 1;
      return quad;
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void SetPosition( int x, int y )
    {
      // Offsets are pixels with y downward, hence -y; the result is relative to the parent's world
      // position, not added to the current one.
      m_GameObject.transform.position = m_GameObject.transform.parent.position + new Vector3( x, -y, 0 );
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void SetVisible( bool visible )
    {
      if( m_MeshRenderer )
        m_MeshRenderer.enabled = visible;
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void SetAlpha( float alpha )
    {
      if( m_Alpha == alpha )
        return;

      m_Alpha = alpha;
      // The property name comes from StringTable; UploadMesh sets the same property on the
      // materials it adds.
      foreach( Material material in m_Materials )
        material.SetFloat( StringTable.GetString427(), alpha );
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void SetQuadRect( int index, Rect rect )
    {
      // Out-of-range indices are ignored without error.
      if( index < 0 || index >= m_Quads.Count )
        return;

      int first = index * 4;
      // Converts pixels with a top-left origin and y down to centred units with y up. Example: on
      // an 800x600 screen, rect (100, 50, 20, 10) gives corners (-300, 250), (-280, 250), (-280,
      // 240) and (-300, 240), in the top-left, top-right, bottom-right, bottom-left order that
      // BuildSubmesh's triangles use.
      rect.x -= m_HalfWidth;
      rect.y  = m_HalfHeight - rect.y;
      m_Vertices[ first ]     = new Vector3( rect.x, rect.y, m_Depth );
      m_Vertices[ first + 1 ] = new Vector3( rect.x + rect.width, rect.y, m_Depth );
      m_Vertices[ first + 2 ] = new Vector3( rect.x + rect.width, rect.y - rect.height, m_Depth );
      m_Vertices[ first + 3 ] = new Vector3( rect.x, rect.y - rect.height, m_Depth );
      m_VerticesDirty = m_MeshBuffers.Length;
    }

    ////////////////////////////////////////////////////////////////////////////////
    public void SetQuadUV( int index, Rect uv )
    {
      if( index < 0 || index >= m_Quads.Count )
        return;

      int first = index * 4;
      // Flips v so a rect measured from the texture's top maps to bottom-up UVs. Example: uv (0,
      // 0, 0.5, 0.25) gives (0, 1), (0.5, 1), (0.5, 0.75) and (0, 0.75).
      uv.y = 1.0f - uv.y;
      m_UVs[ first ]     = new Vector2( uv.x, uv.y );
      m_UVs[ first + 1 ] = new Vector2( uv.x + uv.width, uv.y );
      m_UVs[ first + 2 ] = new Vector2( uv.x + uv.width, uv.y - uv.height );
      m_UVs[ first + 3 ] = new Vector2( uv.x, uv.y - uv.height );
      m_UVsDirty = m_MeshBuffers.Length;
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void SetQuadUVCorners( int index, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3 )
    {
      if( index < 0 || index >= m_Quads.Count )
        return;

      int first = index * 4;
      // Corners follow the vertex order, each with v flipped as in SetQuadUV.
      m_UVs[ first ]     = new Vector2( uv0.x, 1.0f - uv0.y );
      m_UVs[ first + 1 ] = new Vector2( uv1.x, 1.0f - uv1.y );
      m_UVs[ first + 2 ] = new Vector2( uv2.x, 1.0f - uv2.y );
      m_UVs[ first + 3 ] = new Vector2( uv3.x, 1.0f - uv3.y );
      m_UVsDirty = m_MeshBuffers.Length;
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void SetQuadVisible( int index, bool visible, Rect rect )
    {
      if( index < 0 || index >= m_Quads.Count )
        return;

      if( !visible )
      {
        // move the quad far off screen
        int first = index * 4;
        // Only x changes, so triangles and UVs stay; showing the quad again rebuilds its vertices
        // from the rect its Quad stored.
        for( int i = 0; i < 4; ++i )
        {
          Vector3 vertex = m_Vertices[ first + i ];
          vertex.x = -10000.0f;
          m_Vertices[ first + i ] = vertex;
        }
        m_VerticesDirty = m_MeshBuffers.Length;
        return;
      }

      SetQuadRect( index, rect );
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void SetMaterialVector( string propertyName, Vector4 value )
    {
      foreach( Material material in m_Materials )
        material.SetVector( propertyName, value );
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void UploadMesh()
    {
      // Nothing to do once every counter is zero or below, that is, after both buffers have
      // received each change.
      if( m_VerticesDirty <= 0 && m_UVsDirty <= 0 && m_TrianglesDirty <= 0 )
        return;

      // Alternates buffers, so each upload writes the mesh not assigned at the previous one.
      m_CurrentMesh++;
      if( m_CurrentMesh >= m_MeshBuffers.Length )
        m_CurrentMesh = 0;

      Mesh mesh = m_MeshBuffers[ m_CurrentMesh ];

      // A triangle or UV change rebuilds the whole mesh; a vertex-only change takes the shorter
      // path below.
      if( m_TrianglesDirty > 0 || m_UVsDirty > 0 )
      {
        // Clearing first removes the old triangles, so a vertex array of a new length can be
        // assigned without them pointing past its end.
        mesh.Clear( false );
        mesh.vertices = m_Vertices.ToArray();
        mesh.uv = m_UVs.ToArray();
        mesh.subMeshCount = m_SubMeshTriangles.Count;

        for( int i = 0; i < m_SubMeshTriangles.Count; ++i )
        {
          mesh.SetTriangles( m_SubMeshTriangles[ i ].ToArray(), i );
          // Submeshes beyond the existing materials get a copy of material 0 with this batch's
          // texture and current alpha.
          if( m_Materials.Count <= i )
          {
            Material material = new Material( m_Materials[ 0 ] );
            material.mainTexture = m_Texture;
            material.SetFloat( StringTable.GetString427(), m_Alpha );
            m_Materials.Add( material );
          }
          m_Materials[ i ].renderQueue = m_BaseRenderQueue + m_LayerOrder * LayerQueueStep + m_SubMeshOrders[ i ];
        }

        // Without a renderer the counters are not decremented, so the rebuild is tried again on
        // the next call.
        if( m_MeshRenderer == null )
          return;

        // The whole material array is reassigned so new materials and queues reach the renderer
        // along with the mesh.
        m_MeshRenderer.materials = m_Materials.ToArray();
        m_MeshFilter.mesh = mesh;
        // A full rebuild also carries the vertices, so all three counters count down together.
        m_TrianglesDirty--;
        m_VerticesDirty--;
        m_UVsDirty--;
        return;
      }

      // Vertex-only path: this buffer already holds matching triangles and UVs, because any
      // triangle or UV change forces full rebuilds of both buffers first.
      mesh.vertices = m_Vertices.ToArray();
      // Bounds are recomputed because quads may have moved, so frustum culling uses the new
      // extent.
      mesh.RecalculateBounds();
      m_MeshFilter.mesh = mesh;
      m_VerticesDirty--;
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal void ResetSubmeshes()
    {
      m_SubMeshTriangles.Clear();
      m_SubMeshOrders.Clear();
      // Marks triangles dirty for both buffers, forcing full rebuilds even for a batch left with
      // no submeshes.
      m_TrianglesDirty = m_MeshBuffers.Length;
    }

    ////////////////////////////////////////////////////////////////////////////////
    internal int BuildSubmesh( List<QuadSortKey> quads, int first, int count, int order )
    {
      // Two triangles per quad, (v0, v1, v2) and (v0, v2, v3). Example: quadIndex 3 gives 12, 13,
      // 14 and 12, 14, 15.
      List<int> triangles = new List<int>( count * 2 * 3 );
      for( int i = 0; i < count; ++i )
      {
        QuadSortKey key = quads[ i + first ];
        int vertex = key.quadIndex * 4;
        triangles.Add( vertex );
        triangles.Add( vertex + 1 );
        triangles.Add( vertex + 2 );
        triangles.Add( vertex );
        triangles.Add( vertex + 2 );
        triangles.Add( vertex + 3 );
      }

      m_SubMeshTriangles.Add( triangles );
      m_SubMeshOrders.Add( order );
      // Returns the submesh's index within this batch; PrepareMeshs calls this in global sort
      // order.
      return m_SubMeshTriangles.Count - 1;
    }
  }


/// <summary>
/// Four overlay cameras shared by all renderers, created on first use and indexed by RenderLayer.
/// </summary>
private static Camera[] cameras = null;

// Parameters
  private float m_Scale = 1.0f;
  /// <summary>
  /// Renderer-wide alpha, visibility and order, copied onto each new batch and pushed to all
  /// batches when changed.
  /// </summary>
  private float m_Alpha = 1.0f;
  private bool m_Visible = true;
  private int m_Order = 0;

// Shader
  private string m_Shader = "Deathrun/gui";
  /// <summary>
  /// Created from m_Shader when the first batch is made; every batch material is a copy of it.
  /// </summary>
  private Material m_SharedMaterial = null;

// GameObjects
  private static float cameraWidth = 1.0f;
  /// <summary>
  /// cameraWidth and cameraHeight hold the screen size in pixels, captured once by
  /// InitCamerasIfNeeded; later resolution changes are not picked up.
  /// </summary>
  private static float cameraHeight = 1.0f;
  /// <summary>
  /// Root of all of this renderer's batches; its position and scale move every quad.
  /// </summary>
  private GameObject m_Renderer = new GameObject();

// Materials
  private List<TextureBatch> m_Meshes = new List<TextureBatch>( 4 );

// Quads
  private List<TextureBatch.QuadSortKey> m_Quads = new List<TextureBatch.QuadSortKey>( 128 );
  /// <summary>
  /// Set by CreateQuad so ManualUpdate re-sorts and rebuilds submeshes only after quads were added.
  /// </summary>
  private bool m_QuadsChanged = false;

  /// <summary>
  /// Which batch and submesh each run of sorted quads became; PrepareMeshs uses the count of
  /// entries to number submesh orders.
  /// </summary>
  private struct BatchRange
  {
    public ushort batchIndex;
    public ushort submeshIndex;
    }

  private List<BatchRange> m_SubMeshes = new List<BatchRange>( 64 );

  /// <summary>
  /// Reference counts of resource textures, keyed by texture name and shared by every renderer.
  /// </summary>
  private static Dictionary<string, int> ms_UsageStats = new Dictionary<string, int>( 64 );


  ////////////////////////////////////////////////////////////////////////////////
  public Renderer2D( string name, RenderLayer layer )
  {
    m_Renderer.name = "@renderer2d[" + name + "]";
    Object.DontDestroyOnLoad( m_Renderer );
    // The root's layer is looked up by name from the RenderLayer number; each camera's culling
    // mask decides which layer it draws.
    int layerMask = LayerMask.NameToLayer( "gui" + (int) layer );
    m_Renderer.layer = layerMask;
    // The first renderer captures the screen size here, before any batch reads it.
    InitCamerasIfNeeded();
  }

  ////////////////////////////////////////////////////////////////////////////////
  public Renderer2D( string name, RenderLayer layer, string shader )
    : this( name, layer )
  {
    // Set after the chained constructor and before any batch exists, so it applies to the shared
    // material.
    m_Shader = shader;
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void SetOrder( int order )
  {
    // The order enters queues twice: times 1000 here through SetLayerOrder, and once more in the
    // submesh orders PrepareMeshs computes, which change only on the next rebuild.
    m_Order = order;
    foreach( TextureBatch m in m_Meshes )
      m.SetLayerOrder( m_Order );
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void SetShader( string shader )
  {
    // Ignored once any batch exists, because the shared material is built from m_Shader at the
    // first batch and later batches copy it.
    if( m_Meshes.Count > 0 )

      return;

    m_Shader = shader;
  }

  ////////////////////////////////////////////////////////////////////////////////
  private static void InitCamerasIfNeeded()
  {
    // Cameras are created once per process, under a root that survives scene loads.
    if( cameras != null )
      return;

    cameraWidth  = Screen.width;
    cameraHeight = Screen.height;

    cameras = new Camera[ 4 ];
    GameObject cameraRoot = new GameObject( StringTable.GetString420() );
    Object.DontDestroyOnLoad( cameraRoot );

    for( int i = 0; i < cameras.Length; ++i )
    {
      GameObject go = new GameObject( StringTable.GetString421() + i );
      int        layerMask = LayerMask.NameToLayer( StringTable.GetString422() + i );
      go.layer = layerMask;
      go.transform.parent = cameraRoot.transform;
      Camera camera = go.AddComponent<Camera>();
      camera.orthographic = true;
      // Half the screen height as orthographic size makes one world unit one pixel vertically.
      camera.orthographicSize = cameraHeight / 2f;
      camera.depthTextureMode = DepthTextureMode.None;
      // Each camera draws over the existing image unless SetCameraClearColor gives it a solid
      // color.
      camera.clearFlags = CameraClearFlags.Nothing;
      camera.transparencySortMode = TransparencySortMode.Orthographic;
      camera.useOcclusionCulling = false;
      // Each camera draws only its own layer.
      camera.cullingMask = 1 << layerMask;
      // Depths are 10, 20, 30 and 40, so camera 3 draws last.
      camera.depth = ( ( 10 + i * 10 ) );
      cameras[ i ] = camera;
    }
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void Destroy()
  {
    // Each Dispose destroys a batch's meshes, materials and GameObject and releases its texture
    // reference; m_Renderer is null afterwards.
    foreach( var mesh in m_Meshes )
      mesh.Dispose();

    m_Meshes.Clear();
    m_Quads.Clear();
    
    Object.Destroy( m_Renderer );
    m_Renderer = null;
  }

  ////////////////////////////////////////////////////////////////////////////////
  public static int GetGuiLayersMask()
  {
    // Combines the four layers the cameras cull on, named with the same prefix as in
    // InitCamerasIfNeeded.
    int mask = 0;
    for( int i = 0; i < 4; ++i )
    {
      int layerMask = LayerMask.NameToLayer( StringTable.GetString422() + i );
      mask |= ( 1 << layerMask );
    }

    return mask;
  }

  ////////////////////////////////////////////////////////////////////////////////
  public static void SetCameraClearColor( RenderLayer layer, Color color )
  {
    // Creates the cameras if needed, so a color can be set before any renderer exists.
    InitCamerasIfNeeded();

    int index = (int) layer;
    // Out-of-range layers and destroyed cameras are ignored.
    if( index < 0 || cameras.Length <= index || !cameras[ index ] )
      return;

    cameras[ index ].backgroundColor = color;
    cameras[ index ].clearFlags      = CameraClearFlags.SolidColor;
  }

  ////////////////////////////////////////////////////////////////////////////////
  public static void DropCameraClearColor( RenderLayer layer )
  {
    int index = (int) layer;
    if( index < 0 || cameras.Length <= index || !cameras[ index ] )
      return;

    // Restores the Nothing clear flag; the background color stays as set.
    cameras[ index ].clearFlags = CameraClearFlags.Nothing;
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void SetXY( int x, int y )
  {
    // Pixels with y downward, hence -y; this replaces the previous world position.
    m_Renderer.transform.position = new Vector3( x, -y, 0 );
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void SetVisible( bool visible )
  {
    if( m_Visible == visible )
      return;

    m_Visible = visible;

    foreach( var mesh in m_Meshes )
      mesh.SetVisible( visible );
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void SetAlpha( float alpha )
  {
    // Clamped before comparing, so passing 1.5 when alpha is already 1 does nothing.
    alpha = Mathf.Clamp01( alpha );
    if( alpha == m_Alpha )
      return;

    m_Alpha = alpha;

    foreach( var mesh in m_Meshes )
      mesh.SetAlpha( alpha );
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void SetScale( float scale )
  {
    if( scale == m_Scale )
      return;

    m_Renderer.transform.localScale = new Vector3( scale, scale, 1 );
    m_Scale = scale;
    // Each batch is offset by half the screen's growth. Example: an 800x600 screen at scale 1.5
    // gives s = 0.25 and offsets 200 and 150, so batches move 200 right and 150 down; scale 1
    // gives no offset.
    float s = ( m_Scale - 1.0f ) * 0.5f;
    int width = Mathf.RoundToInt( cameraWidth * s );
    int height = Mathf.RoundToInt( cameraHeight * s );
    foreach( var mesh in m_Meshes )
      mesh.SetPosition( width, height );
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void SetMaterialProperty( string propertyName, Vector4 value )
  {
    // No effect before the first batch creates the shared material; afterwards the shared copy
    // lets batches created later inherit the value.
    if( m_SharedMaterial == null )
      return;

    m_SharedMaterial.SetVector( propertyName, value );
    foreach( var mesh in m_Meshes )
      mesh.SetMaterialVector( propertyName, value );
  }
   
  ////////////////////////////////////////////////////////////////////////////////
  public Quad CreateQuad( Texture texture, int order )
  {
    // Plain textures are not reference counted.
    return CreateQuad( texture, order, false );
  }
  ////////////////////////////////////////////////////////////////////////////////
  public Quad CreateQuad( ResourceTexture rtexture, int order )
  {
    // A null resource or texture gives null instead of a quad.
    if( !rtexture ) return null;

    Texture texture = rtexture.texture;
    if( !texture ) return null;

    // The flag matters only if a new batch is created; an existing batch for this texture keeps
    // its own flag.
    return CreateQuad( texture, order, true );
  }

  ////////////////////////////////////////////////////////////////////////////////
  private Quad CreateQuad( Texture texture, int order, bool isResoruceTexture )
  {
    if( texture == null )
      return null;

    int meshIndex      = 0;
    TextureBatch mesh  = null;
    
    // Batches are matched by texture identity; meshIndex ends as the matching batch's position in
    // m_Meshes.
    foreach( var m in m_Meshes )
    
    {
      if( m.GetTexture() == texture )
      {
        mesh = m;
        break;
      }
      meshIndex++;
    }

    if( mesh == null )
    {
      Shader shader = Shader.Find( m_Shader );
      // A missing shader gives null and creates no batch.
      if( !shader ) return null;
      
      if( !m_SharedMaterial )

        m_SharedMaterial = new Material( shader );
      
      mesh = new TextureBatch( texture, isResoruceTexture, m_SharedMaterial, m_Renderer );
      meshIndex = m_Meshes.Count;
      // A new batch copies the renderer's current visibility, alpha, scale offset and order so it
      // matches older batches.
      mesh.SetVisible( m_Visible );
      mesh.SetAlpha( m_Alpha );
      float s = ( m_Scale - 1.0f ) * 0.5f;
      mesh.SetPosition( Mathf.RoundToInt( cameraWidth * s ), Mathf.RoundToInt( cameraHeight * s ) );
      mesh.SetLayerOrder( m_Order );
      m_Meshes.Add( mesh );
    }

    int quadIndex;
    // The quad draws only after ManualUpdate rebuilds submeshes, since no triangles refer to its
    // vertices yet.
    Quad quad = mesh.AddQuad(out quadIndex);
    TextureBatch.QuadSortKey qd;
    qd.sortOrder = order;
    qd.quadIndex  = (ushort) quadIndex;
    qd.batchIndex = (ushort) meshIndex;
    m_Quads.Add( qd );

    m_QuadsChanged = true;
    return quad;
  }

  ////////////////////////////////////////////////////////////////////////////////
  public void ManualUpdate()
  {
    // Sorting and submesh building run only after new quads; rect, UV and visibility changes only
    // dirty the batches, and UploadMesh sends them.
    if( m_QuadsChanged )
    {
      PrepareMeshs();
      m_QuadsChanged = false;
    }

    foreach( var mesh in m_Meshes )
      mesh.UploadMesh();
  }

  ////////////////////////////////////////////////////////////////////////////////
  private int SortQuads( TextureBatch.QuadSortKey qd1, TextureBatch.QuadSortKey qd2 )
  {
    // Orders by sortOrder, then batch index, so quads sharing a texture at one order sit together
    // and form one submesh; equal keys compare as 0, and List.Sort does not keep their insertion
    // order.
    if( qd1.sortOrder == qd2.sortOrder )
    {
      if( qd1.batchIndex < qd2.batchIndex )
        return -1;
      else
      if( qd1.batchIndex > qd2.batchIndex )
        return 1;

      return 0;
    }

    if( qd1.sortOrder > qd2.sortOrder )
      return 1;

    return -1;
  }

  ////////////////////////////////////////////////////////////////////////////////
  private void PrepareMeshs()
  {
    // Every batch drops its submeshes, so all are rebuilt from the new sorted runs.
    foreach( var mesh in m_Meshes )
      mesh.ResetSubmeshes();
    m_SubMeshes.Clear();
    m_Quads.Sort( SortQuads );

    // usedMaterial starts at -1 so the first key always starts a run; count is 0 then, so no
    // submesh is built for it.
    int usedMaterial = -1;
    int first = 0;
    int count = 0;

    // Cuts a run wherever the batch changes; each run becomes a submesh with order m_Order plus
    // the number of runs before it. Example: keys (0,A), (0,B), (1,A) with m_Order 0 give A
    // submesh 0 order 0, B submesh 0 order 1 and A submesh 1 order 2, so A's later quads draw
    // after B's.
    for( int i = 0, quadCount = m_Quads.Count; i < quadCount; ++i )
      {
      if( m_Quads[ i ].batchIndex == usedMaterial )
      {
        count++;
        continue;
      }

      if( count > 0 )
      {
        int subMeshIndex = m_Meshes[ usedMaterial ].BuildSubmesh( m_Quads, first, count, m_Order + m_SubMeshes.Count );
        BatchRange smd;
        smd.batchIndex = (ushort) usedMaterial;
        smd.submeshIndex = (ushort) subMeshIndex;
        m_SubMeshes.Add( smd );
      }
      first = i;
      count = 1;
      usedMaterial = m_Quads[ i ].batchIndex;
    }
    // Emits the last run, which the loop never closes.
    if( count > 0 )
      {
      int subMeshIndex = m_Meshes[ usedMaterial ].BuildSubmesh( m_Quads, first, count,  m_Order + m_SubMeshes.Count );
      BatchRange smd;
      smd.batchIndex = (ushort) usedMaterial;
      smd.submeshIndex = (ushort) subMeshIndex;
      m_SubMeshes.Add( smd );
    }
  }

  /// <summary>
  /// Null textures are ignored; an unknown name starts at 0, so the first reference stores 1.
  /// </summary>
  private static void AddTextureRef( Texture t )
  {
    if( t == null )
      return;

    int stat;
    if( !ms_UsageStats.TryGetValue( t.name, out stat ) )
      stat = 0;

    stat++;
    ms_UsageStats[ t.name ] = stat;
  }
  
  /// <summary>
  /// Returns the count after decrementing; an unknown name is logged and reported as 0, and a count
  /// below zero is logged but still stored and returned.
  /// </summary>
  private static int ReleaseTextureRef( Texture t )
  {
    if( t == null )
      return 0;

    int stat;
    if( !ms_UsageStats.TryGetValue( t.name, out stat ) ) {
      DebugLog.LogError( StringTable.GetString423() + t.name + StringTable.GetString424() );
      return 0;
    }

    stat--; 
    ms_UsageStats[ t.name ] = stat;

    if( stat < 0 )
    {
      DebugLog.LogError( StringTable.GetString425() + t.name + StringTable.GetString426() + stat );
    }

    return stat;
  }

}
