using System;

namespace Steema.TeeChart.Store
{
    /// <summary>
    /// A validated licence: the product type, the assembly name and version it covers, and its
    /// licensee.
    /// </summary>
    public interface ILicense
    {
        string Type { get; set; }
        string Name { get; set; }
        string Version { get; set; }
        string Licensee { get; set; }
    }

    /// <summary>
    /// Finds the licence for an instance of a type, or null.
    /// </summary>
    public interface ILicenseProvider
    {
        ILicense GetLicense(Type type, object instance);
    }
}
