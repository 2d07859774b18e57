// Stand-in for UnityEngine (Unity 4.x): AndroidJavaClass, a Java class reached through JNI
// (nothing on this platform; see AndroidJavaObject).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className)
		{
		}
	}
}
