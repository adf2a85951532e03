/*
 * Defines the License record and turns encrypted license text into License objects. Text is
 * decrypted with StringEncrypt.DecryptString, which reports failure as a string starting with
 * "Error: ". The plain result is then read back as XML by XmlSerializer, and SerializeLicense
 * produces that XML from a License.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;


namespace ClientServerLib
{
    public static class LicenseCryptography
    {
        /// <summary>
        /// Returns the License and leaves errorStatus empty on success; on a decryption or XML
        /// failure it returns null and puts the message in errorStatus, so callers test errorStatus
        /// rather than catching exceptions.
        /// </summary>
        public static License GetLicenseFromEncryptedText(string encryptedText, string password, out string errorStatus)
        {
            errorStatus = string.Empty;
            string result = StringEncrypt.DecryptString(encryptedText, password);
            // DecryptString catches its own exceptions and returns them as text, so this prefix is
            // the only failure signal; a decrypted text that itself began with "Error: " would
            // also be treated as a failure.
            if (result.StartsWith("Error: "))
            {
                errorStatus = result;
            }
            else
            {
                try
                {
                    return DeserializeObject(result);
                }
                catch (Exception ex)
                {
                    errorStatus = ex.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// Take a License Object and return an XML formatted string.
        /// </summary>
        /// <param name="license">The License object to pack</param>
        /// <returns>XML formated string</returns>
        public static string SerializeLicense( License license )
        {
            // XmlSerializer writes only public read/write properties, so the computed
            // DatesAreValid is left out of the XML.
            StringWriter stringWriter = new StringWriter();
            XmlSerializer serializer = new XmlSerializer(typeof( License ));
            serializer.Serialize(stringWriter, license);
            return stringWriter.ToString();
        }

        /// <summary>
        /// Take an XML formatted string and return it as a License object
        /// </summary>
        /// <param name="serializedString">The XML string to unpack</param>
        /// <returns>License object</returns>
        public static License DeserializeObject(string serializedString)
        {
            StringReader stringReader = new StringReader(serializedString);
            XmlSerializer serializer = new XmlSerializer(typeof(License));
            // The as cast yields null instead of throwing if the result is not a License;
            // malformed XML throws from Deserialize instead.
            License license = serializer.Deserialize(stringReader) as License;
            return license;
        }

    }

    public enum LicenseTypes
    {
        Single,
        Multiple
    };

    [Serializable] // Needed for DataContractSerializer
    public class License
    {
        public DateTime Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value;
            }
        }

        public DateTime End
        {
            get
            {
                return _end;
            }
            set
            {
                _end = value;
            }
        }

        public string Licensee
        {
            get
            {
                return _licensee;
            }
            set
            {
                _licensee = value;
            }
        }

        public string Company
        {
            get
            {
                return _product;
            }
            set
            {
                _product = value;
            }
        }

        /// <summary>
        /// Product is the value CredentialsAndLicenses compares with a module's name or group.
        /// </summary>
        public string Product
        {
            get
            {
                return _company;
            }
            set
            {
                _company = value;
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        public LicenseTypes LicenseType
        {
            get
            {
                return _licenseType;
            }
            set
            {
                _licenseType = value;
            }
        }

        public bool DatesAreValid
        {
            get
            {
                return ( DateTime.Now > End.AddDays( 1 ) || DateTime.Now < Start );
            }
        }


        #region Local variables
        /// <summary>
        /// Defaults to Single, the first enum member.
        /// </summary>
        private LicenseTypes _licenseType;
        /// <summary>
        /// Unset dates stay at DateTime.MinValue, so a License with no End fails the current-date
        /// check, because End.AddDays(1) lies far before now.
        /// </summary>
        private DateTime _start = DateTime.MinValue;
        private DateTime _end = DateTime.MinValue;
        private string _licensee = string.Empty;
        private string _product = string.Empty;
        private string _company = string.Empty;
        private string _version = string.Empty;
        #endregion
    }
}
