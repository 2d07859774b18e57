// Stand-in for UnityEngine (Unity 4.x): AndroidJavaObject, a Java object reached through JNI.
// There is no Java VM on this platform: calls do nothing and return the default value.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		protected string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return default(ReturnType);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return default(ReturnType);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return default(FieldType);
		}
	}
}
