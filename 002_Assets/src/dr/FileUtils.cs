/*
 * Static helpers for the platform storage folders and for writing a byte array to a file.
 */
using System;
using UnityEngine;
using System.IO;

namespace dr
{
	public class FileUtils
	{
		public static string documentFolder
		{
			get
			{
				RuntimePlatform platform = Application.platform;
				if ( platform == RuntimePlatform.IPhonePlayer )
				{
                	// On iPhone the documents folder is derived by replacing every "/Data" in the
                	// data path with "/Documents".
                	return Application.dataPath.Replace("/Data", "/Documents");
				}
				return Application.dataPath;
			}		
		}
		
		public static string tempFolder
		{
			get
			{
				return Application.temporaryCachePath;
			}
		}
		
		public static bool SaveFile( string fileName, byte[] bytes )
		{
			// An empty name or a null array fails without touching the disk.
			if ( String.IsNullOrEmpty( fileName ) || bytes == null )
			{
				return false;
			}
			
			try
			{
				// FileMode.Create overwrites any existing file of the same name.
				FileStream fs = new FileStream( fileName, FileMode.Create );
	        	fs.Write( bytes, 0, bytes.Length );
	        	fs.Close();
				return true;
			}
			catch ( Exception ex )
			{
				// Any I/O exception is reported through dri.App.Error and turned into a false
				// result, not rethrown.
				dri.App.Error( "unable to create file. error:" + ex.Message );
				return false;
			}
		}
	}
}
