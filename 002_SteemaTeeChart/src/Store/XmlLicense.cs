/*
 * Holds the product type, name, version and licensee that the license manager fills in once a
 * license passes every check.
 */
using System;
using System.Security.Cryptography;

namespace Steema.TeeChart.Store
{
    class XmlLicense : ILicense
    {
        public string Type
        {
            get;set;
        }

        public string Name
        {
            get;set;
        }

        public string Version
        {
            get;set;
        }

        public string Licensee
        {
            get;set;
        }
    }
}
