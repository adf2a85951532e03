/*
 * Pairs a name string with a value string; both start empty rather than null, and the setters
 * store whatever is passed, including null, without checks or change notification.
 */
namespace VelroRa.HelperCode.FileComponents
{
    using System;

    [Serializable]
    public class TordaraExtendedData
    {
        // Fields
        private string _name = string.Empty;
        private string _value = string.Empty;

        // Properties
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
    }
}
