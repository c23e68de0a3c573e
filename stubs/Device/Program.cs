// Stand-in for the phone: the host's part and no more. Installs the app (a fresh data folder unless
// --data is given), launches it, prints the screen, then reads one touch a line from standard input
// and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Android;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string sData = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data") sData = args[i + 1];
            }
            Host.Install(Assembly.Load("ixnolor"), sData);
            Console.WriteLine("device data folder: " + Host.DataDir);
            Host.Launch();
            Console.Write(Host.Screen());

            string sLine;
            while ((sLine = Console.ReadLine()) != null)
            {
                sLine = sLine.Trim();
                if (sLine.Length == 0) continue;
                Console.WriteLine("> " + sLine);
                if (sLine == "quit") break;
                string sAnswer = Touch(sLine);
                if (sAnswer != null) Console.WriteLine(sAnswer);
                Console.Write(Host.Screen());
            }
            return 0;
        }

        private static string Touch(string sLine)
        {
            List<string> words = Split(sLine);
            string sRest = sLine.IndexOf(' ') < 0 ? "" : sLine.Substring(sLine.IndexOf(' ') + 1);
            switch (words[0])
            {
                case "tap":
                    bool bTapped = sRest.StartsWith("#") ? Host.TapId(int.Parse(sRest.Substring(1))) : Host.Tap(sRest);
                    return bTapped ? null : "(nothing to tap: " + sRest + ")";
                case "type":
                    int iId = int.Parse(words[1].TrimStart('#'));
                    string sText = sRest.IndexOf(' ') < 0 ? "" : sRest.Substring(sRest.IndexOf(' ') + 1);
                    return Host.Type(iId, sText) ? null : "(no field #" + iId + ")";
                case "back":
                    Host.Back();
                    return null;
                case "link":
                    return Host.Link(sRest) ? null : "(no page)";
                case "js":
                    return "= " + (Host.Js(words[1], words.GetRange(2, words.Count - 2).ToArray()) ?? "null");
                case "scroll":
                    return Host.Scroll(int.Parse(words[1])) ? null : "(no cards to swipe)";
                case "scan":
                    return Host.Scan(sRest) ? null : "(no camera open)";
                case "gps":
                    Host.SetGps(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
                    return null;
                case "deny":
                    Host.Deny("android.permission." + words[1].ToUpperInvariant());
                    return null;
                case "network":
                    Host.SetNetwork(words[1] == "on");
                    return null;
                case "wait":
                    System.Threading.Thread.Sleep(int.Parse(words[1]));
                    Host.WaitIdle();
                    return null;
                case "screen":
                    return null;
            }
            return "(unknown: tap TEXT | tap #ID | type #ID TEXT | back | link URL | js NAME.METHOD ARG… | scroll N | scan TEXT | gps LAT LNG | deny PERMISSION | network on|off | wait MS | screen | quit)";
        }

        // Words split at spaces; "double quotes" keep spaces inside one word.
        private static List<string> Split(string s)
        {
            List<string> words = new List<string>();
            StringBuilder sb = new StringBuilder();
            bool bQuoted = false;
            foreach (char c in s)
            {
                if (c == '"') { bQuoted = !bQuoted; continue; }
                if (c == ' ' && !bQuoted)
                {
                    if (sb.Length > 0) { words.Add(sb.ToString()); sb.Clear(); }
                    continue;
                }
                sb.Append(c);
            }
            if (sb.Length > 0) words.Add(sb.ToString());
            return words;
        }
    }
}
