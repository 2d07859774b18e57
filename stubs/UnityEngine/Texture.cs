// Stand-in for UnityEngine (Unity 4.x): Texture, the base of images: only its size is held (art is a blank
// placeholder). Resources JSON: {"asset":"Texture2D","width":64,"height":64}.
namespace UnityEngine
{
	public class Texture : Object
	{
		int m_width;
		int m_height;

		internal Texture()
		{
		}

		public int width { get { return m_width; } internal set { m_width = value; } }
		public int height { get { return m_height; } internal set { m_height = value; } }
	}
}
