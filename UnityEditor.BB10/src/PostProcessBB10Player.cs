/*
 * Post-processes a BlackBerry player build. PostProcess copies runtime data, streaming assets,
 * plugins and the player binary into the staging area, then writes a bar-descriptor.xml manifest.
 * BB10Utilities then packages the result, signs it for release builds, and can install and launch
 * it on a device. parseVersion must succeed before the manifest is written, because its two-part
 * result fills the versionNumber and buildId elements. InstallDefaultImages runs before the image
 * files are checked, so its copies decide which image names CreateManifest receives. A failed
 * check or a cancelled progress bar ends the build early.
 */
using UnityEngine;
using UnityEditor;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using System.Security;


namespace UnityEditor.BB10
{
	/// <summary>
	/// Holds only static build steps: PostProcess is the entry point, and the private helpers are
	/// called from it in sequence.
	/// </summary>
	class PostProcessBB10Player
	{
		internal const String BB10Plugins = "Assets/Plugins/BlackBerry";
		
		/// <summary>
		/// Limits used by the bundle id check and parseVersion: at most 4 dot-separated integers,
		/// the first three up to 999, and every token, including the fourth (build id), up to
		/// 65535.
		/// </summary>
		private const int MAX_PACKAGE_ID_LENGTH = 50;
		private const int MAX_VERSION_REV       = 4;
		private const int MAX_VERSION_VAL       = 999;
		private const int MAX_BUILD_ID_VAL      = 65535;
		
		private const String VERSION_LENGTH_ERROR = "The version id can only have a maximum of 4 delineated integers, such as: 12.3.45.6";
		private const String VERSION_OUT_OF_BOUNDS = "The first three version values must be within the range of 0-999";
		private const String BUILD_ID_OUT_OF_BOUNDS = "The fourth version value is the build id, it must be an integer less than 65535";
		
		static internal void PostProcess(BuildTarget target, string stagingAreaData, string stagingArea, string stagingAreaDataManaged, string playerPackage, string installPath, string companyName, string productName, BuildOptions options)
		{
			// Auto run adds two progress steps, installing and launching, so the bar is split into
			// 5 steps instead of 3. For example, a release build without auto run shows 1/3, 2/3
			// and 3/3 for staging, packaging and signing, while a debug build skips signing and
			// stops at 2/3.
			bool shouldInstall     = (options & BuildOptions.AutoRunPlayer) != 0;
			float currentProgress  = 0.0f;
			float totalProgress    = ( shouldInstall  ? 5 : 3 );
			
			String deviceAddress   = "";
			String devicePassword  = "";
			if(shouldInstall)
			{
				deviceAddress 	= PlayerSettings.BlackBerry.deviceAddress;
				devicePassword 	= PlayerSettings.BlackBerry.devicePassword;
				
				if(deviceAddress.Equals("127.0.0.1"))
				{
					EditorUtility.DisplayDialog("Error", EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCannotUploadLocalhostError").text, "Ok");
					return;
				}
				
				// Only checks that the address contains four dot-separated digit groups; the
				// values themselves are not range-checked.
				if(!Regex.IsMatch(deviceAddress, @"(\d+\.){3}\d+"))
				{
					EditorUtility.DisplayDialog("Error", EditorGUIUtility.TextContent("PlayerSettings.BlackBerryInvalidIPAddressError").text, "Ok");
					return;
				}
				
				if(String.IsNullOrEmpty(devicePassword))
				{
					EditorUtility.DisplayDialog("Error", EditorGUIUtility.TextContent("PlayerSettings.BlackBerryDevicePWError").text, "Ok");
					return;
				}
			}
			
			if (EditorUtility.DisplayCancelableProgressBar("Creating staging area", EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCreateStagingArea").text, (currentProgress += 1.0f) / totalProgress))
				return;
			
			// Creates Managed/mono/2.0 first, so that machine.config can be copied into it a few
			// lines below.
			Directory.CreateDirectory(Path.Combine(stagingAreaData, "Managed/mono/2.0"));
			
			FileUtil.CopyFileOrDirectory(playerPackage + "/Data/unity default resources", stagingAreaData + "/unity default resources");
			FileUtil.CopyFileOrDirectory(Path.Combine(playerPackage, "Data/Mono/etc/mono/2.0/machine.config"), Path.Combine(stagingAreaData, "Managed/mono/2.0/machine.config"));
			FileUtil.CopyFileOrDirectory(playerPackage + "/ivy.xml", stagingAreaData + "/ivy.xml");
			
			if(Directory.Exists("Assets/StreamingAssets"))
			{
				// Streaming assets are placed under Raw inside the data folder.
				FileUtil.CopyDirectoryRecursive("Assets/StreamingAssets", Path.Combine(stagingAreaData, "Raw"), true, true);
			}
			
			String manifestFile = Path.Combine(stagingArea, "bar-descriptor.xml");
			
			// This check comes after the data copy but before images are installed, so an overlong
			// identifier stops the build partway through staging.
			String bundleId = PlayerSettings.bundleIdentifier;
			if(bundleId.Length > MAX_PACKAGE_ID_LENGTH)
			{
				UnityEngine.Debug.LogError("The bundle identifier is too long (maximum 50 characters) please shorten it");
				return;
			}
			
			// A null result means parseVersion has already logged the reason, so the build just
			// stops here.
			String[] parsedVersion = parseVersion(PlayerSettings.bundleVersion);
			if(parsedVersion == null) return;
			
			// Must run before the File.Exists checks below, because it may copy the stock splash
			// screens and icon into the staging area.
			InstallDefaultImages(stagingArea, Path.Combine(playerPackage, "assets"));
			
			bool hasLandscapeSplash = File.Exists(Path.Combine(stagingArea, "app_splash_landscape.png"));
			bool hasPortraitSplash	= File.Exists(Path.Combine(stagingArea, "app_splash_portrait.png"));
			bool hasSquareSplash	= File.Exists(Path.Combine(stagingArea, "app_splash_square.png"));
			bool hasIcon			= File.Exists(Path.Combine(stagingArea, "app_icon.png"));
			
			// An image name is passed only if its file exists; an empty name makes CreateManifest
			// leave that splash image out.
			if(!CreateManifest(manifestFile, bundleId, 
						PlayerSettings.productName, PlayerSettings.companyName, 
						hasIcon 		 ? "app_icon.png" 			: String.Empty, 
						hasSquareSplash  ? "app_splash_square.png" 	: String.Empty, 
						hasLandscapeSplash ? "app_splash_landscape.png" : String.Empty,
						hasPortraitSplash  ? "app_splash_portrait.png" 	: String.Empty, 
						parsedVersion, options)) {
				UnityEngine.Debug.LogError(EditorGUIUtility.TextContent("PlayerSettings.BlackBerryManifestCreateError").text + " " + manifestFile);
				return;
			}
			
			String libDir = Path.Combine(stagingArea, "lib");
			Directory.CreateDirectory(libDir);
			// copy over the plugins
			foreach(PluginImporter plugin in PluginImporter.GetImporters(target))
			{
				// Plugins are flattened into lib by file name, so two plugins with the same name
				// in different folders target the same destination path.
				String fileName = Path.GetFileName(plugin.assetPath);
				FileUtil.UnityFileCopy(plugin.assetPath, Path.Combine(libDir, fileName));
			}
			
			{
				// Development builds take the binary from the BlackBerryDevelopmentPlayer folder.
				// Both variants are copied to Release/BlackBerryPlayer, the filename the manifest
				// points at.
				string executableType = ((options & BuildOptions.Development) == 0) ? "BlackBerryPlayer" : "BlackBerryDevelopmentPlayer";
				
				Directory.CreateDirectory(Path.Combine(stagingArea, "Release"));
				// copy over the binary
				FileUtil.CopyFileOrDirectory(FileUtil.CombinePaths(playerPackage, executableType, "BlackBerryPlayer"), FileUtil.CombinePaths(stagingArea, "Release", "BlackBerryPlayer"));

				// copy over unity native library
                FileUtil.CopyFileOrDirectory(FileUtil.CombinePaths(playerPackage, "libBB10Export.so"), FileUtil.CombinePaths(stagingArea, "lib", "libBB10Export.so"));

				// installPath is split so the package is built under its file name in the staging
				// area and then copied to the chosen folder. For example, "/out/Game.bar" gives
				// binaryPath "Game.bar" and path "/out".
				var binaryPath= FileUtil.UnityGetFileName(installPath);
				var path      = FileUtil.UnityGetDirectoryName(installPath);
				
				// debug packages will stay unsigned, release packages will be signed
				bool isDebug = (EditorUserBuildSettings.blackberryBuildType == BlackBerryBuildType.Debug);
				
				if(EditorUtility.DisplayCancelableProgressBar("Packaging", EditorGUIUtility.TextContent("PlayerSettings.BlackBerryCreateApplicationPackage").text, (currentProgress += 1.0f) / totalProgress))
					return;
				if(BB10Utilities.CreateBarPackage(binaryPath, hasIcon, isDebug, hasSquareSplash, hasLandscapeSplash, hasPortraitSplash, stagingArea))
				{
					// Signing, install and launch all use this copy in the output folder, not the
					// staging copy.
					FileUtil.UnityFileCopy(Path.Combine(stagingArea, binaryPath), Path.Combine(path, binaryPath), true);
					
					if(!isDebug)
					{
						if(EditorUtility.DisplayCancelableProgressBar("Signing", EditorGUIUtility.TextContent("PlayerSettings.BlackBerrySigningApplication").text, (currentProgress += 1.0f) / totalProgress))
							return;
						// BB10Utilities.IsSystemLegacyRegistered chooses the signing route. A
						// failed signing stops the build before any install.
						if(BB10Utilities.IsSystemLegacyRegistered())
						{
							if(!BB10Utilities.LegacySignBarPackage(binaryPath, path))
								return;
						}
						else
						{
							if(!BB10Utilities.SignBarPackage(binaryPath, path))
								return;
						}
					}
					
					if(shouldInstall)
					{
						if(EditorUtility.DisplayCancelableProgressBar("Installing", EditorGUIUtility.TextContent("PlayerSettings.BlackBerryInstallingApplication").text, (currentProgress += 1.0f) / totalProgress))
							return;
						// Launch runs only when installation reports success.
						if(BB10Utilities.InstallBarPackage(binaryPath, path))
						{
							if(EditorUtility.DisplayCancelableProgressBar("Launching", EditorGUIUtility.TextContent("PlayerSettings.BlackBerryLaunchingApplication").text, (currentProgress += 1.0f) / totalProgress))
								return;
							BB10Utilities.LaunchBarPackage(binaryPath, path);
						}
					}
				}
			}
		}

		private static string[] parseVersion(string version)
		{
			// "-1" in the second slot is the marker CreateManifest checks before it writes a
			// buildId element.
			string[] version_buildId = new []{ "-1", "-1" };
			
			string[] tokens = version.Split('.');
			
			if(tokens.Length > MAX_VERSION_REV)
			{
				UnityEngine.Debug.LogError(VERSION_LENGTH_ERROR);
				return null;
			}
			
			for(int i = 0; i < tokens.Length; i++)
			{
				int tokenValue = -1;
				// A non-numeric or empty token, as in "1..2" or an empty version, fails here and
				// is reported with the length message.
				if(int.TryParse(tokens[i], out tokenValue))
				{
					// Index 3 is excluded here, so only the build id may go above 999, up to the
					// 65535 check below.
					if(i < (MAX_VERSION_REV - 1) && (tokenValue > MAX_VERSION_VAL) )
					{
						UnityEngine.Debug.LogError(VERSION_OUT_OF_BOUNDS);
						return null;
					}
					
					if(tokenValue > MAX_BUILD_ID_VAL)
					{
						UnityEngine.Debug.LogError(BUILD_ID_OUT_OF_BOUNDS);
						return null;
					}
				}
				else
				{
					UnityEngine.Debug.LogError(VERSION_LENGTH_ERROR);
					return null;
				}
			}
			
			if(tokens.Length < MAX_VERSION_REV)
			{
				version_buildId[0] = version;
			}
			else
			{
				int lastVersionIndex = version.LastIndexOf(".");
				version_buildId[0] = version.Substring(0, lastVersionIndex);
				version_buildId[1] = tokens[3];
			}
			
			return version_buildId;
		}
		
		/// <summary>
		/// Writes bar-descriptor.xml from scratch, replacing any existing file. Author, orientation
		/// and permissions come from PlayerSettings. Author, name and publisher are XML-escaped;
		/// the id, version and image names are written as given.
		/// </summary>
		private static bool CreateManifest(string manifestPath, String packageName,
											String appName, String publisherName, 
											String iconName, String splashSquare, 
											String splashLandscape, String splashPortrait,
											string[] version_buildId, 
											BuildOptions options)
		{
			//create and open the file to write
			TextWriter tw = new StreamWriter(manifestPath);
			
			tw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			tw.WriteLine("<qnx xmlns=\"http://www.BB10.com/schemas/application/1.0\">");
			
			// Adds the packaged lib folder, where the plugins and libBB10Export.so were copied, to
			// the library search path.
			tw.WriteLine("\t<env var=\"LD_LIBRARY_PATH\" value=\"$LD_LIBRARY_PATH:app/native/lib\"/>");
			
			tw.WriteLine("\t<author>" + SecurityElement.Escape(PlayerSettings.BlackBerry.tokenAuthor) + "</author>");
			tw.WriteLine("\t<authorId>" + PlayerSettings.BlackBerry.tokenAuthorId + "</authorId>");
			tw.WriteLine("\t<id>" + packageName + "</id>");
			tw.WriteLine("\t<filename>Release/BlackBerryPlayer</filename>");
			tw.WriteLine("\t<name>" + SecurityElement.Escape(appName) + "</name>");
			tw.WriteLine("\t<description>Powered by Unity3D</description>");
			tw.WriteLine("\t<publisher>" + SecurityElement.Escape(publisherName) + "</publisher>");
			tw.WriteLine("\t<versionNumber>" + version_buildId[0] + "</versionNumber>");
			
			if(!version_buildId[1].Equals("-1"))
			{
				tw.WriteLine("\t<buildId>" + version_buildId[1] + "</buildId>");
			}
			
			tw.WriteLine("\t<icon>");
			// iconName is empty when app_icon.png is missing, which leaves an empty image element.
			tw.WriteLine("\t\t<image>" + iconName + "</image>");
			tw.WriteLine("\t</icon>");
			
			tw.WriteLine("\t<splashScreens>");
			
			if(!String.IsNullOrEmpty(splashSquare))
			{
				tw.WriteLine("\t\t<image>" + splashSquare + "</image>");
			}
			
			if(!String.IsNullOrEmpty(splashLandscape))
			{
				tw.WriteLine("\t\t<image>" + splashLandscape + "</image>");
			}
			
			if(!String.IsNullOrEmpty(splashPortrait))
			{
				tw.WriteLine("\t\t<image>" + splashPortrait + "</image>");
			}
			
			tw.WriteLine("\t</splashScreens>");
			
			tw.WriteLine("\t<initialWindow>");

			// Under auto rotation, allowing at least one portrait and one landscape direction
			// turns on auto orientation with no fixed aspect ratio. Allowing portrait only fixes
			// portrait, and any other combination, including none allowed, falls through to
			// landscape.
			if(PlayerSettings.defaultInterfaceOrientation == UIOrientation.AutoRotation)
			{
				if( (PlayerSettings.allowedAutorotateToPortrait || PlayerSettings.allowedAutorotateToPortraitUpsideDown) &&
					(PlayerSettings.allowedAutorotateToLandscapeLeft || PlayerSettings.allowedAutorotateToLandscapeRight) )
				{
					tw.WriteLine("\t\t<autoOrients>true</autoOrients>");
				}
				else if( (PlayerSettings.allowedAutorotateToPortrait || PlayerSettings.allowedAutorotateToPortraitUpsideDown) )
				{
					tw.WriteLine("\t\t<aspectRatio>portrait</aspectRatio>");
					tw.WriteLine("\t\t<autoOrients>false</autoOrients>");
				}
				else
				{
					tw.WriteLine("\t\t<aspectRatio>landscape</aspectRatio>");
					tw.WriteLine("\t\t<autoOrients>false</autoOrients>");
				}
			}
			else
			{
				tw.WriteLine("\t\t<autoOrients>false</autoOrients>");
				// Any orientation other than the four listed writes no aspectRatio.
				switch(PlayerSettings.defaultInterfaceOrientation)
				{
					case UIOrientation.Portrait:
					case UIOrientation.PortraitUpsideDown:
						tw.WriteLine("\t\t<aspectRatio>portrait</aspectRatio>");
						break;
					case UIOrientation.LandscapeLeft:
					case UIOrientation.LandscapeRight:
						tw.WriteLine("\t\t<aspectRatio>landscape</aspectRatio>");
						break;
				}
			}
			
			tw.WriteLine("\t\t<systemChrome>none</systemChrome>");
			tw.WriteLine("\t\t<transparent>false</transparent>");
			tw.WriteLine("\t</initialWindow>");
			
			tw.WriteLine("\t<category>core.games</category>");
			
			tw.WriteLine("\t<permission>play_audio</permission>");
			tw.WriteLine("\t<permission>access_internet</permission>");
			if(PlayerSettings.BlackBerry.HasSharedPermissions())
				tw.WriteLine("\t<permission>access_shared</permission>");
			if(PlayerSettings.BlackBerry.HasCameraPermissions())
				tw.WriteLine("\t<permission>use_camera</permission>");
			// GPS permission adds two entries, location services and geolocation.
			if(PlayerSettings.BlackBerry.HasGPSPermissions())
			{
				tw.WriteLine("\t<permission>access_location_services</permission>");
				tw.WriteLine("\t<permission>read_geolocation</permission>");
			}
			if(PlayerSettings.BlackBerry.HasIdentificationPermissions())
				tw.WriteLine("\t<permission>read_device_identifying_information</permission>");
			if(PlayerSettings.BlackBerry.HasMicrophonePermissions())
				tw.WriteLine("\t<permission>record_audio</permission>");
			if(PlayerSettings.BlackBerry.HasGamepadSupport())
				tw.WriteLine("\t<permission>use_gamepad</permission>");
			
			tw.WriteLine("</qnx>");
			
			// Closing flushes the writer, so the manifest is complete on disk before packaging
			// starts.
			tw.Close();
			
			return true;
		}
		
		/// <summary>
		/// Copies stock images from the player package's assets folder into the staging area.
		/// </summary>
		private static void InstallDefaultImages(string stagingArea, String assetFolder)
		{
			String landscapeSplash 	= Path.Combine(stagingArea, "app_splash_landscape.png");
			String portraitSplash	= Path.Combine(stagingArea, "app_splash_portrait.png");
			String squareSplash 	= Path.Combine(stagingArea, "app_splash_square.png");
			String icon				= Path.Combine(stagingArea, "app_icon.png");
			
			// don't override custom values if advanced license
			if(!PlayerSettings.advancedLicense)
			{
				// The splash copies are deleted first, so the stock images always replace whatever
				// was staged before.
				FileUtil.DeleteFileOrDirectory(landscapeSplash);
				FileUtil.CopyFileOrDirectory(assetFolder + "/Landscape-Splash.png", landscapeSplash);
				FileUtil.DeleteFileOrDirectory(portraitSplash);
				FileUtil.CopyFileOrDirectory(assetFolder + "/Portrait-Splash.png", portraitSplash);
				FileUtil.DeleteFileOrDirectory(squareSplash);
				FileUtil.CopyFileOrDirectory(assetFolder + "/Square-Splash.png", squareSplash);
				// need to update the last write time so make will build upon change
				File.SetLastWriteTime(landscapeSplash, System.DateTime.Now);
				File.SetLastWriteTime(portraitSplash, System.DateTime.Now);
				File.SetLastWriteTime(squareSplash, System.DateTime.Now);
			}
			
			// The icon is copied only if it is missing, so an existing app_icon.png is kept
			// whatever the license.
			if(!File.Exists(icon))
			{
				FileUtil.CopyFileOrDirectory(assetFolder + "/icon.png", icon);
			}
		}
	}
}
