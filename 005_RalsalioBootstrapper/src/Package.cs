using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace Ralsalio.Bootstrapper
{
    /// <summary>
    /// A package of the bundle as the bootstrapper application data describes it, with the state
    /// detection found it in.
    /// </summary>
    public class Package
    {
        public String PackageId { get; set; }
        public String DisplayName { get; set; }
        public Boolean Compressed { get; set; }
        public PackageState State { get; set; }
        public String PayloadDownloadUrl { get; set; }
        /// <summary>
        /// Bytes to download for the package: the sum of its payloads' sizes.
        /// </summary>
        public String PayloadDownloadSize { get; set; }

        /// <summary>
        /// This reads the WixPackageProperties element of the package and its WixPayloadProperties
        /// elements from the bootstrapper application data. A package the data does not list keeps
        /// its id as its name.
        /// </summary>
        public static Package Bloom(XDocument BootstrapperDocument, String PackageId)
        {
            XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
            Package Package = new Package() { PackageId = PackageId, DisplayName = PackageId };
            if (BootstrapperDocument == null)
            {
                return Package;
            }

            XElement Properties = BootstrapperDocument.Descendants(ns + "WixPackageProperties").Where(Node => (String) Node.Attribute("Package") == PackageId).FirstOrDefault();
            if (Properties != null)
            {
                Package.DisplayName = (String) Properties.Attribute("DisplayName") ?? PackageId;
                Package.Compressed = (String) Properties.Attribute("Compressed") == "yes";
            }

            var Payloads = BootstrapperDocument.Descendants(ns + "WixPayloadProperties").Where(Node => (String) Node.Attribute("Package") == PackageId).ToList();
            Package.PayloadDownloadUrl = Payloads.Select(Node => (String) Node.Attribute("DownloadUrl")).Where(Url => !String.IsNullOrEmpty(Url)).FirstOrDefault();
            Package.PayloadDownloadSize = Payloads.Select(Node => long.Parse((String) Node.Attribute("Size") ?? "0")).Sum().ToString();

            return Package;
        }
    }
}
