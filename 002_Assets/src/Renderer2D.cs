/*
 * Draws 2D screen-space quads by batching them into one mesh per texture, rendered by one of four
 * shared orthographic GUI cameras. CreateQuad finds or creates the Quads batch for a texture,
 * appends four vertices to it, and records a QuadDesc with the draw order, batch index and quad
 * index. A returned Quad writes rectangles, UVs and visibility into its batch's CPU-side lists
 * through delegates and marks them pending. ManualUpdate must run each frame: it follows
 * screen-size changes, re-sorts descriptors into submeshes after quads were added, and lets every
 * batch upload pending data to one of two alternating meshes. Batches built from resource textures
 * are reference-counted by texture name and unloaded when the last one is destroyed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class Renderer2D
	{
	/// <summary>
	/// Shared by every renderer and built once by CreateCameras; entry i draws only the layer named
	/// "gui" + i, matching RenderLayer values 0 to 3.
	/// </summary>
	private static Camera[] m_cameras = null;

	/// <summary>
	/// Screen size in pixels, cached when the cameras are made and refreshed by ManualUpdate;
	/// Quads.SetQuadRect reads it to move top-left pixel coordinates into the camera's centered
	/// space.
	/// </summary>
	private static float m_width = 1.0f;
	private static float m_height = 1.0f;

	/// <summary>
	/// Live resource-texture batches per texture name, across all renderers; the key is the name,
	/// so two textures with one name share a count.
	/// </summary>
	private static Dictionary<string, int> m_textureReferences = new Dictionary<string, int>(64);

	/// <summary>
	/// Base material built from m_shader when the first batch is created; each batch copies it, so
	/// later changes reach batches only through SetMaterialProperty.
	/// </summary>
	private Material m_material;

	private int m_order;
	/// <summary>
	/// Set whenever a quad is added; the next ManualUpdate rebuilds all submeshes and clears it.
	/// </summary>
	private bool m_sort;

	/// <summary>
	/// One batch per distinct texture; positions in this list are stored in QuadDesc.quadsIndex, so
	/// batches are never reordered or removed one by one.
	/// </summary>
	private List<Quads> m_quads = new List<Quads>(4);
	/// <summary>
	/// One entry per created quad, kept until Destroy; sorted in place by SortAndBuildSubmeshes.
	/// </summary>
	private List<Quads.QuadDesc> m_quadDescs = new List<Quads.QuadDesc>(128);
	/// <summary>
	/// Rebuilt on each sort: one entry per run of same-batch quads, in draw order.
	/// </summary>
	private List<DrawPart> m_drawParts = new List<DrawPart>(64);

	private GameObject m_gameObject = new GameObject();
	private string m_shader = "Deathrun/gui";
	private bool m_visible = true;
	private float m_alpha = 1.0f;
	private float m_scale = 1.0f;

	public Renderer2D (string name, RenderLayer layer)
		{
		m_gameObject.name = "@renderer2d[" + name + "]";
		GameObject.DontDestroyOnLoad(m_gameObject);

		m_gameObject.layer = dr.Layers.gui((int)layer);

		CreateCameras();
		}
		
	public Renderer2D (string name, RenderLayer layer, string shader)
		{
		m_shader = shader;

		m_gameObject.name = "@renderer2d[" + name + "]";
		GameObject.DontDestroyOnLoad(m_gameObject);

		m_gameObject.layer = dr.Layers.gui((int)layer);

		CreateCameras();
		}

	/// <summary>
	/// Existing batches get the new order here; batches made later take m_order in
	/// CreateQuadInternal.
	/// </summary>
	public void SetOrder (int order)
		{
		m_order = order;
		foreach(Quads quads in m_quads)
			quads.SetOrder(m_order);
		}
		
	public void SetShader (string shader)
		{
		// Once a batch exists the shader is ignored, because m_material and every batch material
		// were already built from the old one.
		if(m_quads.Count > 0) 
			return;
		
		m_shader = shader;
		}

	/// <summary>
	/// Runs only on the first call. orthographicSize of half the screen height maps one world unit
	/// to one pixel; clear flag Nothing lets each layer draw over the ones below, and depths 10,
	/// 20, 30, 40 put higher layers on top.
	/// </summary>
	private static void CreateCameras ()
		{
		if(null != m_cameras)
			return;

		m_width = Screen.width;
		m_height = Screen.height;

		m_cameras = new Camera[4];

		GameObject root = new GameObject("@renderer2dCameras");
		GameObject.DontDestroyOnLoad(root);

		for(int i = 0; i < m_cameras.Length; i ++)
			{
			GameObject go = new GameObject("@camera" + i);
			int guiLayer = LayerMask.NameToLayer("gui" + i);
			go.layer = guiLayer;

			go.transform.parent = root.transform;
			
			Camera cam = go.AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = m_height / 2.0f;
			cam.depthTextureMode = DepthTextureMode.None;
			cam.clearFlags = CameraClearFlags.Nothing;
			cam.transparencySortMode = TransparencySortMode.Orthographic;
			cam.useOcclusionCulling = false;
			cam.cullingMask = 1 << guiLayer;
			cam.depth = 10 + i * 10;

			m_cameras[i] = cam;
			}
		}
		
	/// <summary>
	/// Each batch frees its meshes, materials and texture reference before the root object goes;
	/// m_gameObject is null afterwards, so the instance must not be used again.
	/// </summary>
	public void Destroy ()
		{
		foreach(Quads quads in m_quads)
			{
			quads.ManualDestroy();
			}
		m_quads.Clear();

		m_quadDescs.Clear();

		GameObject.Destroy(m_gameObject);
		m_gameObject = null;
		}
		
	/// <summary>
	/// Built from layer names rather than m_cameras, so it works before any camera exists.
	/// </summary>
	public static int GetGuiLayersMask ()
		{
		int mask = 0;

		for(int i = 0; i < 4; i ++)
			{
			int guiLayer = LayerMask.NameToLayer("gui" + i);
			mask |= 1 << guiLayer;
			}

		return mask;
		}
		
	/// <summary>
	/// Makes the cameras if needed and ignores out-of-range layers; SolidColor makes this camera
	/// clear the screen before drawing, hiding what lower layers drew.
	/// </summary>
	public static void SetCameraClearColor (RenderLayer layer, Color color)
		{
		CreateCameras();

		int layer_id = (int)layer;
		if(layer_id < 0 || m_cameras.Length <= layer_id)
			return;

		Camera c = m_cameras[layer_id];
		if(null == c)
			return;

		c.backgroundColor = color;
		c.clearFlags = CameraClearFlags.SolidColor;
		}
		
	/// <summary>
	/// Unlike SetCameraClearColor this does not create the cameras, so they must exist already.
	/// </summary>
	public static void DropCameraClearColor (RenderLayer layer)
		{
		int layer_id = (int)layer;
		if(layer_id < 0 || m_cameras.Length <= layer_id)
			return;

		UnityEngine.Camera c = m_cameras[layer_id];
		if(!c)
			return;

		c.clearFlags = CameraClearFlags.Nothing;
		}

	public void SetXY (int x, int y)
		{
		// y is negated because callers give pixels growing downward while Unity's y grows upward.
		m_gameObject.transform.position = new Vector3(x, -y, 0.0f);
		}
	
	public void SetVisible (bool visible)
		{
		if(m_visible == visible)
			return;

		m_visible = visible;
		foreach(Quads quads in m_quads)
			{
			quads.SetVisible(visible);
			}
		}
		
	public void SetAlpha (float alpha)
		{
		// Clamped to 0..1; an unchanged value skips touching the materials.
		alpha = Mathf.Clamp01(alpha);

		if(alpha == m_alpha)
			return;

		m_alpha = alpha;
		foreach(Quads quads in m_quads)
			{
			quads.SetAlpha(alpha);
			}
		}
	
	/// <summary>
	/// Example: scale 2 on a 1920x1080 screen gives calc_shift 0.5, so every batch is offset by 960
	/// right and 540 down from the renderer's position.
	/// </summary>
	public void SetScale (float scale)
		{
		if(scale == m_scale)
			return;
		
		m_gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);
		m_scale = scale;
		float calc_shift = (m_scale - 1.0f) * 0.5f;
		int xShift = Mathf.RoundToInt(m_width * calc_shift);
		int yShift = Mathf.RoundToInt(m_height * calc_shift);
		foreach(Quads quads in m_quads)
			{
			quads.SetXY(xShift, yShift);
			}
		}
	
	public void SetMaterialProperty (string propertyName, Vector4 value)
		{
		// Does nothing before the first batch creates m_material; afterwards the value goes to the
		// base material and every batch material.
		if(null == m_material)
			return;
		
		m_material.SetVector(propertyName, value);
		foreach(Quads quads in m_quads)
			{
			quads.SetMaterialProperty(propertyName, value);
			}
		}

	public Quad CreateQuad (Texture texture, int order)
		{
		return CreateQuadInternal(texture, order, false);
		}
	
	/// <summary>
	/// Returns null when the resource or its texture is missing; the batch it makes counts a
	/// reference on the texture.
	/// </summary>
	public Quad CreateQuad (dr.render.ResourceTexture rtexture, int order)
		{
		if(null == rtexture)
			return null;

		Texture texture = rtexture.texture;
		if(null == texture)
			return null;

		return CreateQuadInternal(texture, order, true);
		}
	
	/// <summary>
	/// A linear search by texture reference finds the batch; a new one copies the renderer's
	/// current visibility, alpha, scale shift and order so it matches the others. Returns null if
	/// the shader is not found. Indices are stored as ushort.
	/// </summary>
	private Quad CreateQuadInternal (Texture texture, int order, bool isResoruceTexture)
		{
		if(null == texture)
			return null;

		int quadsIndex = 0;
		Quads quads = null;
		foreach(Quads q in m_quads)
			{
			if(q.texture == texture) 
				{
				quads = q;
				break;
				}
			quadsIndex ++;
			}

		if(null == quads)
			{
			Shader shader = Shader.Find(m_shader);
			if(null == shader)
				return null;

			if(!m_material)
				{
				m_material = new Material(shader);
				}

			// Only the first quad of a texture makes its batch, so that call alone decides whether
			// the texture is reference-counted.
			quads = new Quads(texture, isResoruceTexture, m_material, m_gameObject);
			quadsIndex = m_quads.Count;
			quads.SetVisible(m_visible);
			quads.SetAlpha(m_alpha);
			float calc_shift = (m_scale - 1.0f) * 0.5f;
			quads.SetXY(Mathf.RoundToInt(m_width * calc_shift), Mathf.RoundToInt(m_height * calc_shift));
			quads.SetOrder(m_order);
			m_quads.Add(quads);
			}

		int quadIndex;
		Quad q1 = quads.AddQuad(out quadIndex);
		Quads.QuadDesc qd;
		qd.order = order;
		qd.quadIndex = (ushort)quadIndex;
		qd.quadsIndex = (ushort)quadsIndex;
		m_quadDescs.Add(qd);
		
		// The new quad has no triangles until the next ManualUpdate sorts and rebuilds submeshes.
		m_sort = true;

		return q1;
		}

	public void ManualUpdate ()
		{
		int new_width = Screen.width;
		int new_height = Screen.height;

		// Sizes below 640x480 are ignored. Only the cameras change; quads keep their old
		// pixel-to-camera conversion until their rect is set again.
		if(new_width >= 640 && new_height >= 480)
			{
			if(new_width != m_width || new_height != m_height)
				{
				m_width = new_width;
				m_height = new_height;

				foreach(Camera cam in m_cameras)
					cam.orthographicSize = m_height / 2.0f;
				}
			}
			
		if(m_sort) 
			{
			SortAndBuildSubmeshes();
			m_sort = false;
			}
			
		foreach(Quads quads in m_quads)
			{
			quads.Update();
			}
		}
		
	/// <summary>
	/// Sorts by order, then by batch index, so quads of one texture sharing an order sit together
	/// and form a single submesh.
	/// </summary>
	private int QuadDescComparer (Quads.QuadDesc qd1, Quads.QuadDesc qd2)
		{
		if(qd1.order == qd2.order)
			{
			if(qd1.quadsIndex < qd2.quadsIndex)
				return -1;
			else
			if(qd1.quadsIndex > qd2.quadsIndex)
				return 1;
			return 0;
			}
		return qd1.order < qd2.order ? -1 : 1;
		}

	/// <summary>
	/// Consecutive descriptors with the same batch index form one run and one submesh. Example:
	/// sorted (order 0, batch 0), (0, 1), (1, 0) gives batch 0 submesh 0 with order m_order+0,
	/// batch 1 submesh 0 with m_order+1, and batch 0 submesh 1 with m_order+2, so render queues
	/// rise in draw order.
	/// </summary>
	private void SortAndBuildSubmeshes ()
		{
		foreach(Quads quads in m_quads)
			{
			quads.ClearSubmeshes();
			}
			
		m_drawParts.Clear();
		
		m_quadDescs.Sort(QuadDescComparer);
		
		int lastQuadsIndex = -1;
		int startIndex = 0;
		int count = 0;
		for(int i = 0, iend = m_quadDescs.Count; i < iend; i ++)
			{
			Quads.QuadDesc qd = m_quadDescs[i];

			if(qd.quadsIndex == lastQuadsIndex) 
				{
				count ++;
				continue;
				}

			if(count > 0)
				{
				int submeshIndex = m_quads[lastQuadsIndex].AddSubmeshes(m_quadDescs, startIndex, count, m_order + m_drawParts.Count); 

				DrawPart dp;
				dp.quadsIndex = (ushort)lastQuadsIndex;
				dp.submeshIndex = (ushort)submeshIndex;
				m_drawParts.Add(dp);
				}
				
			startIndex = i;
			count = 1;
			lastQuadsIndex = qd.quadsIndex;
			}

		// Flushes the last run, which the loop leaves open.
		if(count > 0)
			{
			int submeshIndex = m_quads[lastQuadsIndex].AddSubmeshes(m_quadDescs, startIndex, count, m_order + m_drawParts.Count); 

			DrawPart dp;
			dp.quadsIndex = (ushort)lastQuadsIndex;
			dp.submeshIndex = (ushort)submeshIndex;
			m_drawParts.Add(dp);
			}
		}
		
	/// <summary>
	/// Invalid textures are ignored; a missing name starts at 0, so the first call stores 1.
	/// </summary>
	private static void AddTextureRef (Texture t)
		{
		if(!t)
			return;

		int current_count = 0;
		if(!m_textureReferences.TryGetValue(t.name, out current_count))
			current_count = 0;

		current_count ++;
		m_textureReferences[t.name] = current_count;
		}

	/// <summary>
	/// Logs and returns 0 for an unknown name, which ManualDestroy treats like the last release; a
	/// negative count is logged and still returned.
	/// </summary>
	private static int ReleaseTextureRef (Texture t)
		{
		if(!t)
			return 0;
			
		int current_count = 0;
		if(!m_textureReferences.TryGetValue(t.name, out current_count))
			{
			DR_LOG.Error("texture [" + t.name + "] has no references");
			return 0;
			}
		
		current_count --;
		m_textureReferences[t.name] = current_count;
		
		if(current_count < 0)
			DR_LOG.Error("invalid texture [" + t.name + "] ref count " + current_count);
		
		return current_count;
		}

	/// <summary>
	/// Each value indexes m_cameras and picks gui layer "gui" + value.
	/// </summary>
	public enum RenderLayer
		{
		Layer0 = 0,
		Layer1 = 1,
		Layer2 = 2,
		Layer3 = 3
		}

	/// <summary>
	/// Handle to one quad: its index inside its batch plus delegates bound to that batch. A rect
	/// set while hidden is only stored, and showing the quad again applies it.
	/// </summary>
	public class Quad
		{
		private Rect m_rect;

		private SetRect m_setRect;
		private SetUV_ m_setUV;
		private SetUV2 m_setUV2;
		private SetVisibility m_setVisibility;

		private int m_index;
		private bool m_visible = true;

		internal Quad (int index, SetRect setRect, SetUV_ setUV, SetUV2 setUV2, SetVisibility setVisibility)
			{
			m_index = index;

			m_setRect = setRect;
			m_setUV = setUV;
			m_setUV2 = setUV2;
			m_setVisibility = setVisibility;
			}

		public Rect rect
			{
			set { 
				m_rect = value;
				
				if(m_visible)
					m_setRect(m_index, m_rect); 
				}
			}
			
		/// <summary>
		/// Takes 0..1 coordinates with y measured from the top; SetQuadUV flips it.
		/// </summary>
		public Rect uv
			{
			set { m_setUV(m_index, value); }
			}

		public void SetUV (Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3)
			{
			m_setUV2(m_index, uv0, uv1, uv2, uv3);
			}
			
		public bool visible
			{
			set { 
				if(m_visible == value)
					return;
					
				m_visible = value;
				m_setVisibility(m_index, m_visible, m_rect);
				}
			}
			
		internal delegate void SetRect (int index, Rect rect);
		internal delegate void SetUV_ (int index, Rect uv);
		internal delegate void SetUV2 (int index, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3);
		internal delegate void SetVisibility (int index, bool visible, Rect rect);
		}
		
	private class Quads
		{
		/// <summary>
		/// Each step of renderer order moves the render queue by 1000, so up to 1000 submesh orders
		/// per step stay apart.
		/// </summary>
		private const int ORDER_MULTIPLIER = 1000;
		
		//
		// we must update meshes per property at different times!
		//
		private int m_setVertices = 0;
		/// <summary>
		/// Pending counters are set to the mesh count (2) so both alternating meshes get new data;
		/// Update lowers them by one per upload.
		/// </summary>
		private int m_setUV = 0;
		private int m_setTriangles = 0;
	
		internal struct QuadDesc
			{
			public int order;
			public ushort quadsIndex;
			public ushort quadIndex;
			}

		private GameObject m_gameObject;
		private MeshFilter m_meshFilter;
		private MeshRenderer m_renderer;

		//
		// Unity 5.4.1f1: I don't know why can't show well with only one mesh
		//
		private Mesh[] m_meshes = new Mesh[2];

		private Texture m_texture;
		/// <summary>
		/// Index of the mesh last uploaded; Update moves it forward before each upload.
		/// </summary>
		private int m_meshIndex = 0;

		private List<Quad> m_quads = new List<Quad>(64);
		private List<UnityEngine.Vector3> m_vertices = new List<UnityEngine.Vector3>(256);
		private List<Vector2> m_uv = new List<Vector2>(256);

		private List<List<int>> m_submeshTriangles = new List<List<int>>(4);
		private List<int> m_submeshOrders = new List<int>(4);
		private List<Material> m_materials = new List<Material>();
		private int m_renderQueue;

		private int m_order;
		private bool m_isResourceTexture;

		private float xShift = 0.0f;
		private float yShift = 0.0f;
		private float m_z = 0.5f;
		private float m_alpha = 1.0f;

		internal Quads (Texture texture, bool resourceTexture, Material mat, GameObject root)
			{
			if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
				// +.5 puts things where they belong on Windows
				xShift += 0.5f;
				yShift += 0.5f;			
				}
				
			m_gameObject = new GameObject(texture.name);
			m_gameObject.transform.parent = root.transform;
			m_gameObject.transform.localScale = Vector3.one;
			m_gameObject.layer = root.layer;

			m_meshFilter = m_gameObject.AddComponent<MeshFilter>(); 
			// Slot 0 is the filter's own mesh instance, slot 1 a fresh mesh.
			m_meshes[0] = m_meshFilter.mesh;
			m_meshes[1] = new Mesh();

			m_renderer = m_gameObject.AddComponent<MeshRenderer>();
			Material m1 = new Material(mat);
			m1.mainTexture = texture;
			// Base render queue from the shader, kept so SetOrder and Update can add offsets to
			// it.
			m_renderQueue = m1.renderQueue;
			m_materials.Add(m1);

			m_texture = texture;
			m_isResourceTexture = resourceTexture;
			if(resourceTexture)
				AddTextureRef(m_texture);
			}
			
		internal Texture texture
			{
			get {
				return m_texture;
				}
			}
			
		/// <summary>
		/// After freeing meshes, object and materials, a resource texture is unloaded once its
		/// count reaches 0.
		/// </summary>
		internal void ManualDestroy ()
			{
			foreach(Mesh m in m_meshes)
				{
				GameObject.Destroy(m);
				}

			GameObject.Destroy(m_gameObject);
			
			foreach(Material m in m_materials)
				{
				if(!m) continue;
				
				GameObject.Destroy(m);
				}
			m_materials.Clear();
			
			if(m_isResourceTexture)
				{
				int rc = ReleaseTextureRef(m_texture);
				if(rc == 0)
					dr.render.ResourceTextureManager.Unload(m_texture);
				}
			}

		internal void SetOrder (int order)
			{
			m_order = order;

			// Materials for new submeshes appear only in Update, so both lists may differ in
			// length here.
			int count = Mathf.Min(m_submeshOrders.Count, m_materials.Count);
			
			for(int i = 0; i < count; i ++)
				{
				m_materials[i].renderQueue = m_renderQueue + m_order * ORDER_MULTIPLIER + m_submeshOrders[i];
				}
			}
		
		internal Quad AddQuad (out int quadIndex)
			{
			// The quad's index is its position in m_quads; its four vertices and UVs start at
			// zero, so it draws nothing until a rect is set.
			Quad q = new Quad(m_quads.Count, SetQuadRect, SetQuadUV, SetQuadUV2, SetQuadVisibility);
			m_quads.Add(q);
			
			m_vertices.AddRange(new UnityEngine.Vector3[4]);
			m_uv.AddRange(new Vector2[4]);
			
			quadIndex = m_quads.Count - 1;
			
			return q;
			}
		
		internal void SetXY (int x, int y)
			{
			m_gameObject.transform.position = m_gameObject.transform.parent.position + new Vector3(x, -y, 0.0f);
			}
			
		internal void SetVisible (bool visible)
			{
			if(m_renderer)
				m_renderer.enabled = visible;
			}

		internal void SetAlpha (float alpha)
			{
			if(m_alpha == alpha)
				return;
				
			m_alpha = alpha;
			foreach(Material m in m_materials)
				m.SetFloat("_Alpha", alpha);
			}
			
		/// <summary>
		/// Example: on 1920x1080 without shift, rect (0, 0, 100, 50) gives x -960 and y 540, so
		/// corners at (-960,540), (-860,540), (-860,490), (-960,490).
		/// </summary>
		internal void SetQuadRect(int index, Rect r)
			{
			if(index < 0 || index >= m_quads.Count)
				return;
				
			int vertexIndex = index * 4;

			r.x -= Renderer2D.m_width * 0.5f + xShift;
			r.y = Renderer2D.m_height * 0.5f + yShift - r.y;
			
			 // up left
			m_vertices[vertexIndex] = new Vector3(r.x, r.y, m_z);

			 // up right
			m_vertices[vertexIndex + 1] = new Vector3(r.x + r.width, r.y, m_z);

			 // down right
			m_vertices[vertexIndex + 2] = new Vector3(r.x + r.width, r.y - r.height, m_z);

			 // down left
			m_vertices[vertexIndex + 3] = new Vector3(r.x, r.y - r.height, m_z);
			
			m_setVertices = m_meshes.Length;
			}
			
		public void SetQuadUV (int index, Rect uv)
			{
			if(index < 0 || index >= m_quads.Count)
				return;
				
			int uvIndex = index * 4;
			
			// Example: uv (0, 0, 0.5, 0.25) gives y 1 and corners (0,1), (0.5,1), (0.5,0.75),
			// (0,0.75).
			uv.y = 1.0f - uv.y;
			
			m_uv[uvIndex] = new Vector2(uv.x, uv.y);
			m_uv[uvIndex + 1] = new Vector2(uv.x + uv.width, uv.y);
			m_uv[uvIndex + 2] = new Vector2(uv.x + uv.width, uv.y - uv.height);
			m_uv[uvIndex + 3] = new Vector2(uv.x, uv.y - uv.height);
			
			m_setUV = m_meshes.Length;
			}
			
		/// <summary>
		/// Each corner is flipped on its own; the order matches the vertex order up-left, up-right,
		/// down-right, down-left.
		/// </summary>
		internal void SetQuadUV2 (int index, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3)
			{
			if(index < 0 || index >= m_quads.Count)
				return;
				
			int uvIndex = index * 4;
			
			m_uv[uvIndex] = new Vector2(uv0.x, 1.0f - uv0.y);
			m_uv[uvIndex + 1] = new Vector2(uv1.x, 1.0f - uv1.y);
			m_uv[uvIndex + 2] = new Vector2(uv2.x, 1.0f - uv2.y);
			m_uv[uvIndex + 3] = new Vector2(uv3.x, 1.0f - uv3.y);
			
			m_setUV = m_meshes.Length;
			}

		internal void SetQuadVisibility (int index, bool visible, Rect rect)
			{
			if(index < 0 || index >= m_quads.Count)
				return;

			// Hiding keeps the triangles and moves all four corners to x -10000, off the screen;
			// showing rebuilds corners from the rect held by the Quad.
			if(!visible) 
				{
				int vertexIndex = index * 4;
				
				// up left
				Vector3 v = m_vertices[vertexIndex];
				v.x = -10000.0f;
				m_vertices[vertexIndex] = v;

				 // up right
				v = m_vertices[vertexIndex + 1];
				v.x = -10000.0f;
				m_vertices[vertexIndex + 1] = v;

				 // down right
				v = m_vertices[vertexIndex + 2];
				v.x = -10000.0f;
				m_vertices[vertexIndex + 2] = v;

				 // down left
				v = m_vertices[vertexIndex + 3];
				v.x = -10000.0f;
				m_vertices[vertexIndex + 3] = v;
				
				m_setVertices = m_meshes.Length;
				}
			else
				SetQuadRect(index, rect);
			}

		internal void SetMaterialProperty (string propertyName, Vector4 value)
			{
			foreach(Material m in m_materials)
				m.SetVector(propertyName, value);
			}

		/// <summary>
		/// Each upload goes to the other mesh. Triangle or UV changes rebuild the whole mesh and
		/// create any missing per-submesh materials from the first; vertex-only changes upload
		/// positions and bounds. Without a renderer it returns before lowering the counters.
		/// </summary>
		internal void Update ()
			{
			if(m_setVertices <= 0 && m_setUV <= 0 && m_setTriangles <= 0)
				return;
				
			m_meshIndex ++;
			if(m_meshIndex >= m_meshes.Length)
				m_meshIndex = 0;

			Mesh mesh = m_meshes[m_meshIndex];

			if(m_setTriangles > 0 || m_setUV > 0)
				{
				mesh.Clear(false);
				mesh.vertices = m_vertices.ToArray();
				mesh.uv = m_uv.ToArray();
				mesh.subMeshCount = m_submeshTriangles.Count;
				
				for(int i = 0; i < m_submeshTriangles.Count; i ++)
					{
					List<int> tris = m_submeshTriangles[i];
					mesh.SetTriangles(tris.ToArray(), i);

					// Materials only grow: a copy of the first takes this texture and the current
					// alpha.
					if(m_materials.Count <= i)
						{
						Material m = new Material(m_materials[0]);
						m.mainTexture = m_texture;
						m.SetFloat("_Alpha", m_alpha);
						m_materials.Add(m);
						}
					m_materials[i].renderQueue = m_renderQueue + m_order * ORDER_MULTIPLIER + m_submeshOrders[i];
					}

				if(m_renderer == null)
					return;

				m_renderer.materials = m_materials.ToArray();
				
				m_meshFilter.mesh = mesh;

				m_setTriangles --;
				m_setVertices --;
				m_setUV --;
				}
			else
				{
				mesh.vertices = m_vertices.ToArray();
				mesh.RecalculateBounds();
				m_meshFilter.mesh = mesh;
			
				m_setVertices --;
				}
			}
			
		/// <summary>
		/// Leaves the batch with no triangles until AddSubmeshes refills it in the same sort.
		/// </summary>
		internal void ClearSubmeshes ()
			{
			m_submeshTriangles.Clear();
			m_submeshOrders.Clear();
			
			m_setTriangles = m_meshes.Length;
			}
			
		/// <summary>
		/// Two triangles per quad, (0,1,2) and (0,2,3), clockwise as seen by the camera; returns
		/// the new submesh index and keeps its order for the render queue.
		/// </summary>
		internal int AddSubmeshes (List<QuadDesc> quads, int startIndex, int count, int order)
			{
			List<int> triangles = new List<int>(count * 2 * 3);

			for(int i = 0; i < count; i ++)
				{
				QuadDesc qd = quads[i + startIndex];

				int vid = qd.quadIndex * 4;

				triangles.Add(vid);
				triangles.Add(vid + 1);
				triangles.Add(vid + 2);

				triangles.Add(vid);
				triangles.Add(vid + 2);
				triangles.Add(vid + 3);
				}

			m_submeshTriangles.Add(triangles);

			m_submeshOrders.Add(order);

			return m_submeshTriangles.Count - 1;
			}
		}

	/// <summary>
	/// Batch index and submesh index of one run.
	/// </summary>
	private struct DrawPart
		{
		public ushort quadsIndex;
		public ushort submeshIndex;
		}
	}

namespace dr
	{
	namespace ui
		{
		/// <summary>
		/// Component holding an image's size, resource texture and UV rectangle as plain fields.
		/// </summary>
		public class Style_Image : MonoBehaviour 
			{
			public int _Width = 0;
			public int _Height = 0;
			public dr.render.ResourceTexture _Texture = null;
			public Rect _UV;
			}
			
		/// <summary>
		/// Component holding a resource texture and one UV rectangle as plain fields.
		/// </summary>
		public class Style_Number : MonoBehaviour 
			{
			public dr.render.ResourceTexture _Texture;
			public Rect _UV0;
			}
		}
	}
