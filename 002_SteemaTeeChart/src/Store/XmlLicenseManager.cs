/*
 * Checks a license XML document by verifying an RSA SHA-256 signature over its License element,
 * then requiring a Chart type and instance, a matching assembly name and a build date no later
 * than the expiry date; it returns an XmlLicense or null.
 */
using System;
using Steema.TeeChart.Drawing;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Steema.TeeChart.Store
{
	class XmlLicenseManager
	{
		string NodeToString(XmlNode node, int indentation)
		{
			using (var sw = new StringWriter())
			{
				using (var xw = XmlWriter.Create(sw, new XmlWriterSettings { Indent = true }))
				{
					node.WriteTo(xw);
				}
				return sw.ToString();
			}
		}


		internal ILicense Validate(XmlReader licenseKey, Type type, object instance)
		{

			var xml = XElement.Load(licenseKey);
			// The License element is serialized without formatting so its bytes match the signed
			// text, and any whitespace change makes verification fail.
			var licenseText = xml.Element("License").ToString(SaveOptions.DisableFormatting);
			var signedData = Encoding.UTF8.GetBytes(licenseText);
			var signValue = Convert.FromBase64String(xml.Element("Signature").Element("SignatureValue").Value);
			var cspBlob = Convert.FromBase64String(xml.Element("Signature").Element("RSAKeys").Value);
			var rsa = new RSACryptoServiceProvider();
			rsa.ImportCspBlob(cspBlob);

			if (rsa.VerifyData(signedData, CryptoConfig.MapNameToOID("SHA256"), signValue))
			{
				// Only an exact Chart type and instance pass, so a subclass of Chart returns null.
				if (type.Equals(typeof(Chart)) && instance.GetType().Equals(typeof(Chart)))
				{
					if (xml.Element("License").Elements("Assembly").Attributes("name").Any(i => i.Value.Equals(Utils.Name, StringComparison.CurrentCultureIgnoreCase)))
					{
						var v = xml.Element("License").Attribute("expireDate").Value;
						// expireDate is read as four year digits followed by two month digits and
						// two day digits.
						int year = Convert.ToInt32(v.Substring(0, 4));
						int month = Convert.ToInt32(v.Substring(4, 2));
						int day = Convert.ToInt32(v.Substring(6, 2));
						var expireDate = new DateTime(year, month, day);
						// The second, third and fourth dot-separated parts of the version string
						// are taken as year, month and day and compared with the expiry date.
						var currentVersion = Utils.Version.Split('.');
						year = Convert.ToInt32(currentVersion[1]);
						month = Convert.ToInt32(currentVersion[2]);
						day = Convert.ToInt32(currentVersion[3]);
						// A build dated on the expiry day itself still passes.
						if (new DateTime(year, month, day) <= expireDate)
						{
							var license = new XmlLicense();

							license.Name = Utils.Name;
							license.Version = Utils.Version;
							license.Type = xml.Element("License").Element("Product").Attribute("name").Value;
							license.Licensee = xml.Element("License").Element("Licensee").Attribute("name").Value;
							return license;
						}
					}
				}
			}
			return null;
		}
	}
}
