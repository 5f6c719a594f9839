using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Resources;


using System.Reflection;

namespace Steema.TeeChart.Store
{
	/// <summary>
	/// License provider: searches for a valid license in the environment variable passed
	/// </summary>
	public class TeeFileLicenseProvider : ILicenseProvider
	{
		/// <summary>
		/// Environment variable: a string that contains the path of the license xml to load
		/// </summary>
		internal static string EnvironmentVariable
		{
			get;set;
		}

		public static void Init()
		{
		}

		/// <summary>
		/// Verifies the license stream
		/// </summary>
		/// <param name="stream">The license stream</param>
		/// <param name="type">The type of instance</param>
		/// <param name="instance">The instance</param>
		/// <returns></returns>
		ILicense ValidateStream(Stream stream, Type type, object instance)
		{
			XmlTextReader reader;
			using (StreamReader streamReader = new StreamReader(stream))
			{
				var valueString = streamReader.ReadToEnd();
				byte[] data = Convert.FromBase64String(valueString);

				reader = new XmlTextReader(new StringReader(System.Text.Encoding.UTF8.GetString(data)));
				reader.XmlResolver = null;
			}

			reader.WhitespaceHandling = WhitespaceHandling.None;
			XmlLicenseManager xmlLicenseManager = new XmlLicenseManager();
			ILicense license = null;
			try
			{
				license = xmlLicenseManager.Validate(reader, type, instance);
			}
			catch
			{
			}
			return license;
		}

		/// <summary>
		/// Verifies the resources
		/// </summary>
		/// <param name="resxPath">The path of the resx file</param>
		/// <param name="type">The type of instance</param>
		/// <param name="instance">The instance</param>
		/// <returns></returns>
		ILicense ProcessResX(string resxPath, Type type, object instance)
		{
			Stream stream = File.OpenRead(resxPath);
			return ProcessResX(stream, type, instance);
		}

		/// <summary>
		/// Verifies the resources
		/// </summary>
		/// <param name="resxStream">The stream of the resx id</param>
		/// <param name="type">The type of instance</param>
		/// <param name="instance">The instance</param>
		/// <returns></returns>
		ILicense ProcessResX(Stream resxStream, Type type, object instance)
		{
			ResourceReader resourceReader = new ResourceReader(resxStream);
			
			string resourceType;
			byte[] data;
			resourceReader.GetResourceData("TeeChart", out resourceType, out data);
			
			byte[] stripedData = new byte[data.Length - 4];
			Array.Copy(data, 4, stripedData, 0, stripedData.Length);
			MemoryStream stream = new MemoryStream(stripedData) { Position = 0 };

			return ValidateStream(stream, type, instance);
		}

		ILicense ProcessLocalResources(string dllPath, Type type, object instance)
		{
			Assembly assembly = Assembly.LoadFile(dllPath);
			return ProcessResX(assembly.GetManifestResourceStream("steema.resources"), type, instance);
		}

		/// <summary>
		/// Verification of the license
		/// </summary>
		/// <param name="type">The type of instance</param>
		/// <param name="instance">The instance</param>
		/// <returns></returns>
		public ILicense GetLicense(Type type, object instance)
		{

			ILicense license = null;

			Chart c = instance as Chart;
			string fileName = "TeeChart.licenses";

			if (c != null && c.Parent != null)
			{
				if (LicenseManager.UsageMode == LicenseUsageMode.Designtime || c.Parent.IsDesignMode)
				{
					string path = Environment.GetEnvironmentVariable(EnvironmentVariable, EnvironmentVariableTarget.User);
					if (path != null)
					{
						foreach (string p in path.Split(new char[] { ';' }))
						{
							if (File.Exists(p))
							{
								license = ValidateStream(File.OpenRead(p), type, instance);
								if (license != null)
								{
									break;
								}
							}
						}
					}
					return license;
				}
			}
			try
			{

				XmlTextReader reader;
				using (StreamReader streamReader = new StreamReader(Android.App.Application.Context.Assets.Open(fileName)))
				{
					var valueString = streamReader.ReadToEnd();
					byte[] data = Convert.FromBase64String(valueString);

					reader = new XmlTextReader(new StringReader(System.Text.Encoding.UTF8.GetString(data)));
					reader.XmlResolver = null;
				}
				XmlLicenseManager xmlLicenseManager = new XmlLicenseManager();
				try
				{
					license = xmlLicenseManager.Validate(reader, type, instance);
				}
				catch
				{
				}
			}
			catch
			{
			}
			return license;
		}
	}
}
