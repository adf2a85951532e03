/*
 * Reads the licensed argument once as a boolean and caches it; a read before the arguments are
 * parsed caches false.
 */
using System;

namespace ClientLib
{
    public sealed class License
    {
        // Private constructor disables instantiation
        private License()
        { }
        static readonly License instance = new License();
        public static License Instance { get { return instance; } }
        static bool? _isValid;
        public static bool? IsValid
        {
            get
            {
                if (_isValid == null)
                {                    
                   // A missing key yields null, hence false; a bare licensed flag stores empty
                   // text, which throws FormatException.
                   _isValid = Convert.ToBoolean(ComandLineArgs.ValueOfArg("licensed"));
                }
                return _isValid;
            }
            set
            {
                _isValid = value;
            }
        }
    }
}
