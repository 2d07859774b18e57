/*
 * Adjusts each material once, remembered by instance ID, for its _RimColor and _SpecHigh colors.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dr
{
	public class MaterialManager
	{
		static Dictionary<int, bool> m_initializedMaterials = new Dictionary<int, bool>();
		
		public static void InitializeMaterial(Material mat)
		{
			if (!mat) return;
			int instance = mat.GetInstanceID();
			// The ID is recorded even when neither color exists, so the material is not checked
			// again.
			if (m_initializedMaterials.ContainsKey(instance)) return;
			MultipleColorA( "_RimColor", 10.0f, mat);
			MultipleColorA( "_SpecHigh", 10.0f, mat);
			m_initializedMaterials.Add(instance, true); 
		}
		
		static void MultipleColorA(string colorName, float v, Material mat)
		{
			string colorNameAlpha = '_' + colorName;
			if (!mat.HasProperty(colorName)) return;
			if (!mat.HasProperty(colorNameAlpha)) return;
			dr.Log.LogMessage("set material color " + colorName + ". material " + mat.name);
            
			Color value = mat.GetColor(colorName);
			// RGB is scaled by alpha times v and written to the underscore-prefixed property;
			// (0.5, 0.2, 0.1, 0.4) with v 10 becomes (2, 0.8, 0.4, 0.4).
			value.r *= value.a * v;
			value.g *= value.a * v;
			value.b *= value.a * v;
			mat.SetColor(colorNameAlpha, value);
		}
	}
}
