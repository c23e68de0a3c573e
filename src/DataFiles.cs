using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Android.Content.Res;
using Newtonsoft.Json;
using System.Net;
using System.Xml;
using Android.Content;

namespace ixnolor
{
	/// <summary>
	/// Class that handles all local and remote file locations as well as updates
	/// </summary>
	public class DataFiles
	{
		private bool m_bIsStaging;
		private bool m_bUseAkamai;
		private Android.Content.Context m_context;
		private string m_sMainPackageID = "ixnolor";
		private string m_sPackageServer = "http://devpackages.example";
		public bool bCanDownloadFiles;

		private string m_sAltPackageServer = "";
		private string m_sAltPackageID = "";

		//	information that is programmatically set to specify a data location to use
		private int m_iLocationID = -1;

		private object m_diagLock = new object();

		/// <summary>
		/// Constructor storing the context
		/// </summary>
		/// <param name="context">The context used for settings and logging</param>
		public DataFiles(Android.Content.Context context)
		{
			m_context = context;
		}

		/// <summary>
		/// Get/set the alternate package server host
		/// </summary>
		public string PackageServer
		{
			// The alternate server wins whenever it is non-empty. The setter only changes the main
			// server, so setting it has no visible effect while an alternate is set.
			get
			{
				if (!string.IsNullOrEmpty(m_sAltPackageServer))
				{
					return m_sAltPackageServer;
				}
				else
				{
					return m_sPackageServer;
				}
			}
			set
			{
				if (!string.IsNullOrEmpty(value)) 
				{
					m_sPackageServer = value;
				}
			}
		}
		/// <summary>
		/// Get/set the alternate main package id
		/// </summary>
		public string MainPackageID
		{
			get
			{
				if (!string.IsNullOrEmpty(m_sAltPackageID))
				{
					return m_sAltPackageID;
				}
				else
				{
					return m_sMainPackageID;
				}
			}
			set
			{
				if (!string.IsNullOrEmpty(value)) 
				{
					// Everything from the first "-" on is dropped. For example, "ixnolor-v2" is
					// stored as "ixnolor". Null or empty values are ignored.
					if (value.IndexOf("-", StringComparison.CurrentCultureIgnoreCase) != -1)
					{
						m_sMainPackageID = value.Substring(0, value.IndexOf("-", StringComparison.CurrentCultureIgnoreCase));
					}
					else
					{
						m_sMainPackageID = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets the package id
		/// </summary>
		public static string PackageID
		{
			get { return "ixnolor"; }
		}

		public static string ContentPath
		{
			get
			{
				string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
				// This gives packages/ixnolor-v2/contents under the documents folder. It is built
				// from the fixed PackageID, not MainPackageID.
				string path = System.IO.Path.Combine(folder, "packages", DataFiles.PackageID + "-v2", "contents");

                return path;
			}
		}

		/// <summary>
		/// Get/set the location id to use
		/// </summary>
		public int LocationID
		{
			get { return m_iLocationID; }
			set
			{
				m_iLocationID = value;
			}
		}

		public bool UpdateLocationFile(Android.Content.Context context)
		{
            if (!((AppDelegate)m_context.ApplicationContext).HasNetwork())
            {
                return false;
            }

            List<PackageInfo> piList = new List<PackageInfo>();

			// Get the remote package info
			string sURL = ((!string.IsNullOrEmpty(m_sAltPackageServer)) ? m_sAltPackageServer : m_sPackageServer) + "/PackageMgr40.ashx?pkg=" +
				((!string.IsNullOrEmpty(m_sAltPackageID)) ? m_sAltPackageID : m_sMainPackageID) + "&stg=" +
				(m_bIsStaging ? "true" : "false") + "&na=" + (m_bUseAkamai ? "true" : "false");

			//  only get the location file
			sURL += "&ol=true";

            try
            {
                WebClient client = new WebClient();
                 
                string sData = client.DownloadString(sURL);
                if (!string.IsNullOrEmpty(sData))
                {
                    // The response is "path,contents": the file name comes from the text before
                    // the first comma and the rest is the XML. For example,
                    // "x/locations.12.xml,<locations>…" saves "locations.12.xml". A response
                    // without a comma throws into the catch and the method returns false.
                    string filename = Path.GetFileName(sData.Substring(0, sData.IndexOf(",")));
                    sData = sData.Substring(sData.IndexOf(",") + 1);
                    string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");

                    // If the packages folder does not exist this throws, and the method returns
                    // false through the catch.
                    string[] localFiles = Directory.GetFiles(sPackagePath, "locations.*.xml");
                    if (localFiles != null && localFiles.Length > 0)
                    {
                        string contents = System.IO.File.ReadAllText(localFiles[0]);
                        // An unchanged file returns false, so true means a new location file was
                        // written.
                        if (contents.Equals(sData))
                        {
                            return false;
                        }

                        // The version is part of the file name, so the old file is deleted rather
                        // than overwritten.
                        File.Delete(localFiles[0]);
                        var localFilePath = Path.Combine(sPackagePath, filename);
                        File.WriteAllText(localFilePath, sData);

                        //
                        //  if the user has selected a location that no longer exists in the location XML file, alert them.
                        //
                        bool bLocationExists = false;
                        // A stored LocationID of 0 means no location is chosen, and the existence
                        // check is skipped.
                        int iLocationID = Data.GetInt("LocationID", context);
                        if (iLocationID != 0)
                        {
                            XmlDocument locationXML = new XmlDocument();
                            locationXML.LoadXml(sData);
                            XmlNodeList locations = locationXML.SelectNodes("/locations/location");
                            foreach (XmlNode location in locations)
                            {
                                XmlNode dto = location.SelectSingleNode("dto_location");
                                if (dto != null)
                                {
                                    var link = dto.InnerText;
                                    if (!string.IsNullOrEmpty(link))
                                    {
                                        // A non-numeric dto_location throws into the catch. By
                                        // then the new file has already been written.
                                        if (int.Parse(link) == iLocationID)
                                        {
                                            bLocationExists = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (iLocationID != 0 && bLocationExists == false)
                        {
                            // This only ever sets NoLocation to true. Nothing in this method
                            // clears it.
                            Data.SetBool("NoLocation", true, context);
                        }

                        return true;
                    }
                    else
                    {
                        var localFilePath = Path.Combine(sPackagePath, filename);
                        File.WriteAllText(localFilePath, sData);
                        return true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                int x = 0;
                x++;
            }
			return false;
		}

        public List<PackageInfo> GetLocalPackages()
		{
			List<PackageInfo> piList = new List<PackageInfo>();

            string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
            if (!Directory.Exists(sPackagePath))
            {
                return piList;
            }

            string[] localFiles = Directory.GetFiles(sPackagePath, "locations.*.xml");
			if (localFiles.Length > 0)
			{
				// We have a local location file so add that to the pi list
				PackageInfo pi = new PackageInfo()
				{
					ID = "locations",
					URL = localFiles[0]
				};
                // For "locations.12.xml" the version is "12". This is the same rule
                // GetRemotePackages uses, so the two versions compare equal.
                string[] sParts = Path.GetFileName(localFiles[0]).Split('.');
				pi.Version = sParts[1];
				piList.Add(pi);
			}

            string[] localDirectories = Directory.GetDirectories(sPackagePath);
			if (localDirectories.Length > 0)
			{
				foreach (string sPackage in localDirectories)
				{
					// get any .1.xml file that is in the folder
					string[] sPackageFiles = Directory.GetFiles(sPackage, "*.1.xml");
					if (sPackageFiles.Length > 0)
					{
						PackageInfo pi = new PackageInfo();

						// load the XML of that file to determine the package and version
                        XmlDocument xDoc = new XmlDocument();
						// A malformed XML file throws out of the method. Missing id or version
						// nodes throw inside the try, and that package is skipped.
						xDoc.Load(sPackageFiles[0]);
						try
						{
							pi.ID = xDoc.SelectSingleNode("/metadata/id").InnerText;
							pi.Version = xDoc.SelectSingleNode("/metadata/version").InnerText;
							piList.Add(pi);
						}
						catch (System.Exception)
						{
						}
					}
				}
			}

			return piList;
		}

        public static void RecursiveCopyAssetsToFileSystem(object context, string sAssetPath, string sFilePath)
        {
            //  Ensure the folder in the file system to copy to exists before copying the files
            if (!Directory.Exists(sFilePath))
            {
                Directory.CreateDirectory(sFilePath);
            }

            //  Get all the files or folders at the provided asset path from android.
            string[] aryFiles = ((Android.Content.Context)context).Assets.List(sAssetPath);
            foreach (string filename in aryFiles)
            {
                try
                {
                    // Assets.List returns both files and folders. Opening a folder throws, and the
                    // catch then treats the name as a folder and recurses, as it does for any
                    // other failure.
                    var stream = ((Android.Content.Context)context).Assets.Open(sAssetPath + "/" + filename, Access.Streaming);
                    var destinationStream = new MemoryStream();
                    stream.CopyTo(destinationStream);
                    var asBytes = destinationStream.ToArray();
                    destinationStream.Close();
                    stream.Close();
                    File.WriteAllBytes(sFilePath + "/" + filename, asBytes);
                }
                catch (Exception ex)
                {
                    RecursiveCopyAssetsToFileSystem(context, sAssetPath + "/" + filename, sFilePath + "/" + filename);
                }
            }
        }

		// Gets the package information from the server
		// Returns a PackageInfo list filled with package info if located, or an empty list
		public List<PackageInfo> GetRemotePackages(Android.Content.Context context)
		{
			List<PackageInfo> piList = new List<PackageInfo>();

			// Get the remote package info
			string sURL = ((!string.IsNullOrEmpty(m_sAltPackageServer)) ? m_sAltPackageServer : m_sPackageServer) + "/PackageMgr40.ashx?pkg=" +
				((!string.IsNullOrEmpty(m_sAltPackageID)) ? m_sAltPackageID : m_sMainPackageID) + "&stg=" +
				(m_bIsStaging ? "true" : "false") + "&na=" + (m_bUseAkamai ? "true" : "false");

			sURL += "&did=" + ((AppDelegate)context.ApplicationContext).DeviceID;

			// The location is sent only when the local location file lists more than one location.
			// A stored non-zero LocationID beats m_iLocationID, and -1 in m_iLocationID means
			// none.
			if (LocationCount > 1)
			{
				// Check for a locationID that is set in the storage.  If this is found, that will override the remote setting.
				// If the setting isn't found then we will use the value that is in the remote setting
				int iTempLocationID = Data.GetInt("LocationID", context);
				if (iTempLocationID == 0)
				{
					if (m_iLocationID != -1)
					{
						sURL += "&loc=" + m_iLocationID.ToString();
					}
				}
				else
				{
					sURL += "&loc=" + iTempLocationID.ToString();
				}
			}

			try
			{
                WebClient client = new WebClient();
                string sData = client.DownloadString(sURL);
                if (!string.IsNullOrEmpty(sData))
                {
                    RemotePackageDescription rmd = JsonConvert.DeserializeObject<RemotePackageDescription>(sData);

					// If there is a location file available then add it to the Pi list
					if (!string.IsNullOrEmpty(rmd.LocationFile))
					{
						PackageInfo pi = new PackageInfo()
						{
							ID = "locations",		// the "real" id will be in the contents of the location; we don't know this without looking at the file.
							URL = rmd.LocationFile,
						};
						// For ".../locations.12.xml", Locations is "locations.12.xml" and Version
						// is "12". The name must have at least two dot-separated parts.
						pi.Locations = rmd.LocationFile.Substring(rmd.LocationFile.LastIndexOf('/') + 1);
						pi.Version = pi.Locations.Split('.')[1];
						piList.Add(pi);
					}

					foreach (RemotePackageInfo info in rmd.Packages)
					{
						// Only titles containing "-" and not ending in "-live" are kept. For
						// example, "ixnolor-v2" is kept, while "ixnolor" and "ixnolor-live" are
						// dropped.
						if (!info.Title.EndsWith("-live", StringComparison.CurrentCultureIgnoreCase) && info.Title.IndexOf('-') != -1)	//	data packages have a -
						{
							PackageInfo pi = new PackageInfo()
							{
								ID = info.Title,
								Version = info.Version,
								URL = info.URL,
								Locations = rmd.LocationFile,
								Size = info.Size};
							piList.Add(pi);
						}
					}
				}
			}
            catch (WebException wex)
            {
				//	if the user doesn't have a network connection, just return a valid, but empty data package info
				if (wex.Status == WebExceptionStatus.ProtocolError)
				{
					var response = wex.Response as HttpWebResponse;
					// HTTP 501 returns the empty list without logging. Every other failure is
					// logged and also returns an empty list.
					if (response != null && response.StatusCode == HttpStatusCode.NotImplemented)
					{
						//	this is how rules engine tells us that the data package is inactive
						return piList;
					}
				}
                SaveLogData(m_context, true, "Exception in GetRemotePackages:" + wex.Message + (wex.InnerException != null ? "\r\n" + wex.InnerException.Message : ""));
            }
			catch (Exception ex)
			{
                SaveLogData(m_context, true, "Exception in GetRemotePackages: " + ex.Message + (ex.InnerException != null ? "\r\n" + ex.InnerException.Message : ""));
            }

			return piList;
		}

		/// <summary>
		/// Downloads the package from the remote server and saves it at the provided path.
		/// The file is saved as 'ID.zip' even if the download is for the a location file.
		/// </summary>
		/// <returns>The package.</returns>
		/// <param name="pi">The PackageInfo object with the information about the file.</param>
		/// <param name="sPackagePath">The path to save the package at.</param>
		public string DownloadPackage(PackageInfo pi, string sPackagePath)
		{
			// The method returns null on any failure, and callers test for null. The zip is named
			// after the package ID, so two entries with the same ID overwrite each other's
			// download.
			string filePath = Path.Combine(sPackagePath, pi.ID + ".zip");
            TimeoutWebClient wc = new TimeoutWebClient();
            try
            {
                //	There is a bug in the downloadfileasync method in Android that causes a timeout without ever returning
                //	and raising either an error or the download complete event.  Since this code does work on IOS and appears to
                //	work in Android 4, just use the synchronous download method for now and update it later.
                wc.DownloadFile(new Uri(pi.URL), filePath);
            }
            catch (System.Exception ex)
            {
                SaveLogData(m_context, true, "Exception in DownloadPackage: " + ex.Message + (ex.InnerException != null ? "\r\n" + ex.InnerException.Message : ""));
                filePath = null;
			}
			return filePath;
		}

		/// <summary>
		/// Removes all data that has been downloaded to the device.
		/// </summary>
		public void RemoveAllData()
		{
            // Only subfolders are removed, so location files directly in packages survive. A
            // missing packages folder makes GetDirectories throw.
            string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");

			string[] folders = Directory.GetDirectories(sPackagePath);
			if (folders.Length > 0)
			{
				foreach(string folder in folders)
				{
					RecursiveDeleteDirectory(folder);
				}
			}
		}

        /// <summary>
        /// Files go first, then subfolders, then the folder itself, because Directory.Delete
        /// without the recursive flag requires an empty folder.
        /// </summary>
        public void RecursiveDeleteDirectory(string sPath)
        {
            //  don't attempt to delete a non-existing folder
            if (Directory.Exists(sPath))
            {
                string[] files = Directory.GetFiles(sPath);
                foreach (var oFile in files)
                {
                    File.Delete(oFile);
                }

                string[] folders = Directory.GetDirectories(sPath);
                foreach (var oFileFolder in folders)
                {
                    RecursiveDeleteDirectory(oFileFolder);
                }

                if (Directory.Exists(sPath)) //  need to check this due to race conditions when there is a lot of recursion
                {
                    Directory.Delete(sPath);
                }
            }
        }

        /// <summary>
        /// Any subfolder counts as a data package, whatever it holds.
        /// </summary>
        public static bool HasDataPackages()
        {
            string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
            if (!Directory.Exists(sPackagePath))
            {
                return false;
            }

            string[] folders = Directory.GetDirectories(sPackagePath);
            if (folders.Length > 0)
            {
                return true;
            }
            return false;
        }

        public static bool HasLocationFile()
        {
            string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
            if (!Directory.Exists(sPackagePath))
            {
                return false;
            }

            string[] files = Directory.GetFiles(sPackagePath, "locations.*.xml");
            if (files != null && files.Length != 0)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Gets the size of the potential data.  This is used when the device location is reported
		/// and we want to check if the user wants to use the new location.
		/// </summary>
		/// <returns>The potential data size.</returns>
		/// <param name="context">Context.</param>
		public int GetPotentialDataSize(Android.Content.Context context, int iLocation)
		{
			List<PackageInfo> lstLocalPackages = GetLocalPackages();

			int iOldLocation = Data.GetInt("LocationID", context);
			int iCurrentLocation = iOldLocation;
			// LocationID is swapped in so GetRemotePackages sends it as the location, then
			// restored. It is still sent only when more than one location exists.
			Data.SetString("LocationID", iLocation.ToString(), context);
			List<PackageInfo> lstRemotePackages = GetRemotePackages(context);
			Data.SetInt("LocationID", iOldLocation, context);
			if (lstRemotePackages.Count == 0)
			{
				return 0;
			}

			int iDownloadSize = 0;

			// This sums the size of every remote package, whether or not the local copy is already
			// current.
			foreach (PackageInfo pi in lstRemotePackages)
			{
				iDownloadSize += pi.Size;
			}
			return iDownloadSize;
		}

		/// <summary>
		/// This ignores the instance server and package settings and always asks the staging
		/// server. The callback is called exactly once, with false on any failure.
		/// </summary>
		public static void DownloadInitialLocationFile(Android.Content.Context context, Action<bool> DownloadCallback)
		{
			string m_sPackageServer = "http://devpackages.example";
			string m_sMainPackageID = "ixnolor";
			string m_sAltPackageServer = "";
			string m_sAltPackageID = "";
			bool m_bIsStaging = true;
			bool m_bUseAkamai = false;

			bool bReturn = false;

			// Get the remote package info
			string sURL = ((!string.IsNullOrEmpty(m_sAltPackageServer)) ? m_sAltPackageServer : m_sPackageServer) + "/PackageMgr40.ashx?pkg=" +
				((!string.IsNullOrEmpty(m_sAltPackageID)) ? m_sAltPackageID : m_sMainPackageID) + "&stg=" +
				(m_bIsStaging ? "true" : "false") + "&na=" + (m_bUseAkamai ? "true" : "false");

			try
			{
			    System.Console.WriteLine("Downloading location file from " + sURL);
                WebClient client = new WebClient();
                string sData = client.DownloadString(sURL);
				System.Console.WriteLine("Location XML: " + sData);
                if (!string.IsNullOrEmpty(sData))
                {
					RemotePackageDescription rmd = JsonConvert.DeserializeObject<RemotePackageDescription>(sData);

					// If there is a location file available then add it to the Pi list
					if (!string.IsNullOrEmpty(rmd.LocationFile))
					{
						// create the packages folder if it isn't there already
						string sPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
						if (!Directory.Exists(sPath))
						{
							System.IO.Directory.CreateDirectory(sPath);
						}

						// remove any existing location files.  There shouldn't be one but just in case...
						string sFilename = rmd.LocationFile.Substring(rmd.LocationFile.LastIndexOf('/') + 1);
						sPath = Path.Combine(sPath, sFilename);
                        client.DownloadFile(rmd.LocationFile, sPath);
						bReturn = true;
					}
				}
            }
			catch (Exception ex)
			{
                SaveLogData(context, true, "Exception in GetRemotePackages: " + ex.Message + (ex.InnerException != null ? "\r\n" + ex.InnerException.Message : ""));
            }

			DownloadCallback(bReturn);
		}

		/// <summary>
		/// Each read loads and parses the first location file from disk. The count is 0 when there
		/// is no folder or file, and malformed XML throws to the caller.
		/// </summary>
		public static int LocationCount
		{
			get
			{
				int iCount = 0;

                string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
                if (Directory.Exists(sPackagePath))
                {
                    string[] localFiles = Directory.GetFiles(sPackagePath, "locations.*.xml");
                    if (localFiles.Length > 0)
                    {
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.Load(localFiles[0]);
                        XmlNodeList locations = xDoc.SelectNodes("/locations/location");
                        iCount = locations.Count;
                    }
                }
                return iCount;
			}
		}

		public void InstallOrUpdateDataPackages(bool bIsChangingLocation, bool bPrompt, object context, Action<string, int, int> UpdateCallback)
		{
			// This stored flag stops a second run while one is in progress. Every return path
			// below must reset it to false, or updates stay blocked.
			if (Data.GetBool("IsUpdatingData", context))
			{
				return;
			}

			// ForceUpdate is read and cleared before any work, so a forced update is tried once
			// even if this run fails.
			bool bForceUpdate = Data.GetBool("ForceUpdate", ((Context)context).ApplicationContext);
			Data.SetBool("ForceUpdate", false, ((Context)context).ApplicationContext);
			// gData collects per-package download timings appended by InstallPackage, so it is
			// emptied at the start of each run.
			Data.SetString("gData", "", context);
			Data.SetBool("IsUpdatingData", true, context);

			// Gets all the package files to install or update. It is possible that this may also include
			// a Location file to update as well
			List<PackageInfo> lstLocalPackages = GetLocalPackages();

			// Check for updates
			UpdateCallback("NETWORKCHECK", 0, 0);   
			string sServer = ((!string.IsNullOrEmpty(m_sAltPackageServer)) ? m_sAltPackageServer : m_sPackageServer);
			string sHost = sServer.Substring(sServer.IndexOf("://", StringComparison.CurrentCultureIgnoreCase) + 3);
			if (!((AppDelegate)((Context)context).ApplicationContext).HasNetwork())
			{
				UpdateCallback("NONETWORK", 0, 0);
                Data.SetBool("IsUpdatingData", false, context);
				return;
			}

			UpdateCallback("GETPACKAGES", 0, 0);
			// Gets all the packages available from the server.
			List<PackageInfo> lstRemotePackages = GetRemotePackages((Android.Content.Context)context);

			// If no packages available then we must not be able to download any new packages so just return
			if (lstRemotePackages.Count == 0)
			{
                SaveLogData(m_context, false, "InstallOrUpdateDataPackages reported no available packages");
                Data.SetBool("IsUpdatingData", false, context);
				UpdateCallback("NOPACKAGES", 0, 0);
				return;
			}

			// if we're doing an update rather than a straight fresh install, we need to see if there is something
			// we should actually be updating.  In other words, if they are the same version, don't do anything.
			bool bDownloadNeeded = false;
			int iTotalDownloadSize = 0;
			int iCount = 0;

			foreach (PackageInfo rpi in lstRemotePackages)
			{
				PackageInfo lpi = lstLocalPackages.Find(o => o.ID.Equals(rpi.ID));
				// A package is needed when it has no local copy, its version string differs, the
				// location is changing, or an update is forced. Only the first match by ID is
				// compared.
				if (lpi == null || !lpi.Version.Equals(rpi.Version) || bIsChangingLocation || bForceUpdate)
				{
					iTotalDownloadSize += rpi.Size;
					iCount++;
					bDownloadNeeded = true;
				}
			}

			if (!bDownloadNeeded)
			{
				//	no packages needed to be installed or updated
				UpdateCallback("STATUS true", 0, 0);
                Data.SetBool("IsUpdatingData", false, context);
				return;
			}

            //
            //  Add a transparent view over the data install view which will do a few things:
            //      1. add the updating data view.
            //      2. Prevent the user from pressing the back key on the phone, which will crash the app
            //          when the content manager attempts to update on the screen they went back to.  When the
            //          CM update is the updating screen then the return to data exception cannot occur because
            //          CM is no longer in a visible state.
            //
            bool bIsSettingsActivity = false;
            if (((AppDelegate)((Context)context).ApplicationContext).CurrentActivity.GetType() == typeof(SettingsActivity))
            {
                bIsSettingsActivity = true;
            }
            // This assumes the current activity's content view has a RelativeLayout as its first
            // child. Any other root throws InvalidCastException here.
            var contentView = (Android.Widget.FrameLayout)((AppDelegate)((Context)context).ApplicationContext).CurrentActivity.Window.DecorView.FindViewById(Android.Resource.Id.Content);
            var viewGroup = (Android.Widget.RelativeLayout)contentView.GetChildAt(0);
            ((AppDelegate)((Context)context).ApplicationContext).AddUpdateView((Context)context, viewGroup, iTotalDownloadSize, bIsSettingsActivity);

            string sContentPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
            // Packages are installed into this temp folder, never straight into the packages
            // folder. The packages folder is replaced only at the end, and only when every install
            // succeeded, so a failed run leaves the old data in place.
            string sTempContentPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "installtemp");
            if (Directory.Exists(sTempContentPath))
            {
                Directory.Delete(sTempContentPath, true);
            }
            Directory.CreateDirectory(sTempContentPath);

            //   if we are not changing locations, copy the existing data over to the temp folder so we retain what we have in case of error
            if (!bIsChangingLocation)
            {
                // When the location is changing, the temp folder starts empty. The old location's
                // packages are then not carried into the new set.
                RecursiveCopyFolder(sContentPath, sTempContentPath);
            }

            // The live package is the remote entry whose ID ends in "-v2". It must be installed
            // before the data packages, because InstallPackage merges their contents into its
            // folder.
            PackageInfo piLive = lstRemotePackages.Find(o => o.ID.EndsWith("-v2", StringComparison.CurrentCultureIgnoreCase));
            bool bSucceeded = true;
            int iInstalled = 0;
            bool bInstalledLiveData = false;

            //  we must have the live data package to install.  If the user is updating then we may not
            //  need to do anything with the data package, but don't count it in the count of packages
            //  installed either.
            if (piLive != null)
            {
                PackageInfo piLiveLocal = lstLocalPackages.Find(o => o.ID.EndsWith("-v2", StringComparison.CurrentCultureIgnoreCase));
                // An unchanged live package still counts as installed, so that iInstalled is above
                // zero. It is taken back out of the reported count further down.
                if (piLiveLocal  == null || !piLiveLocal.Version.Equals(piLive.Version) || bIsChangingLocation || bForceUpdate)
                {
                    UpdateCallback("MAININSTALL", 0, 0);
                    bSucceeded = InstallPackage(piLive, sTempContentPath, (Android.Content.Context)context);
                    if (bSucceeded)
                    {
                        iInstalled += 1;    //  Count the live data pacakge in the installed count to trigger a panel update
                        bInstalledLiveData = true;
                    }
                }
                else if (piLiveLocal != null)
                {
                    //  there was no failure with installing the pacakge but we didn't need to update it also
                    iInstalled += 1;
                }
            }

            // A failed live install discards the temp folder and removes the overlay. The packages
            // folder is left untouched.
            if (!bSucceeded)
            {
                Directory.Delete(sTempContentPath, true);
                UpdateCallback("STATUS false", 0, 0);
                Data.SetBool("IsUpdatingData", false, context);
                ((AppDelegate)((Context)context).ApplicationContext).RemoveUpdateView((Context)context, viewGroup);
                return;
            }

			foreach (PackageInfo rpi in lstRemotePackages)
			{

				PackageInfo lpi = lstLocalPackages.Find(o => o.ID.Equals(rpi.ID));
				if (lpi == null || !lpi.Version.Equals(rpi.Version) || bIsChangingLocation || bForceUpdate)
				{
					// The live package was handled above. The locations entry is not a zip and is
					// handled separately below.
					if (!rpi.ID.Equals("locations") && !rpi.ID.EndsWith("-v2", StringComparison.CurrentCultureIgnoreCase) )	//	Excludes live (installed above) and locations (locations are not loaded in a data pacakge)
					{
						UpdateCallback("INSTALL " + rpi.ID, 0, 0);

						bSucceeded = InstallPackage(rpi, sTempContentPath, (Android.Content.Context)context);
						// A failure leaves bSucceeded false, so the swap below is skipped. The
						// partly filled temp folder stays on disk until the next run deletes it
						// before starting.
						if (!bSucceeded) 
						{
							// Something went bad so bail out now
							break;
						}
						iInstalled += 1;
					}
				}
			}

			// Check to see if we have a new Location file to install
			PackageInfo piLocation = lstRemotePackages.Find(o => o.ID.Equals("locations"));
			PackageInfo piLocationLocal = lstLocalPackages.Find(o => o.ID.Equals("locations"));
			// The location file is downloaded straight into the packages folder, not the temp
			// folder. It is fetched even when a package install failed above, in which case
			// packages keeps the new location file and no swap happens.
			if (piLocation != null && (piLocationLocal == null || !piLocation.Version.Equals(piLocationLocal.Version)))
			{
				// Location file isn't contained in the package files so install it manually
				if (DownloadLocationFile(piLocation.Locations, piLocation.URL))
				{
					//	the temp folder replaces the packages folder below, so it must hold the new location file too
					foreach (string sOld in Directory.GetFiles(sTempContentPath, "locations.*.xml"))
					{
						File.Delete(sOld);
					}
					File.Copy(Path.Combine(sContentPath, piLocation.Locations), Path.Combine(sTempContentPath, piLocation.Locations));
				}
			}
			else
			{
				//	no error and we didn't need new locations, but there could be an existing in the temp folder from a copy
				//	of the content folder.  If so, delete it.
				string[] sExistingLocations = Directory.GetFiles(sTempContentPath, "locations.*.xml");
				// This runs only when the temp folder has no location file, which is always the
				// case when changing location. The current file from packages is then copied in so
				// the swap does not drop it.
				if (sExistingLocations == null || sExistingLocations.Length == 0)
				{
					//	no temp location file, but there might be one in existing content
					//	which could be from an initial data download
					sExistingLocations = Directory.GetFiles(sContentPath, "locations.*.xml");
					if (sExistingLocations != null && sExistingLocations.Length > 0)
					{
						File.Copy(sExistingLocations[0], Path.Combine(sTempContentPath, Path.GetFileName(sExistingLocations[0])));
					}


				}
			}
			
			if (bSucceeded && iInstalled > 0)
			{
				// The swap deletes the packages folder and then moves the temp folder into its
				// place. It happens only when both folders exist, so without a packages folder the
				// temp folder is left where it is.
				if (Directory.Exists(sContentPath) && Directory.Exists(sTempContentPath))
				{
					//	No error all all packages successfully downloaded, move the temp folder to the correct location
					Directory.Delete(sContentPath, true);
                    Directory.Move(sTempContentPath, sContentPath);
				}

            }

            // A stored location missing from the installed location file reports "noloc" with no
            // install count.
            if (!DoesLocationExist(context))
            {
				UpdateCallback("STATUS noloc", 0, 0);
            }
            else
            {
                //  the live data package is only counted above to trigger a panel update,
                //  so remove it from the count if it wasn't installed this time
                if (!bInstalledLiveData)
                {
                    // With the live package unchanged and two data packages installed, iInstalled
                    // is 3 here and 2 is reported.
                    iInstalled--;
                }

                //  Reset the cache for the data so next time the software runs
                //  this method (and others) get run to check the data and it
                //  will update the internal values
                ((AppDelegate)((Context)context).ApplicationContext).AppData.MenuExists = null;
                ((AppDelegate)((Context)context).ApplicationContext).AppData.ProductsExists = null;
                ((AppDelegate)((Context)context).ApplicationContext).AppData.ServicesExists = null;
                ((AppDelegate)((Context)context).ApplicationContext).AppData.SpecialsExists = null;
                ((AppDelegate)((Context)context).ApplicationContext).AppData.EventsExists = null;

                //  trigger gathering and CM downloading if needed
                //
                UpdateCallback("STATUS " + bSucceeded.ToString().ToLower(), iInstalled, 0);
            }
            Data.SetBool("IsUpdatingData", false, context);

            // The view is looked up again from whatever activity is current now, rather than
            // reusing the one found before the downloads.
            contentView = (Android.Widget.FrameLayout)((AppDelegate)((Context)context).ApplicationContext).CurrentActivity.Window.DecorView.FindViewById(Android.Resource.Id.Content);
            viewGroup = (Android.Widget.RelativeLayout)contentView.GetChildAt(0);
            ((AppDelegate)((Context)context).ApplicationContext).RemoveUpdateView((Context)context, viewGroup);
        }

        /// <summary>
        /// Existing location files are listed before the download so the new file is not deleted
        /// with them. Old files are removed only after a successful download, and a file with the
        /// same name is overwritten instead.
        /// </summary>
        public bool DownloadLocationFile(string sFilename, string sURL)
		{
			bool bReturn = false;

			//	Create the packages folder if it isn't there yet
			string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
            if (!Directory.Exists(sPackagePath))
            {
                System.IO.Directory.CreateDirectory(sPackagePath);
            }

			//	Remove any existing versions first.  There shouldn't be any already since we 
			//	are attempting to update or install it fresh, but just in case...
			string[] sLocationFiles = Directory.GetFiles(sPackagePath, "locations.*.xml");

            WebClient wc = new WebClient();
			try
			{
				string sLocationPath = Path.Combine(sPackagePath, sFilename);
                wc.DownloadFile(sURL, sLocationPath);
				bReturn = true;

				// Remove all the other locations files now since we've installed the new one
				foreach (string sFile in sLocationFiles)
				{
					if (sFile != sLocationPath)
						File.Delete(sFile);
				}
			}
            catch (System.Exception ex)
            {
                SaveLogData(m_context, true, "Exception in DownloadLocationFile: " + ex.Message + (ex.InnerException != null ? "\r\n" + ex.InnerException.Message : ""));
            }

			return bReturn;
		}

        /// <summary>
        /// The result is false when no location file exists, when LocationID is 0 or negative, or
        /// when parsing fails.
        /// </summary>
        public bool DoesLocationExist(object context)
        {
			bool bLocationExists = false;
			string sTempLocationID = Data.GetInt("LocationID", context).ToString();
			if (!string.IsNullOrEmpty(sTempLocationID))
            {
				int iLocationID = Data.GetInt("LocationID", context);

				//  if the user has selected a location that no longer exists in the location XML file, alert them.
				string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
				string[] sLocationFiles = Directory.GetFiles(sPackagePath, "locations.*.xml");
				if (sLocationFiles == null || sLocationFiles.Length == 0)
				{
					//	no location file available yet
					return false;
				}
				if (iLocationID > 0)
                {
					XmlDocument locationXML = new XmlDocument();

					try
					{
						locationXML.Load(sLocationFiles[0]);
						XmlNodeList locations = locationXML.SelectNodes("/locations/location");
						if (locations != null)   //  there are sites where there is no location file in the content folder, so we are adding null check
                        { 
						    foreach (XmlNode location in locations)
						    {
							    XmlNode dto = location.SelectSingleNode("dto_location");
							    if (dto != null)
							    {
								    var link = dto.InnerText;
								    if (!string.IsNullOrEmpty(link))
								    {
									    if (int.Parse(link) == iLocationID)
									    {
										    return true;
									    }
								    }
							    }
						    }
                        }
					}
					catch
					{
					}
                }
            }
			return bLocationExists;
		}


		#region WebClient to limit network timeouts

		private class TimeoutWebClient : WebClient
		{
			protected override WebRequest GetWebRequest(Uri address)
			{
				WebRequest wr = base.GetWebRequest(address);
				// 30000 ms is 30 seconds for the request, replacing WebClient's default timeout.
				wr.Timeout = 30000; // timeout in milliseconds (ms)
				return wr;
			}
		}
		#endregion

        #region File/Folder copy methods
        /// <summary>
        /// Files already at the destination are replaced, and the root destination folder must
        /// already exist. Folder names are split on '/', the Android path separator.
        /// </summary>
        public void RecursiveCopyFolder(string sCopyFrom, string sCopyTo)
		{
			var files = Directory.GetFiles(sCopyFrom);
			if (files != null && files.Length > 0)
			{
				foreach (string s in files)
				{
					string sDest = Path.Combine(sCopyTo, Path.GetFileName(s));
					if (File.Exists(sDest))
					{
						File.Delete(sDest);
					}
					File.Copy(s, sDest);
				}
			}

			var folders = Directory.GetDirectories(sCopyFrom);
			if (folders != null && folders.Length > 0)
			{
				foreach (string folder in folders)
				{
					string[] sFolder = folder.Split('/');
					string sDest = Path.Combine(sCopyTo, sFolder[sFolder.Length - 1]);
					if (!Directory.Exists(sDest))
					{
						Directory.CreateDirectory(sDest);
					}
					RecursiveCopyFolder(folder, sDest);
				}
			}
		}

		/// <summary>
		/// Installs the package.
		/// </summary>
		/// <returns><c>true</c>, if package was installed, <c>false</c> otherwise.</returns>
		/// <param name="pi">The package to install.</param>
		/// <param name="sInstallPath">S install path.</param>
		/// <param name="context">Context.</param>
		public bool InstallPackage(PackageInfo pi, string sInstallPath, Android.Content.Context context)
		{
			//	assume the worst
			bool bReturn = false;

			// Each package unpacks into its own folder named by its ID under the install path. The
			// zip is saved inside that folder and deleted after extraction.
			string sThePath = Path.Combine(sInstallPath, pi.ID);

			try
			{
				// create folder first in case we haven't downloaded it yet
				if (!Directory.Exists(sThePath))
				{
					Directory.CreateDirectory(sThePath);
				}

                DateTime d1 = DateTime.Now;
                string sPackage = DownloadPackage(pi, sThePath);
                DateTime d2 = DateTime.Now;
                string sTimings = Data.GetString("gData", context, "");
                // Each download appends one line such as "ixnolor-v2: 1532 mS".
                sTimings += pi.ID + ": " + ((long)(d2 - d1).TotalMilliseconds).ToString() + " mS\r\n";
                Data.SetString("gData", sTimings, context);

                if (sPackage != null)
				{                    
					//	if we are acting on the live data package, empty out the contents data folder
					if (pi.ID.Contains("-v2"))
					{
						string sTempPath = Path.Combine(sThePath, "contents", "data");
						if (Directory.Exists(sTempPath))
						{
							var files = Directory.GetFiles(sTempPath);
							if (files != null && files.Length > 0)
							{
								foreach (string sFile in files)
								{
									File.Delete(sFile);
								}
							}
						}

					}

					// Decompress the downloaded file to the install folder
					bReturn = DecompressPackage(sPackage, sThePath);

					// Delete the downloaded file
					File.Delete(sPackage);

					//  Move the mspec file to the mpkg file if required
					string sMSpecFile = Path.Combine(sThePath, pi.ID + ".mspec");
					// The ".mpkg.1.xml" name is what GetLocalPackages ("*.1.xml") and
					// GetDataFileVersions ("*.mpkg.1.xml") search for.
					string sMpkgFile = Path.Combine(sThePath, pi.ID + ".mpkg.1.xml");

					try
					{
						// The overwrite overload of File.Move replaces an earlier file of the same
						// name. A package without an mspec file throws here into the empty catch,
						// and the install result is unchanged.
						System.IO.File.Move(sMSpecFile, sMpkgFile, true);
						//  extract just the metadata tags in the case there is random extraneous data
						//  at the beginning of the file (see issue where opening the file in visual studio
						//  modified the BOM of the file).
						string sFileData = System.IO.File.ReadAllText(sMpkgFile);
						int iStart = sFileData.IndexOf("<metadata>", StringComparison.CurrentCultureIgnoreCase);
						if (iStart != -1)
						{
							int iEnd = sFileData.IndexOf("</metadata>", StringComparison.CurrentCultureIgnoreCase);
							if (iEnd > iStart)
							{
								// 11 is the length of "</metadata>", so the closing tag is kept.
								// For example, with the opening tag at 3 and the closing tag at
								// 40, 48 characters are kept, ending just after the closing tag.
								sFileData = sFileData.Substring(iStart, (iEnd - iStart) + 11);
								System.IO.File.WriteAllText(sMpkgFile, sFileData);
							}
						}
					}
					catch (Exception ex)
					{

					}

					//  now copy the live data package contents to the data package's installation so that one install of the data package also includes the live data package
					//  need to copy the live data package first, then the data package contents
					if (!pi.ID.EndsWith("-v2", StringComparison.CurrentCultureIgnoreCase))
					{
						// This folder name must equal the live package ID, which is the main or
						// alternate ID plus "-v2". Otherwise the merge creates a separate folder.
						string sLiveDataFolder = Path.Combine(sInstallPath, ((!string.IsNullOrEmpty(m_sAltPackageID)) ? m_sAltPackageID : m_sMainPackageID) + "-v2", "contents");
						string sDataFolder = Path.Combine(sInstallPath, pi.ID, "contents");
						DirectoryCopy(sDataFolder, sLiveDataFolder, true);
						// Directory.Delete without the recursive flag only works on an empty
						// folder. DirectoryCopy with copySubDirs true leaves it empty.
						Directory.Delete(sDataFolder);          //  needed to delete so that future custom image downloads still work because the files already exist
					}
				}
			}
            catch (System.Exception ex)
            {
                SaveLogData(m_context, true, "Exception in InstallPackage: " + ex.Message + (ex.InnerException != null ? "\r\n" + ex.InnerException.Message : ""));
            }

			return bReturn;
		}

		/// <summary>
		/// Decompresses a downloaded packge file in the specified folder.
		/// </summary>
		/// <returns><c>true</c>, if package was decompressed, <c>false</c> otherwise.</returns>
		/// <param name="sFilename">S filename.</param>
		/// <param name="sOutputPath">S output path.</param>
		public bool DecompressPackage(string sFilename, string sOutputPath)
		{
			bool bReturn = true;

			bReturn = AndroidDecompressPackage(sFilename, sOutputPath);

			return bReturn;
		}

		/// <summary>
		/// Decompresses the package using the native Java classes.
		/// </summary>
		/// <returns><c>true</c>, if package was decompressed, <c>false</c> otherwise.</returns>
		/// <param name="sFilename">S filename.</param>
		/// <param name="sOutputPath">S output path.</param>
		public bool AndroidDecompressPackage(string sFilename, string sOutputPath)
		{
			bool bReturn = true;

			//	open the file
			Java.Util.Zip.ZipFile zip = new Java.Util.Zip.ZipFile(sFilename);
			int iCount = zip.Size();

			System.IO.Stream reader = System.IO.File.OpenRead(sFilename);
			Java.Util.Zip.ZipInputStream zipInputStream = new Java.Util.Zip.ZipInputStream(reader);
			Java.Util.Zip.ZipEntry entry = null;

			while ((entry = zipInputStream.NextEntry) != null)
			{
				if (entry.IsDirectory)
				{
					//	This folder piece doesn't work for the resx folders because it gets placed in the wrong folder
					string tempDirStruct = System.IO.Path.Combine(sOutputPath, entry.Name);
					// An entry whose full path does not start with the full install path plus a
					// separator stops extraction and makes the method return false. The separator
					// matters: without it, an output folder "/p/pkg" would also accept "/p/pkg2".
					// Entries written before the bad one stay on disk.
					if (!System.IO.Path.GetFullPath(tempDirStruct).StartsWith(System.IO.Path.GetFullPath(sOutputPath) + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
					{
						//	an entry may not leave the install folder
						bReturn = false;
						break;
					}
					System.IO.Directory.CreateDirectory(tempDirStruct);
				}
				else
				{
					//	check this first so we don't have to go through the filename replacing method
					string sOriginalEntryName = entry.Name;
					string tempEntryName = sOriginalEntryName;

					if (sOriginalEntryName.IndexOf("%20", StringComparison.CurrentCultureIgnoreCase) != -1 || tempEntryName.IndexOf("%40", StringComparison.CurrentCultureIgnoreCase) != -1)
					{
						tempEntryName = entry.Name.Replace("%20", " ").Replace("%40", "@");
					}

					// Any entry whose name contains ".rel" or "[Content" anywhere, including in a
					// folder part, is skipped.
					if (tempEntryName.Contains(".rel") || tempEntryName.Contains("[Content"))
					{
						//	do not copy these files from the package, so just skip it
					}
					else
					{
						string name = System.IO.Path.Combine(sOutputPath, tempEntryName);
						string filename = System.IO.Path.GetFileName(name);
						// This is the same containment rule as for folder entries. It is checked
						// before any parent folder is created, so an outside path creates nothing.
						if (!System.IO.Path.GetFullPath(name).StartsWith(System.IO.Path.GetFullPath(sOutputPath) + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
						{
							//	an entry may not leave the install folder
							bReturn = false;
							break;
						}

						string path = System.IO.Path.GetDirectoryName(name);
						if (!System.IO.Directory.Exists(path))
						{
							System.IO.Directory.CreateDirectory(path);
						}

						//	Write to the file
						byte[] buffer = new byte[8192];

						Java.IO.FileOutputStream fo = new Java.IO.FileOutputStream((name));
						int readByteCount = 0;
						// Read on a ZipInputStream returns -1 at the end of the current entry, not
						// the whole archive.
						while ((readByteCount = zipInputStream.Read(buffer, 0, buffer.Length)) != -1)
						{
							fo.Write(buffer, 0, readByteCount);
						}
						fo.Flush();
						fo.Close();
					}
				}
			}
			zipInputStream.Close();
			//	cleanup
			reader.Close();

			return bReturn;
		}

		/// <summary>
		/// Subfolders are processed first, and only file names are rewritten, never folder names.
		/// </summary>
		public void RenameSpacedFiles(string sFolder)
		{
			//	process the subfolders first
			string[] folders = Directory.GetDirectories(sFolder);
			foreach (string sSubFolder in folders)
			{
				RenameSpacedFiles(sSubFolder);
			}

			folders = Directory.GetFiles(sFolder);
			foreach (string s in folders)
			{
				//	check for replacement characters
				string sFile = Path.GetFileName(s);
				if (sFile.IndexOf("%20", StringComparison.CurrentCultureIgnoreCase) != -1 || sFile.IndexOf("%40", StringComparison.CurrentCultureIgnoreCase) != -1)
				{
					string sNewFile = Path.Combine(sFolder, sFile.Replace("%20", " ").Replace("%40", "@"));
					Directory.Move(s, sNewFile);
				}
			}
		}




		/// <summary>
		/// This moves rather than copies: each source file is deleted after copying and each
		/// subfolder after recursing. The source root is left empty but still exists.
		/// </summary>
		public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{
			// Get the subdirectories for the specified directory.
			DirectoryInfo dir = new DirectoryInfo(sourceDirName);
			DirectoryInfo[] dirs = dir.GetDirectories();

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {                
				Directory.CreateDirectory(destDirName);
			}

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach (FileInfo file in files)
			{
				string temppath = Path.Combine(destDirName, file.Name);
				file.CopyTo(temppath, true);
                file.Delete();
            }

			// If copying subdirectories, copy them and their contents to new location. 
			if (copySubDirs)
			{
				foreach (DirectoryInfo subdir in dirs)
				{
					string temppath = Path.Combine(destDirName, subdir.Name);
					DirectoryCopy(subdir.FullName, temppath, copySubDirs);
					Directory.Delete(subdir.FullName);
				}
			}
		}
		#endregion

		#region Diagnostic methods

		public static void SaveLogData(Android.Content.Context context, bool bException, string sData)
		{
            DateTime dt;
            string s;
            List<string> ni;
            string sNetworkInfo;
            string sInterface;
            Android.Net.ConnectivityManager connectivityManager;
            Android.Net.NetworkInfo.State state;
            Java.Lang.Runtime rt;
            long lFree;
            string sCarrier;
            bool bNotificationsEnabled;
            Android.Telephony.TelephonyManager telephonyManager;
            string sPath;
            string sLogData;
            int iIndex;

            // Get universal
            dt = DateTime.Now;
            dt = dt.ToUniversalTime();
            dt = dt.Add(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now));
            s = dt.ToString() + " UTC\r\n\r\n";

            // Make
            s += "Device: " + Android.OS.Build.Manufacturer + "  " + Android.OS.Build.Model + "\r\n";

            // Version
            s += "Software Version: " + Android.OS.Build.VERSION.Sdk + "\r\n";

            ni = new List<string>();

            // Determine network adapter info
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                    nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel &&
                    nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Testing)
                {
                    sInterface = "  " + nic.NetworkInterfaceType.ToString() + ": " + nic.OperationalStatus.ToString() + "\r\n";
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        sInterface += "    " + ip.Address.ToString() + "\r\n";
                        ni.Add(sInterface);
                    }
                }
            }

            sNetworkInfo = "\r\nNetwork Info:\r\n";
            if (ni.Count() > 0)
            {
                sNetworkInfo += String.Join(" ", ni);
            }
            s += sNetworkInfo;

            //	get network info
            connectivityManager = context.GetSystemService(Context.ConnectivityService) as Android.Net.ConnectivityManager;
            if (connectivityManager.ActiveNetworkInfo != null)
            {
                state = connectivityManager.ActiveNetworkInfo.GetState();
                s += "Active network: " + connectivityManager.ActiveNetworkInfo.Type.ToString() + ", state: " + state.Name() + "\r\n";
            }
            else
            {
                s += "There is no active network info\r\n";
            }

            // Memory
            rt = Java.Lang.Runtime.GetRuntime();
            lFree = rt.FreeMemory();
            s += "Available memory: " + lFree.ToString() + "\r\n";

            //	get the device ID
            var sDeviceID = Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            s += "Device ID: " + sDeviceID + "\r\n";

            //	check notifications
            bNotificationsEnabled = Android.Support.V4.App.NotificationManagerCompat.From(context).AreNotificationsEnabled();
            if (!bNotificationsEnabled)
            {
                s += "Notifications are NOT enabled\r\n";
            }
            else
            {
                s += "Notifications are enabled\r\n";
                if (!bException)
                {
                    // The token is written only to the debug log, never to the exception log.
                    if (!string.IsNullOrEmpty(Data.GetString("GCMToken", context, "")))
                    {
                        s += "Token: " + Data.GetString("GCMToken", context, "") + "\r\n";
                    }
                }
            }

            //	get the carrier
            telephonyManager = ((Android.Telephony.TelephonyManager)context.GetSystemService(Context.TelephonyService));
            sCarrier = telephonyManager.SimOperatorName;
            s += "Carrier: " + (!string.IsNullOrEmpty(sCarrier) ? sCarrier : "") + "\r\n";

            //	on every 4th event logged, test the network to see if we can hit google and the packages server
            //	this can help to test if the website URL is opening a hole on the filter on the phone model causing package updates to fail.
            if (!bException)
            {
                // A counter is stored across calls. For example, a stored 3 becomes 4, the
                // connectivity tests run, and 0 is stored. A "Speed test" message runs them
                // regardless.
                var iCounter = Data.GetInt("GoogleCounter", context);
                iCounter++;
                if (iCounter == 4 || sData.Equals("Speed test"))
                {
                    iCounter = 0;
                    //	check network

                    System.Net.WebClient client = new System.Net.WebClient();
                    try
                    {
                        DateTime dt1 = DateTime.Now;
                        string sData1 = client.DownloadString(@"https://www.google.com");
                        DateTime dt2 = DateTime.Now;
                        s += "It took " + ((long)(dt2 - dt1).TotalMilliseconds).ToString() + " mS to download " + sData1.Length.ToString() + " bytes of data from google.com\r\n";
                    }
                    catch (Exception e)
                    {
                        s += "Exception trying to reach google.com: " + e.Message + "\r\n";
                    }

                    try
                    {
                        DateTime dt1 = DateTime.Now;
                        string sData1 = client.DownloadString(@"http://packages.example/api/v2/Packages()?$filter=substringof(%27samplepackage10001%27,Id)%20and%20IsLatestVersion");
                        DateTime dt2 = DateTime.Now;
                        s += "It took " + ((long)(dt2 - dt1).TotalMilliseconds).ToString() + " mS to download " + sData1.Length.ToString() + " bytes of data from packages.example\r\n";
                    }
                    catch (Exception e)
                    {
                        s += "Exception trying to reach packages.example: " + e.Message + "\r\n";
                    }

                    try
                    {
                        DateTime dt1 = DateTime.Now;
                        string sData1 = client.DownloadString(@"http://cdnpackages.example/api/v2/Packages()?$filter=substringof(%27samplepackage10001%27,Id)%20and%20IsLatestVersion");
                        DateTime dt2 = DateTime.Now;
                        s += "\r\nIt took " + ((long)(dt2 - dt1).TotalMilliseconds).ToString() + " mS to download " + sData1.Length.ToString() + " bytes of data from cdnpackages.example\r\n";
                    }
                    catch (Exception e)
                    {
                        s += "Exception trying to reach cdnpackages.example: " + e.Message + "\r\n";
                    }
                }
                Data.SetInt("GoogleCounter", iCounter, context);
            }

			//	see what data package information we have

			var kvList = GetDataFileVersions(context);

			//	add the data to the debug log
			if (kvList != null && kvList.Count > 0)
			{
				foreach (var kvp in kvList)
				{
					s += kvp.Key + ": " + kvp.Value + "\r\n";
				}
			}
			else
			{
				s += "No data versions were found\r\n";
			}

			s += "Debug data: \r\n" + sData;

			s += "\r\n========================================\r\n";
            // Exceptions and debug entries go to separate files.
            sPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), bException ? "exceptions.txt" : "debuglog.txt");
            AppDelegate app = (AppDelegate)context.ApplicationContext;
            // The app-wide lock serialises the trim and append, because this static method can run
            // from several threads.
            lock (app.m_diagLock)
            {
                if (File.Exists(sPath))
                {
                    //	the file is appended constantly.  once it exceeds 512000 characters, trim off the first entry to try to keep the size down at something they can still transmit via email
                    sLogData = System.IO.File.ReadAllText(sPath);
                    // Only up to the first delimiter is trimmed on each write, so a file far over
                    // the limit shrinks by one entry at a time.
                    if (sLogData.Length > 512000)
                    {
                        iIndex = sLogData.IndexOf("==========", StringComparison.CurrentCultureIgnoreCase);      //  remove to the first entry delimiter
                        sLogData = sLogData.Substring(iIndex + 50);
                        System.IO.File.WriteAllText(sPath, sLogData);
                    }
                }
                System.IO.File.AppendAllText(sPath, s);
            }
		}

		public static List<KeyValuePair<string,string>> GetDataFileVersions(Android.Content.Context context)
		{
			var kvList = new List<KeyValuePair<string, string>>();

			//	go through all the data and retrieve the version information
			string sPackagePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "packages");
			if (!Directory.Exists(sPackagePath))
			{
				// This returns null, not an empty list, when there is no packages folder, and
				// callers check for both.
				return null;
			}

			string[] localFiles = Directory.GetFiles(sPackagePath, "locations.*.xml");
			if (localFiles != null && localFiles.Length > 0)
			{
				string sFilename = Path.GetFileName(localFiles[0]);
				string[] sParts = sFilename.Split('.');
				// Only a name with exactly three parts gives a version. For example,
				// "locations.12.xml" gives "12" and "locations.1.2.xml" is skipped.
				if (sParts.Length == 3)
				{
					kvList.Add(new KeyValuePair<string, string>("location", sParts[1]));
				}
			}

			string[] localDirectories = Directory.GetDirectories(sPackagePath);
			string sProjectKey = ((AppDelegate)context.ApplicationContext).ProjectKey;
			if (localDirectories != null && localDirectories.Length > 0)
			{
				foreach (string sPackage in localDirectories)
				{
					string sBaseFolder = sPackage.Substring(sPackage.LastIndexOf('/') + 1);
					if (!string.IsNullOrEmpty(sBaseFolder))
					{
						// get any .1.xml file that is in the folder
						string[] sPackageFiles = Directory.GetFiles(sPackage, "*.mpkg.1.xml");
						if (sPackageFiles != null && sPackageFiles.Length > 0)
						{
							DateTime dt = File.GetLastWriteTime(sPackageFiles[0]);
							string sContents = File.ReadAllText(sPackageFiles[0]);
							// load the XML of that file to determine the package and version
							if (!string.IsNullOrEmpty(sContents))
							{
								int iIndex = sContents.IndexOf("<version>", StringComparison.CurrentCultureIgnoreCase);
								if (iIndex != -1)
								{
									// 9 is the length of "<version>".
									iIndex += 9;
									var iEnd = sContents.IndexOf("</version>", iIndex, StringComparison.CurrentCultureIgnoreCase);
									if (iEnd > iIndex)
									{
										var sVer = sContents.Substring(iIndex, iEnd - iIndex);
										// The write time is added in month/day/year hour:minute
										// form, with the minute padded to two digits.
										sVer = sVer + " (" + dt.Month.ToString() + "/" + dt.Day.ToString() + "/" + dt.Year.ToString() + " " + dt.Hour.ToString() + ":" + dt.Minute.ToString("00") + ")";
										// For example, the folder "ixnolor-v2" is reported as
										// "v2".
										sBaseFolder = sBaseFolder.Replace(DataFiles.PackageID + "-", "");
										kvList.Add(new KeyValuePair<string, string>(sBaseFolder, sVer));

                                    }
								}
							}
						}
					}
				}
			}

			return kvList;
		}
		#endregion
	}
}
