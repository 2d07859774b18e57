// Stand-in for UnityEngine (Unity 4.x): MeshRenderer, draws the mesh of the object's MeshFilter (nothing is drawn).
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
		internal override Mesh DrawnMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}
	}
}
