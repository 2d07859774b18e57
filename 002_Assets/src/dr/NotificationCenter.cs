/*
 * Static notification hooks for init, per-frame update and pause; each body is empty.
 */
using UnityEngine;
using dri;

namespace dr
{
	public class NotificationCenter
	{
		public static void Init()
		{
		}
		
		public static void ManualUpdate()
		{
		}
		
		public static void OnPause( bool pause )
		{
           
		}
	}
}
