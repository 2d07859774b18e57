// Stand-in for UnityEngine (Unity 4.x): AndroidJavaClass, a Java class reached through JNI
// (a plain object named by the class; see AndroidJavaObject).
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
