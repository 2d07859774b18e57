// Stand-in for UnityEngine (Unity 4.x): TextAsset, a text file loaded by Resources ({"asset":"TextAsset","text":...}).
using System;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal string m_text = "";

		internal TextAsset()
		{
		}

		public string text { get { return m_text; } }
	}
}
