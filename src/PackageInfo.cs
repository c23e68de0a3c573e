/*
 * Plain property-only data types for packages: a local package record, a remote package entry, and
 * a description that groups remote entries with a location-file string.
 */
using System;
using System.Collections.Generic;

namespace ixnolor
{
    public class PackageInfo
    {
        public string ID { get; set; }
        public string Version { get; set; }
        public string URL { get; set; }
        public string Locations { get; set; }
        public int Size { get; set; }
    }


	public class RemotePackageInfo
	{
		public string Title { get; set; }
		public string Version { get; set; }
		public string URL { get; set; }
		public DateTime datetime { get; set; }

		public int Size { get; set; }
	}

	public class RemotePackageDescription
	{
		public string LocationFile { get; set; }
		/// <summary>
		/// Has no initializer, so it stays null until a caller assigns a list.
		/// </summary>
		public List<RemotePackageInfo> Packages { get; set; }
	}

}
