/*
 * Loads one installed content package from the app's personal folder into memory, answers lookups
 * over it, and provides static helpers for device preferences and remote logging. The constructor
 * only records the package ID. LoadContentData fills the option lists and Modules from
 * content.xml, and LoadMerchantData fills MerchantInfo from the first *omf.xml data file. The
 * lookup, JSON and DoesMenuDataExist methods only search what those loads added, so they return
 * nothing useful until the loads have run. SendLogData posts a query-string request
 * asynchronously: a failed request is appended to log.txt, and a later successful one calls
 * UnrollLogFile to replay the queued requests in order. The preference helpers all read and write
 * the application's default shared preferences.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Preferences;
using System.Collections.Generic;
using Android.Graphics;
using System.Xml;
using System.Net;
using Newtonsoft.Json;
using System.Text;
using System.ComponentModel;
using System.Globalization;

namespace ixnolor
{
    /// <summary>
    /// Holds the parsed state of the package whose files live under Personal/packages/&lt;package
    /// id&gt;-v2, plus static helpers that need only an Android context.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Base URL for both the log upload and the notification list; each request appends the app
        /// version ID and then its own path.
        /// </summary>
        public static string LogServer = "http://logs.example/vanity/1.0/";
        /// <summary>
        /// Set once by the constructor; every package path is built by appending "-v2" to it, so an
        /// ID of "abc" reads from the folder packages/abc-v2.
        /// </summary>
        private string m_sMainPackageID;

        /// <summary>
        /// Stays null until LoadMerchantData finds an omf file, so GetMerchantDataAsJSON serializes
        /// it as null before that.
        /// </summary>
        public MerchantInfo MerchantInfo;
        /// <summary>
        /// Created by the constructor with only AppVersionID set; GetConfigDataAsJSON serializes it
        /// as it stands.
        /// </summary>
        public ConfigData ConfigData;

        /// <summary>
        /// Null until LoadContentData runs; it then holds the text of /metadata/version, or "" when
        /// that file or node cannot be read.
        /// </summary>
        public string DataVersion = null;

        /// <summary>
        /// These five lists are only ever appended to, by LoadContentData, and nothing here clears
        /// them, so a second load adds a second copy and the Find-based lookups keep returning the
        /// first one.
        /// </summary>
        public List<Option> DashboardOptions = new List<Option>();
        public List<Option> DashboardMetadata = new List<Option>();
        public List<Option> ShellOptions = new List<Option>();
        public List<Option> Theme = new List<Option>();
        public List<Module> Modules = new List<Module>();

        /// <summary>
        /// Per-type cache for DoesMenuDataExist: null means the type has not been checked, and once
        /// set to true or false the later calls return it without touching the disk; nothing in
        /// this class resets them.
        /// </summary>
        public bool? MenuExists = null;
        public bool? ProductsExists = null;
        public bool? ServicesExists = null;
        public bool? SpecialsExists = null;
        public bool? EventsExists = null;


        /// <summary>
        /// Each value maps to a module type string ("va-menu", "va-products", "va-services",
        /// "va-specials", "va-events") and to a data file mask in DoesMenuDataExist and
        /// LoadMenuData.
        /// </summary>
        public enum MenuType { Menu, Products, Services, Specials, Events };

        /// <summary>
        /// The context must be an Android Context whose ApplicationContext is the AppDelegate;
        /// otherwise the casts throw InvalidCastException. No files are read here.
        /// </summary>
        public Data(string sMainPackageID, object context)
        {
            m_sMainPackageID = sMainPackageID;

            ConfigData = new ConfigData { AppVersionID = ((AppDelegate)((Context)context).ApplicationContext).AppVersionID };
        }

        /// <summary>
        /// Builds one GET-style URL from app, device, location and preference values and uploads an
        /// empty body to it without waiting; the outcome is handled later in the completion
        /// handler. Missing values are sent as the literal "nil".
        /// </summary>
        public static void SendLogData(int iModuleID, object context)
        {
            // A missing or empty token is sent as "nil", the same convention used below for email,
            // coordinates, logid and v2.
            string pushtoken = GetString("GCMToken", ((Context)context).ApplicationContext, "");
            if (string.IsNullOrEmpty(pushtoken))
                pushtoken = "nil";

            string sServer = LogServer;
            sServer += ((AppDelegate)((Context)context).ApplicationContext).AppVersionID + @"/dirnot3?";
            sServer += "deviceid=" + ((AppDelegate)((Context)context).ApplicationContext).DeviceID + "&";
            sServer += "pushtoken=" + pushtoken + "&";
            sServer += "businessid=" + ((AppDelegate)((Context)context).ApplicationContext).BusinessID.ToString() + "&";
            // GetInt returns 0 for an unset key, so a device that never picked a location sends
            // locationid=0.
            sServer += "locationid=" + GetInt("LocationID", context).ToString() + "&";
            // An empty stored email is sent as "nil"; otherwise the stored value is inserted into
            // the URL as it is.
            sServer += "email=" + (string.IsNullOrEmpty(GetString("email", context, "")) ? "nil" : GetString("email", context, "")) + "&";
            sServer += "osid=4&";

            // A value of exactly -1000 is sent as nil; any other value is written with the default
            // ToString, which uses the current culture's number format.
            if (((AppDelegate)((Context)context).ApplicationContext).CurrentLatitude != -1000)
                sServer += "latitude=" + ((AppDelegate)((Context)context).ApplicationContext).CurrentLatitude.ToString() + "&";
            else
                sServer += "latitude=nil&";

            if (((AppDelegate)((Context)context).ApplicationContext).CurrentLongitude != -1000)
                sServer += "longitude=" + ((AppDelegate)((Context)context).ApplicationContext).CurrentLongitude.ToString() + "&";
            else
                sServer += "longitude=nil&";

            if (((AppDelegate)((Context)context).ApplicationContext).CurrentAccuracy != -1000)
                sServer += "accuracy=" + ((AppDelegate)((Context)context).ApplicationContext).CurrentAccuracy.ToString() + "&";
            else
                sServer += "accuracy=nil&";

            // Joins brand, model and SDK level with "~", giving a value such as brand~model~28.
            sServer += "devinfo=" + Android.OS.Build.Brand + "~" + Android.OS.Build.Model + "~" + Android.OS.Build.VERSION.Sdk + "&";
            // The SDK string is parsed as an integer; below 23 the value is "Unknown", otherwise
            // Build.VERSION.BaseOs is sent. For example, Sdk "22" sends sysver=Unknown.
            sServer += "sysver=" + (int.Parse(Android.OS.Build.VERSION.Sdk) < 23 ? "Unknown" : Android.OS.Build.VERSION.BaseOs) + "&";
            // A module ID of 0 is sent as "nil", so 0 cannot be logged as a real ID.
            sServer += "logid=" + (iModuleID == 0 ? "nil" : iModuleID.ToString());

            // With fewer than two locations chloc is always 1; with two or more it follows the
            // LocationPicked preference, which defaults to false and so gives 0.
            if (DataFiles.LocationCount < 2)
                sServer += "&chloc=1";
            else
            {
                if (GetBool("LocationPicked", context, false))
                    sServer += "&chloc=1";
                else
                    sServer += "&chloc=0";
            }

            try
            {
                // Looks for the first data file version entry whose key ends in "v2" and sends the
                // first space-separated token of its value; a value of "12 extra" sends v2=12.
                List<KeyValuePair<string, string>> kvpList = DataFiles.GetDataFileVersions((Context)context);

                // With no match, Find returns a default pair whose Value is null, so the Split
                // below throws and the catch sends "nil" instead.
                KeyValuePair<string, string> foundKvp = kvpList.Find(o => o.Key.EndsWith("v2", StringComparison.CurrentCulture));
                sServer += "&v2=" + foundKvp.Value.Split(' ')[0];
            }
            catch (Exception)
            {
                sServer += "&v2=nil";
            }


            // A new client is created for each call; the handler captures sServer so the exact URL
            // can be queued if the upload fails.
            WebClient wc = new WebClient();
            wc.UploadStringCompleted += (sender, e) =>
            {
                // Success means no error and a body of exactly "OK". The || short-circuits, so
                // e.Result, which throws when an error is set, is only read when there was no
                // error.
                if (e.Error != null || !e.Result.Equals("OK"))
                {
                    string content = null;

                    // log.txt in the personal folder is the queue of failed URLs, one per line and
                    // each ending in "\n"; UnrollLogFile relies on that layout.
                    string sPath = (Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "log.txt"));
                    //And write this data into a file
                    if (File.Exists(sPath))
                    {
                        // The file is read, deleted and rewritten with the new line added, which
                        // has the same effect as an append. When no file exists, content stays
                        // null and null + string yields just the new line.
                        content = File.ReadAllText(sPath);
                        File.Delete(sPath);
                    }

                    content += sServer + "\n";
                    File.WriteAllText(sPath, content);
                }
                else
                    UnrollLogFile();
            };

            wc.UploadStringAsync(new Uri(sServer), "");
        }

        /// <summary>
        /// Replays the queued URLs from log.txt one by one with blocking uploads on the calling
        /// thread (here the completion handler). It stops at the first failure and rewrites the
        /// file with the unsent entries; when every entry goes through, it deletes the file.
        /// </summary>
        static void UnrollLogFile()
        {
            string path = (Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "log.txt"));
            if (File.Exists(path))
            {
                string content = File.ReadAllText(path);

                // An empty file is left in place and nothing is sent.
                if (content.Length == 0)
                    return;

                // Each entry ends in "\n", so the split yields one trailing empty element, which
                // iLength excludes: "a\nb\n" gives ["a","b",""] and iLength 2.
                string[] logs = content.Split('\n');

                int iLength = logs.Length - 1;

                // Text with no newline at all splits into a single element, giving iLength 0, so
                // the file is kept and nothing is sent.
                if (iLength <= 0)
                    return;

                for (int iIndx = 0; iIndx < iLength; iIndx++)
                {
                    WebClient wc = new WebClient();

                    try
                    {
                        // Blank entries are skipped and are not treated as failures.
                        if (logs[iIndx].Length > 0)
                        {
                            string reply = wc.UploadString(logs[iIndx], "");

                            // Any reply other than "OK" keeps the current entry and every later
                            // non-empty entry. With three entries and a failure on the second, the
                            // file is left holding the second and third.
                            if (!reply.Equals("OK"))
                            {
                                string newcontent = "";
                                // We weren't able to upload for some reason, lets save this data updated and return;
                                for (int iRest = iIndx; iRest < iLength; iRest++)
                                {
                                    if (logs[iRest].Length > 0)
                                        newcontent += logs[iRest] + "\n";
                                }

                                File.WriteAllText(path, newcontent);

                                // Return this episode and abandon the process
                                return;
                            }
                        }
                    }
                    catch (WebException)
                    {
                        string newcontent = "";
                        // We weren't able to upload for some reason, lets save this data updated and return;
                        for (int iRest = iIndx; iRest < iLength; iRest++)
                        {
                            if (logs[iRest].Length > 0)
                                newcontent += logs[iRest] + "\n";
                        }

                        File.WriteAllText(path, newcontent);

                        // Return this episode and abandon the process
                        return;
                    }
                }

                // We uploaded everything fine, lets just delete this file
                File.Delete(path);
            }
        }

        /// <summary>
        /// Downloads the notification list for this device and passes the deserialized list to the
        /// callback. The callback runs only when the download succeeds with a non-empty body; on
        /// error or an empty reply it is never called. The context must be an Activity whose
        /// Application is the AppDelegate.
        /// </summary>
        public static void GetNotifications(object context, Action<List<ANotification>> NotificationCallback)
        {
            // The URL is LogServer + version + "/notification/list/" + device ID. The push token
            // comes from the app object here, not from the "GCMToken" preference that SendLogData
            // reads.
            string sServer = LogServer + ((AppDelegate)((Activity)context).Application).AppVersionID + @"/notification/list/" + ((AppDelegate)((Activity)context).Application).DeviceID;

            if (!string.IsNullOrEmpty(((AppDelegate)((Activity)context).Application).PushToken))
                sServer += "/" + ((AppDelegate)((Activity)context).Application).PushToken;

            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    string data = e.Result;

                    if (!string.IsNullOrEmpty(data))
                    {
                        // Json.NET exceptions thrown here are not caught inside the handler.
                        List<ANotification> lstNotifications = JsonConvert.DeserializeObject<List<ANotification>>(data);

                        NotificationCallback(lstNotifications);
                    }
                }
            };

            wc.DownloadStringAsync(new Uri(sServer));
        }

        /// <summary>
        /// Like each setter below, this opens the default shared preferences for the application
        /// context, makes one change, and uses Commit, which writes synchronously, before disposing
        /// the editor and the preferences wrappers.
        /// </summary>
        public static void DeleteKey(string sID, object context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.Remove(sID);
            editor.Commit();
            editor.Dispose();
            prefs.Dispose();
        }

        public static void SetString(string sID, string sValue, object context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString(sID, sValue);
            editor.Commit();
            editor.Dispose();
            prefs.Dispose();
        }

        /// <summary>
        /// Returns sDefault, "" unless one is given, when the key is absent. The getters do not
        /// dispose the preferences object.
        /// </summary>
        public static string GetString(string sID, object context, string sDefault = "")
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);
            return prefs.GetString(sID, sDefault);
        }

        public static void SetInt(string sID, int iValue, object context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutInt(sID, iValue);
            editor.Commit();
            editor.Dispose();
            prefs.Dispose();
        }

        /// <summary>
        /// Returns 0 for a missing key. When the key holds a string, Android's getInt throws, and
        /// the catch parses that string instead, so a stored "42" reads as 42.
        /// </summary>
        public static int GetInt(string sID, object context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);

            try
            {
                return prefs.GetInt(sID, 0);
            }
            catch
            {
                // A stored string that is not an integer makes int.Parse throw FormatException out
                // of this method.
                return int.Parse(prefs.GetString(sID, "0"));
            }
        }

        /// <summary>
        /// The value is stored as a float, so precision drops to single precision; 0.1 reads back
        /// from GetDouble as about 0.100000001490116.
        /// </summary>
        public static void SetDouble(string sID, double dValue, object context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutFloat(sID, (float)dValue);
            editor.Commit();
            editor.Dispose();
            prefs.Dispose();
        }

        public static double GetDouble(string sID, object context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);
            // A missing key reads as 0.
            return prefs.GetFloat(sID, 0);
        }

        public static void SetBool(string sID, bool bValue, object context)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutBoolean(sID, bValue);
            editor.Commit();
            editor.Dispose();
            prefs.Dispose();
        }

        public static bool GetBool(string sID, object context, bool bDefault = false)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(((Context)context).ApplicationContext);
            // Returns bDefault, false unless one is given, when the key is absent.
            return prefs.GetBoolean(sID, bDefault);
        }

        /// <summary>
        /// Returns the title of the location whose ID matches the stored LocationID, reading the
        /// first locations.*.xml file directly under the packages folder rather than inside the
        /// package folder.
        /// </summary>
        public static string GetCurrentLocationTitle(object context)
        {
            int iCurrentLocationID = GetInt("LocationID", context);

            // 0 is what GetInt returns for an unset key, so no chosen location gives "None".
            if (iCurrentLocationID == 0)
                return "None";

            string sTitle = "";

            string sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "packages");
            // GetFiles throws DirectoryNotFoundException when the packages folder does not exist;
            // with no matching file the method returns "".
            string[] files = Directory.GetFiles(sPath, "locations.*.xml");

            if (files.Length == 0)
                return sTitle;

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(files[0]);

            XmlNodeList xNodeList = xDoc.SelectNodes("/locations/location");
            foreach (XmlNode node in xNodeList)
            {
                // Each location must have a numeric dto_location child and a title child; a
                // missing child or a non-numeric ID throws out of this method.
                int iID = int.Parse(node.SelectSingleNode("dto_location").InnerText);
                string sNodeTitle = string.IsNullOrEmpty(node.SelectSingleNode("title").InnerText) ? "" : node.SelectSingleNode("title").InnerText;

                if (iID == iCurrentLocationID)
                    return sNodeTitle;
            }

            // Reached when no location ID matches, which returns "".
            return sTitle;
        }

        /// <summary>
        /// Compares keys case-insensitively by lower-casing both sides, and returns the first
        /// match's text or null. A null sName throws.
        /// </summary>
        public string GetOptionByName(string sName)
        {
            Option opt = DashboardOptions.Find(delegate (Option o) { return o.Key.ToLower().Equals(sName.ToLower()); });
            if (opt != null)
                return opt.Text;
            else
                return null;
        }

        /// <summary>
        /// Same lookup as GetOptionByName, but over the dashboard metadata list.
        /// </summary>
        public string GetMetadataByName(string sName)
        {
            Option opt = DashboardMetadata.Find(delegate (Option o) { return o.Key.ToLower().Equals(sName.ToLower()); });
            if (opt != null)
                return opt.Text;
            else
                return null;
        }

        /// <summary>
        /// Case-insensitive on the type; returns an empty list, never null, when no module matches.
        /// </summary>
        public List<Module> GetModulesByType(string sType)
        {
            return Modules.FindAll(delegate (Module o) { return o.Type.ToLower().Equals(sType.ToLower()); });
        }

        /// <summary>
        /// Case-insensitive on the ID; returns null when nothing matches.
        /// </summary>
        public Module GetModuleById(string sID)
        {
            return Modules.Find(delegate (Module o) { return o.ID.ToLower().Equals(sID.ToLower()); });
        }

        /// <summary>
        /// Turns a dashboard option holding a package-relative path into an absolute path. For
        /// example, "img\\logo.png" becomes &lt;Personal&gt;/packages/&lt;id&gt;-v2/img/logo.png.
        /// </summary>
        public string GetOptionFileByName(string sName)
        {
            string sValue = GetOptionByName(sName);

            // A missing option returns null and an empty one returns "", both unchanged.
            if (!string.IsNullOrEmpty(sValue))
            {
                sValue = sValue.Replace("\\", "/");
                sValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "packages", m_sMainPackageID + "-v2", sValue);
            }

            return sValue;
        }

        public string GetConfigDataAsJSON()
        {
            return JsonConvert.SerializeObject(ConfigData);
        }

        /// <summary>
        /// Returns iDefault when the option is missing, empty or not an integer. For example, "7"
        /// gives 7 and "abc" gives iDefault.
        /// </summary>
        public int GetOptionIntByName(string sName, int iDefault = 0)
        {
            string sValue = GetOptionByName(sName);
            int iRetVal = iDefault;

            // TryParse sets iRetVal to 0 when it fails, so iDefault has to be restored here.
            if (!string.IsNullOrEmpty(sValue) && !int.TryParse(sValue, out iRetVal))
            {
                iRetVal = iDefault;
            }

            return iRetVal;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false", in any case, so a value such as "yes" or
        /// "1" falls back to bDefault.
        /// </summary>
        public bool GetOptionBoolByName(string sName, bool bDefault = false)
        {
            string sValue = GetOptionByName(sName);
            bool bRetVal = bDefault;

            if (!string.IsNullOrEmpty(sValue) && !bool.TryParse(sValue, out bRetVal))
            {
                bRetVal = bDefault;
            }

            return bRetVal;
        }

        /// <summary>
        /// Unlike the dashboard lookups, the key match here is exact and case-sensitive. With no
        /// match, Find returns null, reading .Text throws, and the empty catch turns that into a
        /// null result.
        /// </summary>
        public string GetShellOptionByName(string sName)
        {
            string sRetVal = null;

            try
            {
                sRetVal = ShellOptions.Find(o => o.Key.Equals(sName)).Text;
            }
            catch (Exception)
            {
            }

            return sRetVal;
        }

        /// <summary>
        /// Builds {"modules":[{"title":...,"id":...,"type":...}]} by string concatenation for every
        /// enabled module. A content module is left out when its data check fails.
        /// </summary>
        public string GetEnabledModuleTitlesAndIDsAsJSON()
        {
            Module[] arrModule = Modules.FindAll((o) => { return o.Enabled == true; }).ToArray();

            List<string> arrJson = new List<string>();

            foreach (Module module in arrModule)
            {
                // These calls go through DoesMenuDataExist, so the first JSON build also fills the
                // per-type existence caches.
                if (module.Type.Equals("va-services") && !DoesMenuDataExist(MenuType.Services))
                    continue;

                if (module.Type.Equals("va-products") && !DoesMenuDataExist(MenuType.Products))
                    continue;

                if (module.Type.Equals("va-specials") && !DoesMenuDataExist(MenuType.Specials))
                    continue;

                if (module.Type.Equals("va-menu") && !DoesMenuDataExist(MenuType.Menu))
                    continue;

                if (module.Type.Equals("va-events") && !DoesMenuDataExist(MenuType.Events))
                    continue;

                // The title comes from the module's first option whose key is "title" in any case;
                // a missing title is written as "".
                string sTitle = module.Options.Find(o => o.Key.ToLower().Equals("title"))?.Text;
                arrJson.Add("{\"title\":\"" + (string.IsNullOrEmpty(sTitle) ? "" : sTitle) + "\",\"id\":\"" + module.ID + "\",\"type\":\"" + module.Type + "\"}");
            }
            
            string sRetVal = "{\"modules\":[" + string.Join(",", arrJson) + "]}";

            return sRetVal;
        }

        /// <summary>
        /// Builds {"metadata":[{"key":...,"data":...}]} from the dashboard metadata, leaving out
        /// entries with empty text.
        /// </summary>
        public string GetDashboardMetadataAsJSON()
        {
            List<string> arrJson = new List<string>();

            foreach (Option o in DashboardMetadata)
            {
                if (!string.IsNullOrEmpty(o.Text))
                {
                    // Only single quotes in the data are changed, to \' , so "it's" is written as
                    // it\'s; keys are inserted as they are.
                    arrJson.Add("{\"key\":\"" + o.Key + "\",\"data\":\"" + o.Text.Replace("'", "\\'") + "\"}");
                }
            }

            string sRetVal = "{\"metadata\":[" + string.Join(",", arrJson) + "]}";
            return sRetVal;
        }

        /// <summary>
        /// Serializes with Json.NET; before LoadMerchantData has found a file, this yields "null".
        /// </summary>
        public string GetMerchantDataAsJSON()
        {
            return JsonConvert.SerializeObject(MerchantInfo);
        }

        /// <summary>
        /// Removes every "#" and reads the first six characters as three hex pairs. "#FF8000" gives
        /// 255, 128, 0; anything after the sixth character, such as an alpha pair, is ignored.
        /// </summary>
        public Color GetColorFromRGB(string sRGB)
        {
            // A string with fewer than six characters left makes Substring throw
            // ArgumentOutOfRangeException, and a non-hex pair makes int.Parse throw
            // FormatException.
            int iR = int.Parse(sRGB.Replace("#", "").Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            int iG = int.Parse(sRGB.Replace("#", "").Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            int iB = int.Parse(sRGB.Replace("#", "").Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

            return Color.Rgb(iR, iG, iB);
        }

        /// <summary>
        /// Returns null when the attribute is absent; a null node throws when its Attributes are
        /// read.
        /// </summary>
        public string GetNodeAttrString(XmlNode node, string sAttr)
        {
            if (node.Attributes[sAttr] == null)
                return null;

            return node.Attributes[sAttr].Value;
        }

        /// <summary>
        /// Absent means false; any value other than "false", in any case, means true, so "no", "0"
        /// and "" all give true.
        /// </summary>
        public bool GetNodeAttrBool(XmlNode node, string sAttr)
        {
            if (node.Attributes[sAttr] == null)
                return false;

            if (node.Attributes[sAttr].Value == null)
                return false;

            return (!node.Attributes[sAttr].Value.ToLower().Equals("false"));
        }


        /// <summary>
        /// Reads the package in two stages. The version from &lt;id&gt;-v2.mpkg.1.xml comes first,
        /// then content.xml is parsed into the dashboard, shell and theme option lists and into
        /// Modules. Any exception in the second stage ends parsing with no error, keeping every
        /// entry added before the failing node.
        /// </summary>
        public void LoadContentData()
        {
            string sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "packages", m_sMainPackageID + "-v2", m_sMainPackageID + "-v2.mpkg.1.xml");

            XmlDocument xDoc = new XmlDocument();
            try
            {
                // A missing file, malformed XML or a missing version node, which makes InnerText
                // throw on null, all leave DataVersion as "".
                xDoc.Load(sPath);

                XmlNode nVersion = xDoc.SelectSingleNode("/metadata/version");
                DataVersion = nVersion.InnerText;

            }
            catch (Exception)
            {
                DataVersion = "";
            }

            sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "packages", m_sMainPackageID + "-v2", "content.xml");

            try
            {
                string sXmlDoc = File.ReadAllText(sPath);
                // LoadXml replaces whatever the shared XmlDocument held from the metadata file.
                xDoc.LoadXml(sXmlDoc);

                XmlNodeList xNodeList = xDoc.SelectNodes("/content/shell/dashboard/options/option");
                foreach (XmlNode node in xNodeList)
                {
                    // Every option node needs a "key" attribute; a missing one throws and ends all
                    // remaining parsing through the outer catch.
                    DashboardOptions.Add(new Option { Key = node.Attributes["key"].Value, Text = node.InnerText });
                }

                xNodeList = xDoc.SelectNodes("/content/shell/dashboard/metadata/meta");
                foreach (XmlNode node in xNodeList)
                {
                    DashboardMetadata.Add(new Option { Key = node.Attributes["key"].Value, Text = node.InnerText });
                }

                xNodeList = xDoc.SelectNodes("/content/shell/options/option");
                foreach (XmlNode node in xNodeList)
                {
                    ShellOptions.Add(new Option { Key = node.Attributes["key"].Value, Text = node.InnerText });
                }

                xNodeList = xDoc.SelectNodes("/content/theme/options/option");
                foreach (XmlNode node in xNodeList)
                {
                    Theme.Add(new Option { Key = node.Attributes["key"].Value, Text = node.InnerText });
                }

                // Modules are processed in document order, and each one's type attribute is
                // matched with exact, case-sensitive comparisons.
                xNodeList = xDoc.SelectNodes("/content/module");
                foreach (XmlNode node in xNodeList)
                {
                    string sType = node.Attributes["type"].Value;

                    List<Option> arrOptionList = new List<Option>();
                    XmlNodeList xOptionNodeList = node.SelectNodes("options/option");
                    foreach (XmlNode optionNode in xOptionNodeList)
                    {
                        // Module option texts have backslashes changed to forward slashes, while
                        // dashboard, shell and theme options are kept as written.
                        arrOptionList.Add(new Option { Key = optionNode.Attributes["key"].Value, Text = optionNode.InnerText.Replace("\\", "/") });
                    }

                    // An HTML module is added only when it has an htmlmodule child. That child
                    // must carry a title attribute and an item child, or the resulting exception
                    // stops the whole load.
                    if (sType.Equals("va-html"))
                    {
                        HTMLModule m = new HTMLModule();

                        m.ID = node.Attributes["id"].Value;
                        m.Type = sType;
                        m.Options = arrOptionList;

                        XmlNode nModule = node.SelectSingleNode("htmlmodule");

                        if (nModule != null)
                        {
                            m.Title = nModule.Attributes["title"].Value;
                            string sRaw = GetNodeAttrString(nModule.SelectSingleNode("item"), "israw");
                            if (nModule.Attributes["isLoyalTree"] != null)
                                m.IsLoyalTree = nModule.Attributes["isLoyalTree"].Value.ToLower().Equals("yes") ? true : false;

                            m.IsRaw = GetNodeAttrBool(nModule.SelectSingleNode("item"), "israw");

                            m.HTML = nModule.SelectSingleNode("item").InnerText;

                            Modules.Add(m);
                        }
                    }
                    else if (sType.Equals("va-punchcards"))
                    {
                        // A punchcard module is always added, even with no cards. Each card needs
                        // id, folder and templatefolder attributes, and its folders get forward
                        // slashes.
                        PunchcardModule m = new PunchcardModule();

                        m.ID = node.Attributes["id"].Value;
                        m.Type = sType;
                        m.Options = arrOptionList;

                        XmlNodeList xCardNodeList = node.SelectNodes("cards/card");
                        foreach (XmlNode cardNode in xCardNodeList)
                        {
                            Punchcard p = new Punchcard();
                            p.ID = cardNode.Attributes["id"].Value;
                            p.Folder = cardNode.Attributes["folder"].Value.Replace("\\", "/");
                            p.TemplateFolder = cardNode.Attributes["templatefolder"].Value.Replace("\\", "/");

                            XmlNodeList xMetaNodeList = cardNode.SelectNodes("metadata/meta");
                            foreach (XmlNode metaNode in xMetaNodeList)
                            {
                                string sKey = metaNode.Attributes["key"].Value;
                                string sData = metaNode.InnerText;

                                if (!string.IsNullOrEmpty(sData))
                                    sData = sData.Replace("\"", "\\\"").Replace("'", "&#39;").Replace("\n", "").Replace("\r", "");

                                p.Metadata.Add(new Option { Key = sKey, Text = sData });
                            }

                            // Card options keep their text as written, with no slash conversion.
                            xOptionNodeList = cardNode.SelectNodes("options/option");
                            foreach (XmlNode optionNode in xOptionNodeList)
                            {
                                p.Options.Add(new Option { Key = optionNode.Attributes["key"].Value, Text = optionNode.InnerText });
                            }

                            m.Punchcards.Add(p);
                        }

                        Modules.Add(m);
                    }
                    else if (sType.Equals("va-url"))
                    {
                        URLModule m = new URLModule();

                        m.ID = node.Attributes["id"].Value;
                        m.Type = sType;
                        m.Options = arrOptionList;

                        XmlNode nURLModule = node.SelectSingleNode("urlmodule");

                        // Each URL attribute and child is optional here, but the check below drops
                        // the module unless fileid, url and full are all non-empty.
                        if (nURLModule != null)
                        {
                            if (nURLModule.Attributes["fileid"] != null)
                                m.FileID = nURLModule.Attributes["fileid"].Value;

                            if (nURLModule.Attributes["full"] != null)
                                m.Full = nURLModule.Attributes["full"].Value;

                            if (nURLModule.SelectSingleNode("url") != null)
                                m.URL = nURLModule.SelectSingleNode("url").InnerText;

                            if (nURLModule.SelectSingleNode("browser") != null)
                                m.Browser = nURLModule.SelectSingleNode("browser").InnerText;
                        }

                        if (!string.IsNullOrEmpty(m.FileID) && !string.IsNullOrEmpty(m.URL) && !string.IsNullOrEmpty(m.Full))
                        {
                            Modules.Add(m);
                        }
                    }
                    else if (sType.Equals("va-images"))
                    {
                        // Each "images" child becomes a gallery and needs a title attribute. Every
                        // gallery is kept, even an empty one, but the module is added only when at
                        // least one image in any gallery is valid.
                        ImageModule m = new ImageModule();

                        m.ID = node.Attributes["id"].Value;
                        m.Type = sType;
                        m.Options = arrOptionList;

                        int iImageCount = 0;
                        XmlNodeList xImageNodeList = node.SelectNodes("images");
                        foreach (XmlNode imageNode in xImageNodeList)
                        {
                            ImageGallery g = new ImageGallery();
                            g.Title = imageNode.Attributes["title"].Value;

                            XmlNodeList xChildImageNodeList = imageNode.SelectNodes("image");
                            foreach (XmlNode iNode in xChildImageNodeList)
                            {
                                Image i = new Image();
                                i.FileID = iNode.Attributes["fileid"].Value;
                                // fileid and full are read before the check, so an image node
                                // lacking either attribute throws and ends the whole load rather
                                // than being skipped.
                                i.Full = iNode.Attributes["full"].Value;

                                if (!string.IsNullOrEmpty(i.FileID) && !string.IsNullOrEmpty(i.Full))
                                {
                                    if (!string.IsNullOrEmpty(i.Full))
                                        i.Full = i.Full.Replace("\\", "/");

                                    i.Title = iNode.Attributes["title"] != null ? iNode.Attributes["title"].Value : null;
                                    i.Medium = iNode.Attributes["medium"] != null ? iNode.Attributes["medium"].Value : null;
                                    if (!string.IsNullOrEmpty(i.Medium))
                                        i.Medium = i.Medium.Replace("\\", "/");
                                    // Width and height are required on every kept image; title,
                                    // medium and youtubeid are optional and stay null when absent.
                                    i.Width = iNode.Attributes["width"].Value;
                                    i.Height = iNode.Attributes["height"].Value;
                                    i.YouTubeID = iNode.Attributes["youtubeid"] != null ? iNode.Attributes["youtubeid"].Value : null;

                                    g.Images.Add(i);

                                    iImageCount++;
                                }
                            }

                            m.Galleries.Add(g);
                        }
                        // For example, one gallery with no valid images and another with two gives
                        // a count of 2, so the module is added with both galleries, one of them
                        // empty.
                        if (iImageCount > 0)
                            Modules.Add(m);
                    }
                    else
                    {
                        // Every other type, including the menu, product, service, special and
                        // event types, becomes a plain Module holding only its ID, type and
                        // options.
                        Module m = new Module();

                        m.ID = node.Attributes["id"].Value;
                        m.Options = arrOptionList;
                        m.Type = sType;

                        Modules.Add(m);
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the child's text, or "" when the child is missing, where reading InnerText from
        /// a missing SelectSingleNode result throws.
        /// </summary>
        public string GetSafeNodeData(XmlNode node, string sNodeID)
        {
            string sRetVal = "";

            XmlNode nodeData = node.SelectSingleNode(sNodeID);
            if (nodeData == null)
                return sRetVal;

            sRetVal = nodeData.InnerText;

            if (sRetVal == null)
                sRetVal = "";

            return sRetVal;
        }

        /// <summary>
        /// Fills MerchantInfo from /omf/restaurant_info in the first *omf.xml under contents/data.
        /// It returns with MerchantInfo unchanged when there is no such file. A missing folder,
        /// element or required attribute throws out of this method, because nothing here catches.
        /// </summary>
        public void LoadMerchantData(object context)
        {
            XmlDocument xDoc = new XmlDocument();

            string sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "packages", m_sMainPackageID + "-v2", "contents", "data");
            string[] files = Directory.GetFiles(sPath, "*omf.xml");

            if (files.Length == 0)
                return;

            xDoc.Load(files[0]);
            XmlNode omfNode = xDoc.SelectSingleNode("/omf/restaurant_info");
            MerchantInfo merchantInfo = new MerchantInfo();

            // Each of these elements must exist, because InnerText is read from the
            // SelectSingleNode result without a null check.
            merchantInfo.MerchantName = omfNode.SelectSingleNode("restaurant_name").InnerText;
            merchantInfo.BusinessType = omfNode.SelectSingleNode("business_type").InnerText;
            merchantInfo.BriefDescription = omfNode.SelectSingleNode("brief_description").InnerText;
            merchantInfo.FullDescription = omfNode.SelectSingleNode("full_description").InnerText;
            merchantInfo.LocationID = omfNode.SelectSingleNode("location_id").InnerText;
            merchantInfo.Mobile = omfNode.SelectSingleNode("mobile").InnerText;
            merchantInfo.Longitude = omfNode.SelectSingleNode("longitude").InnerText;
            merchantInfo.Latitude = omfNode.SelectSingleNode("latitude").InnerText;
            merchantInfo.UTCOffset = omfNode.SelectSingleNode("utc_offset").InnerText;
            merchantInfo.Address1 = omfNode.SelectSingleNode("address_1").InnerText;
            merchantInfo.Address2 = omfNode.SelectSingleNode("address_2").InnerText;
            merchantInfo.City = omfNode.SelectSingleNode("city_town").InnerText;
            merchantInfo.State = omfNode.SelectSingleNode("state_province").InnerText;
            merchantInfo.ZipCode = omfNode.SelectSingleNode("postal_code").InnerText;
            merchantInfo.Country = omfNode.SelectSingleNode("country").InnerText;
            merchantInfo.Region = omfNode.SelectSingleNode("region_area").InnerText;
            merchantInfo.Phone = omfNode.SelectSingleNode("phone").InnerText;
            merchantInfo.Fax = omfNode.SelectSingleNode("fax").InnerText;
            merchantInfo.WebsiteURL = omfNode.SelectSingleNode("website_url").InnerText;

            XmlNode environmentNode = omfNode.SelectSingleNode("environment");

            merchantInfo.Environment.SeatingQty = environmentNode.SelectSingleNode("seating_qty").InnerText;
            merchantInfo.Environment.MaxGroupSize = environmentNode.SelectSingleNode("max_group_size").InnerText;
            merchantInfo.Environment.AgeLevelPreference = environmentNode.SelectSingleNode("age_level_preference").InnerText;
            merchantInfo.Environment.SmokingAllowed = environmentNode.SelectSingleNode("smoking_allowed").InnerText;
            merchantInfo.Environment.TakeoutAvailable = environmentNode.SelectSingleNode("takeout_available").InnerText;
            merchantInfo.Environment.DeliveryAvailable = environmentNode.SelectSingleNode("delivery_available").InnerText;
            merchantInfo.Environment.CateringAvailable = environmentNode.SelectSingleNode("catering_available").InnerText;
            merchantInfo.Environment.Reservations = environmentNode.SelectSingleNode("reservations").InnerText;
            merchantInfo.Environment.AlcoholType = environmentNode.SelectSingleNode("alcohol_type").InnerText;
            merchantInfo.Environment.MusicType = environmentNode.SelectSingleNode("music_type").InnerText;
            merchantInfo.Environment.PetsAllowed = environmentNode.SelectSingleNode("pets_allowed").InnerText;
            merchantInfo.Environment.WheelchairAccessible = environmentNode.SelectSingleNode("wheelchair_accessible").InnerText;
            merchantInfo.Environment.DressCode = environmentNode.SelectSingleNode("dress_code").InnerText;
            merchantInfo.Environment.CuisineType1 = environmentNode.SelectSingleNode("cuisine_type_primary").InnerText;
            merchantInfo.Environment.CuisineType2 = environmentNode.SelectSingleNode("cuisine_type_secondary").InnerText;
            XmlNodeList seatingLocations = environmentNode.SelectNodes("seating_locations/seating_location");
            if (seatingLocations != null)
            {
                foreach (XmlNode node in seatingLocations)
                {
                    merchantInfo.Environment.SeatingLocations.Add(node.InnerText);
                }
            }
            XmlNodeList acceptedCurrencies = environmentNode.SelectNodes("accepted_currencies/accepted_currency");
            if (acceptedCurrencies != null)
            {
                foreach (XmlNode node in acceptedCurrencies)
                {
                    merchantInfo.Environment.AcceptedCurrencies.Add(node.InnerText);
                }
            }
            merchantInfo.Environment.OnlineReservations = environmentNode.SelectSingleNode("online_reservations").InnerText;
            merchantInfo.Environment.OnlineOrdering = environmentNode.SelectSingleNode("online_ordering").InnerText;
            merchantInfo.Environment.Parking = environmentNode.SelectSingleNode("parking").InnerText;
            // display_amenities is the only environment field allowed to be missing; it becomes ""
            // through GetSafeNodeData.
            merchantInfo.Environment.DisplayAmenities = GetSafeNodeData(environmentNode, "display_amenities");
            XmlNodeList operatingDaysNodes = environmentNode.SelectNodes("operating_days/operating_day");
            if (operatingDaysNodes != null)
            {
                foreach (XmlNode node in operatingDaysNodes)
                {
                    OperatingDay opday = new OperatingDay();
                    // Each operating day needs day_of_week, open_time and close_time children.
                    opday.DayOfWeek = node.SelectSingleNode("day_of_week").InnerText;
                    opday.OpenTime = node.SelectSingleNode("open_time").InnerText;
                    opday.CloseTime = node.SelectSingleNode("close_time").InnerText;
                    merchantInfo.Environment.OperatingDays.Add(opday);
                }
            }
            XmlNodeList contactNodes = omfNode.SelectNodes("contacts/contact");
            if (contactNodes != null)
            {
                foreach (XmlNode node in contactNodes)
                {
                    Contact c = new Contact();
                    // A contact needs a "type" attribute. Its name, email and phone children are
                    // optional, and the matching fields stay unset when they are missing.
                    c.ContactType = node.Attributes["type"].Value;
                    if (node.SelectSingleNode("first_name") != null)
                        c.FirstName = node.SelectSingleNode("first_name").InnerText;
                    if (node.SelectSingleNode("last_name") != null)
                        c.LastName = node.SelectSingleNode("last_name").InnerText;
                    if (node.SelectSingleNode("email") != null)
                        c.Email = node.SelectSingleNode("email").InnerText;
                    if (node.SelectSingleNode("phone") != null)
                        c.Phone = node.SelectSingleNode("phone").InnerText;
                    merchantInfo.Contacts.Add(c);
                }
            }

            // The new object is published only after every field has been read, so a parse that
            // throws part way leaves any earlier MerchantInfo in place.
            MerchantInfo = merchantInfo;
        }

        /// <summary>
        /// Builds the items of one menu group, skipping items without a uid. Each image is embedded
        /// as base64 read from the package folder, so a caller gets image bytes without file
        /// access.
        /// </summary>
        private List<MenuItem> GetMenuItems(XmlNode menuGroup)
        {
            List<MenuItem> arrMenuItems = new List<MenuItem>();

            XmlNodeList items = menuGroup.SelectNodes("menu_items/menu_item");

            foreach (XmlNode item in items)
            {
                if (item.Attributes["uid"] == null)
                    continue;

                MenuItem mi = new MenuItem();
                mi.UID = item.Attributes["uid"].Value;
                // Every item copies its group's "name" attribute, which must exist.
                mi.GroupName = menuGroup.Attributes["name"].Value;

                if (item.SelectSingleNode("menu_item_name") != null)
                    mi.MenuItemName = item.SelectSingleNode("menu_item_name").InnerText;
                if (item.SelectSingleNode("menu_item_description") != null)
                    mi.MenuItemDescription = item.SelectSingleNode("menu_item_description").InnerText;
                if (item.SelectSingleNode("menu_item_price") != null)
                    mi.MenuItemPrice = item.SelectSingleNode("menu_item_price").InnerText;
                if (item.SelectSingleNode("menu_item_calories") != null)
                    mi.MenuItemCalories = item.SelectSingleNode("menu_item_calories").InnerText;

                XmlNodeList images = item.SelectNodes("menu_item_image_urls/menu_item_image_url");
                if (images != null)
                {
                    foreach (XmlNode imgNode in images)
                    {
                        MenuItemImage i = new MenuItemImage();
                        // Each image URL node needs a "type" attribute; width and height are
                        // optional.
                        i.Type = imgNode.Attributes["type"].Value;

                        if (imgNode.Attributes["width"] != null)
                            i.Width = imgNode.Attributes["width"].Value;

                        if (imgNode.Attributes["height"] != null)
                            i.Height = imgNode.Attributes["height"].Value;

                        i.URL = imgNode.InnerText;

                        // Important piece of code to convert image into a raw base64 string

                        if (!string.IsNullOrEmpty(i.URL))
                        {
                            i.URL = i.URL.Replace("\\", "/");

                            // The extension without its dot becomes Base64Type, so "img\\dish.png"
                            // gives "png". A file with no extension makes Substring(1) on ""
                            // throw.
                            string sExtension = Path.GetExtension(i.URL);
                            string sImagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "packages", m_sMainPackageID + "-v2", i.URL);

                            if (File.Exists(sImagePath))
                            {
                                byte[] imageArray = File.ReadAllBytes(sImagePath);
                                i.Base64 = Convert.ToBase64String(imageArray);
                                i.Base64Type = sExtension.Substring(1);
                            }
                            else
                                i = null;
                        }

                        if (i != null)
                            mi.MenuItemImages.Add(i);
                    }
                }

                arrMenuItems.Add(mi);

            }

            return arrMenuItems;
        }

        /// <summary>
        /// Each group needs name and uid attributes and menu_group_description and menu_group_note
        /// children.
        /// </summary>
        private List<MenuItemGroup> GetMenuItemGroups(XmlNode menuNode)
        {
            List<MenuItemGroup> arrMenuItemGroups = new List<MenuItemGroup>();

            XmlNodeList menuGroups = menuNode.SelectNodes("menu_groups/menu_group");

            foreach (XmlNode menuGroup in menuGroups)
            {
                MenuItemGroup mig = new MenuItemGroup();
                mig.Name = menuGroup.Attributes["name"].Value;
                mig.UID = menuGroup.Attributes["uid"].Value;
                mig.MenuGroupDescription = menuGroup.SelectSingleNode("menu_group_description").InnerText;
                mig.MenuGroupNote = menuGroup.SelectSingleNode("menu_group_note").InnerText;

                mig.MenuItems = GetMenuItems(menuGroup);

                arrMenuItemGroups.Add(mig);
            }

            return arrMenuItemGroups;

        }

        /// <summary>
        /// Each menu needs name, uid and language attributes and menu_description and menu_note
        /// children; it is built with its groups and their items.
        /// </summary>
        private List<Menu> GetMenus(XmlNodeList menuNodes)
        {
            List<Menu> arrMenus = new List<Menu>();

            foreach (XmlNode menuNode in menuNodes)
            {
                Menu m = new Menu();
                m.Name = menuNode.Attributes["name"].Value;
                m.MenuDescription = menuNode.SelectSingleNode("menu_description").InnerText;
                m.MenuNote = menuNode.SelectSingleNode("menu_note").InnerText;
                m.UID = menuNode.Attributes["uid"].Value;
                m.Language = menuNode.Attributes["language"].Value;

                m.MenuItemGroups = GetMenuItemGroups(menuNode);

                arrMenus.Add(m);
            }
            return arrMenus;
        }

        /// <summary>
        /// Reports whether the content type has data, and caches the answer. The type counts only
        /// when the first module of that type is enabled, a matching data file exists, and a line
        /// of that file contains the expected tag.
        /// </summary>
        public bool DoesMenuDataExist(Data.MenuType iMenuType)
        {
            if (iMenuType == Data.MenuType.Menu && MenuExists != null)
                return MenuExists.Value;

            if (iMenuType == Data.MenuType.Products && ProductsExists != null)
                return ProductsExists.Value;

            if (iMenuType == Data.MenuType.Services && ServicesExists != null)
                return ServicesExists.Value;

            if (iMenuType == Data.MenuType.Specials && SpecialsExists != null)
                return SpecialsExists.Value;

            if (iMenuType == Data.MenuType.Events && EventsExists != null)
                return EventsExists.Value;



            string sType = null;

            if (iMenuType == Data.MenuType.Menu)
                sType = "va-menu";
            if (iMenuType == Data.MenuType.Products)
                sType = "va-products";
            if (iMenuType == Data.MenuType.Services)
                sType = "va-services";
            if (iMenuType == Data.MenuType.Specials)
                sType = "va-specials";
            if (iMenuType == Data.MenuType.Events)
                sType = "va-events";

            List<Module> modules = GetModulesByType(sType);

            // Only modules[0] is checked, so a first module of the type that is disabled gives
            // false even when a later one of the same type is enabled.
            if (modules == null || modules.Count == 0 || !modules[0].Enabled)
            {
                if (iMenuType == Data.MenuType.Menu)
                    MenuExists = false;
                if (iMenuType == Data.MenuType.Products)
                    ProductsExists = false;
                if (iMenuType == Data.MenuType.Services)
                    ServicesExists = false;
                if (iMenuType == Data.MenuType.Specials)
                    SpecialsExists = false;
                if (iMenuType == Data.MenuType.Events)
                    EventsExists = false;
                return false;
            }

            string sPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", m_sMainPackageID + "-v2", "contents", "data");

            string sDefMask = null;
            if (iMenuType == Data.MenuType.Menu)
                sDefMask = "*omf.xml";
            if (iMenuType == Data.MenuType.Products)
                sDefMask = "*products.xml";
            if (iMenuType == Data.MenuType.Services)
                sDefMask = "*services.xml";
            if (iMenuType == Data.MenuType.Specials)
                sDefMask = "*specials.xml";
            if (iMenuType == Data.MenuType.Events)
                sDefMask = "*events.xml";

            // Directory.GetFiles throws when contents/data does not exist, and the cache is then
            // left unset.
            string[] files = Directory.GetFiles(sPath, sDefMask);
            if (files.Length == 0)
            {
                if (iMenuType == Data.MenuType.Menu)
                    MenuExists = false;
                if (iMenuType == Data.MenuType.Products)
                    ProductsExists = false;
                if (iMenuType == Data.MenuType.Services)
                    ServicesExists = false;
                if (iMenuType == Data.MenuType.Specials)
                    SpecialsExists = false;
                if (iMenuType == Data.MenuType.Events)
                    EventsExists = false;
                return false;
            }

            using (StreamReader reader = new StreamReader(files[0]))
            {
                // The file is scanned as plain text, so the tag must appear exactly; a line like
                // "<menus version=...>" does not match "<menus>".
                string line = reader.ReadLine();

                while (line != null)
                {
                    // "<menus>" counts only for the four menu-like types, so it is ignored while
                    // checking Events.
                    if ((iMenuType == Data.MenuType.Menu || iMenuType == Data.MenuType.Products || iMenuType == Data.MenuType.Services || iMenuType == Data.MenuType.Specials) && line.IndexOf("<menus>") != -1)
                    {
                        if (iMenuType == Data.MenuType.Menu)
                            MenuExists = true;
                        if (iMenuType == Data.MenuType.Products)
                            ProductsExists = true;
                        if (iMenuType == Data.MenuType.Services)
                            ServicesExists = true;
                        if (iMenuType == Data.MenuType.Specials)
                            SpecialsExists = true;
                        return true;
                    }
                    else if (line.IndexOf("<event>") != -1)
                    {
                        if (iMenuType == Data.MenuType.Events)
                            EventsExists = true;
                        return true;
                    }

                    line = reader.ReadLine();
                }
            }

            // No tag was found in the whole file, so false is cached.
            if (iMenuType == Data.MenuType.Menu)
                MenuExists = false;
            if (iMenuType == Data.MenuType.Products)
                ProductsExists = false;
            if (iMenuType == Data.MenuType.Services)
                ServicesExists = false;
            if (iMenuType == Data.MenuType.Specials)
                SpecialsExists = false;
            if (iMenuType == Data.MenuType.Events)
                EventsExists = false;
            return false;
        }

        /// <summary>
        /// Maps a module type string to the enum check. Any other type returns true, so the JSON
        /// builder and callers treat modules like "va-html" as always having data.
        /// </summary>
        public bool DoesMenuDataExist(string sType)
        {
            if (sType.Equals("va-menu"))
                return DoesMenuDataExist(Data.MenuType.Menu);

            if (sType.Equals("va-products"))
                return DoesMenuDataExist(Data.MenuType.Products);

            if (sType.Equals("va-services"))
                return DoesMenuDataExist(Data.MenuType.Services);

            if (sType.Equals("va-specials"))
                return DoesMenuDataExist(Data.MenuType.Specials);

            if (sType.Equals("va-events"))
                return DoesMenuDataExist(Data.MenuType.Events);

            return true;
        }

        /// <summary>
        /// Loads the menus of a menu-like type from the first matching data file. It returns null
        /// when there is no file, an empty list when the file has no /omf/menus, and the parsed
        /// menus otherwise.
        /// </summary>
        public List<Menu> LoadMenuData(Data.MenuType iMenuType)
        {
            // Only 4 types of menus and no events ;)

            string sPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", m_sMainPackageID + "-v2", "contents", "data");

            // Events has no mask here, so sDefMask stays null for it and Directory.GetFiles throws
            // ArgumentNullException.
            string sDefMask = null;
            if (iMenuType == MenuType.Menu)
                sDefMask = "*omf.xml";
            if (iMenuType == MenuType.Products)
                sDefMask = "*products.xml";
            if (iMenuType == MenuType.Services)
                sDefMask = "*services.xml";
            if (iMenuType == MenuType.Specials)
                sDefMask = "*specials.xml";

            string[] files = Directory.GetFiles(sPath, sDefMask);
            if (files.Length == 0)
                return null;

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(files[0]);

            List<Menu> arrMenu = new List<Menu>();

            // Products, services and specials files are read with the same /omf/menus/menu layout
            // as the main omf file.
            if (xDoc.SelectSingleNode("/omf") != null && xDoc.SelectSingleNode("/omf/menus") != null)
            {
                XmlNodeList menus = xDoc.SelectNodes("/omf/menus/menu");

                arrMenu = GetMenus(menus);
            }

            return arrMenu;
        }

        /// <summary>
        /// Returns null when there is no events file. Otherwise it returns every calendar from the
        /// first *events.xml, each filled with its upcoming events from the same document.
        /// </summary>
        public List<Calendars> LoadCalendarData()
        {
            string sPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages", m_sMainPackageID + "-v2", "contents", "data");
            string[] files = Directory.GetFiles(sPath, "*events.xml");
            if (files.Length == 0)
                return null;

            List<Calendars> calendars = new List<Calendars>();
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(files[0]);
            XmlNodeList nNodeCalendars = xDoc.SelectNodes("/events/calendars/calendar");

            if (nNodeCalendars != null)
            {
                foreach (XmlNode nCalendar in nNodeCalendars)
                {
                    Calendars c = new Calendars();
                    // Each calendar needs name, id, timezoneUtcOffset and timezoneLabel
                    // attributes.
                    c.Name = nCalendar.Attributes["name"].Value;
                    c.ID = nCalendar.Attributes["id"].Value;
                    c.TimeZoneOffset = nCalendar.Attributes["timezoneUtcOffset"].Value;
                    c.TimeZoneLabel = nCalendar.Attributes["timezoneLabel"].Value;

                    c.Events = GetEvents(xDoc, c.ID);

                    calendars.Add(c);
                }
            }

            return calendars;
        }

        /// <summary>
        /// Collects the events of one calendar that fall between now and one month from now, sorted
        /// by time.
        /// </summary>
        public List<CalendarEvent> GetEvents(XmlDocument xDoc, string sID)
        {
            List<CalendarEvent> calendarEvents = new List<CalendarEvent>();

            // Computed once, so every event is tested against the same upper bound.
            DateTime dtMonthAhead = DateTime.Now.AddMonths(1);

            // contains() is a substring test, so a calendar with ID "1" also picks up events whose
            // calendarId is "12".
            XmlNodeList nNodeEvents = xDoc.SelectNodes("/events/event[contains(calendarId,'" + sID + "')]");
            if (nNodeEvents != null)
            {
                foreach (XmlNode nEvent in nNodeEvents)
                {
                    CalendarEvent ce = new CalendarEvent();

                    // We need to filter that this event is prior to all other events in the future so we'll add the calendarid to it just to be sure
                    ce.CalendarID = sID;
                    // Each event needs eventId, title, description, longdescription and when
                    // children.
                    ce.EventID = nEvent.SelectSingleNode("eventId").InnerText;
                    ce.Title = nEvent.SelectSingleNode("title").InnerText;
                    ce.Description = nEvent.SelectSingleNode("description").InnerText;
                    ce.LongDescription = nEvent.SelectSingleNode("longdescription").InnerText;

                    string rawDateString = nEvent.SelectSingleNode("when").InnerText;
                    // Parsed with the current culture. A value with no offset has unspecified
                    // kind, which ToLocalTime below treats as UTC and shifts into the device's
                    // zone; a value with an offset is already local after parsing and is not
                    // shifted again.
                    DateTime newDate = DateTime.Parse(rawDateString);
                    DateTime.SpecifyKind(newDate, DateTimeKind.Utc);

                    newDate = newDate.ToLocalTime();

                    // Written as zero-padded yyyy-MM-ddTHH:mm:ss in local time. That fixed width
                    // makes string order match time order, which the sort below relies on.
                    ce.When = newDate.Year.ToString("D4") + "-" + newDate.Month.ToString("D2") + "-" + newDate.Day.ToString("D2") + "T" + newDate.Hour.ToString("D2") + ":" + newDate.Minute.ToString("D2") + ":" + newDate.Second.ToString("D2");
                    // Converts to a 12-hour clock: hour 0 shows as 12 AM, 12 as 12 PM and 13 as 1
                    // PM, with minutes padded to two digits. The day and month names come from the
                    // current culture.
                    ce.LongDate = newDate.ToString("dddd") + ", " + newDate.ToString("MMMM") + " " + newDate.Day.ToString() + ", " + newDate.Year.ToString() + " " + (newDate.Hour > 12 ? (newDate.Hour - 12).ToString() : (newDate.Hour == 0 ? "12" : newDate.Hour.ToString())) + ":" + newDate.Minute.ToString("00") + (newDate.Hour >= 12 ? " PM" : " AM");

                    // Events earlier than now, or at or after the one-month bound, are dropped.
                    if (newDate.CompareTo(DateTime.Now) >= 0 && newDate < dtMonthAhead)
                        calendarEvents.Add(ce);
                }
            }

            // Sorting compares the fixed-width When strings, which puts the events in time order.
            if (calendarEvents.Count > 1)
                calendarEvents.Sort(delegate (CalendarEvent e1, CalendarEvent e2) { return e1.When.CompareTo(e2.When); });

            return calendarEvents;
        }
    }
}
