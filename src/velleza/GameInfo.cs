/*
 * Reads the app's label, version name, version code and package name from the Android package
 * manager through the running GameActivity.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Velleza;

namespace velleza
{
	public static class GameInfo
	{
		public static string Name
		{
			get{
				ApplicationInfo applicationInfo = GameActivity.I.ApplicationInfo;
				PackageManager packageManager = GameActivity.I.PackageManager;
				return applicationInfo.LoadLabel(packageManager);
			}
		}
		/// <summary>
		/// Each read queries PackageManager again and disposes the PackageInfo wrapper after
		/// copying the field, so nothing is cached.
		/// </summary>
		public static string Version
		{
			get
			{
                PackageManager packageManager = GameActivity.I.PackageManager;
                using (PackageInfo info = packageManager.GetPackageInfo(GameActivity.I.PackageName,PackageInfoFlags.MetaData))
				{
					return info.VersionName;
				}
			}
		}
		public static string Package
		{
			get{		
				return GameActivity.I.PackageName;
			}
		}
		public static int Build
		{
			get
			{
				PackageManager packageManager = GameActivity.I.PackageManager;
				using (PackageInfo info = packageManager.GetPackageInfo(GameActivity.I.PackageName,PackageInfoFlags.MetaData))
				{
					return info.VersionCode;
				}
			}
		}
	}
}
