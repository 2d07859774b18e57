// Stand-in for UnityEngine (Unity 4.x): Camera. Its settings are held (nothing is drawn); the screen/world
// conversions use a plain projection over the whole screen (Screen.width x Screen.height): perspective with
// fieldOfView (vertical), or orthographic with orthographicSize (half the view height); the camera looks along its
// transform's forward (+z), and a screen point's z is the distance in front of the camera.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		Color m_backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		CameraClearFlags m_clearFlags = CameraClearFlags.Skybox;
		int m_cullingMask = -1;
		float m_depth;
		DepthTextureMode m_depthTextureMode;
		float m_farClipPlane = 1000f;
		float m_fieldOfView = 60f;
		bool m_orthographic;
		float m_orthographicSize = 5f;
		TransparencySortMode m_transparencySortMode;
		bool m_useOcclusionCulling = true;

		internal Camera()
		{
		}

		public Color backgroundColor { get { return m_backgroundColor; } set { m_backgroundColor = value; } }
		public CameraClearFlags clearFlags { get { return m_clearFlags; } set { m_clearFlags = value; } }
		public int cullingMask { get { return m_cullingMask; } set { m_cullingMask = value; } }
		public float depth { get { return m_depth; } set { m_depth = value; } }
		public DepthTextureMode depthTextureMode { get { return m_depthTextureMode; } set { m_depthTextureMode = value; } }
		public float farClipPlane { get { return m_farClipPlane; } set { m_farClipPlane = value; } }
		internal float fieldOfView { get { return m_fieldOfView; } set { m_fieldOfView = value; } }
		public bool orthographic { get { return m_orthographic; } set { m_orthographic = value; } }
		public float orthographicSize { get { return m_orthographicSize; } set { m_orthographicSize = value; } }
		public TransparencySortMode transparencySortMode { get { return m_transparencySortMode; } set { m_transparencySortMode = value; } }
		public bool useOcclusionCulling { get { return m_useOcclusionCulling; } set { m_useOcclusionCulling = value; } }

		// half the view's height and width at distance z in front of the camera
		void HalfView(float z, out float halfWidth, out float halfHeight)
		{
			float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
			halfHeight = m_orthographic ? m_orthographicSize : z * (float)Math.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
			halfWidth = halfHeight * aspect;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float halfWidth, halfHeight;
			HalfView(local.z, out halfWidth, out halfHeight);
			float nx = halfWidth != 0f ? local.x / halfWidth : 0f;
			float ny = halfHeight != 0f ? local.y / halfHeight : 0f;
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			float halfWidth, halfHeight;
			HalfView(position.z, out halfWidth, out halfHeight);
			float nx = Screen.width > 0 ? position.x / Screen.width * 2f - 1f : 0f;
			float ny = Screen.height > 0 ? position.y / Screen.height * 2f - 1f : 0f;
			Vector3 local = new Vector3(nx * halfWidth, ny * halfHeight, position.z);
			return t.position + t.rotation * local;
		}
	}
}
