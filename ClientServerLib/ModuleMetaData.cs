/*
 * Describes installed modules and the group layout, and loads a module's description from an XML
 * file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace ClientServerLib
{
    public class ModuleMetaDataHelpers
    {
        /// <summary>
        /// Returns null with an empty error when the file does not exist, and null with the
        /// exception message when reading or XML parsing fails.
        /// </summary>
        public static ModuleMetaData LoadModuleMetaData( string filename, out string error)
        {
            ModuleMetaData foundData = null;
            XmlSerializer deserializer = new XmlSerializer( typeof( ModuleMetaData ) );
            error = string.Empty;
            try
            {
                if ( File.Exists( filename ) )
                {
                    using ( StreamReader reader = new StreamReader( filename ) )
                    {
                        foundData = deserializer.Deserialize( reader ) as ModuleMetaData;
                        // Licensed is always reset to false after loading, whatever the file says,
                        // so the licensing state has to be set afterwards by the caller.
                        foundData.Licensed = false;
                    }
                }
            }
            catch ( Exception ex )
            {
                error = ex.Message;
            }
            return foundData;
        }
    }

    [Serializable] // Needed for DataContractSerializer
    public class ModuleMetaData
    {
        public string Executable { get; set; }

        public string ModuleName { get; set; }

        public string ModuleGroup { get; set; }

        public string PrimaryGroup { get; set; }

        public string SecondaryGroup { get; set; }

        public bool Licensed { get; set; }
    }

    [Serializable]
    public class LayoutMetaData
    {
        public List<GroupItem> GroupCollection { get; set; }
    }

    [Serializable]
    public class GroupItem
    {
        public string GroupName { get; set; }
        public string GroupImage { get; set; }
        /// <summary>
        /// Each group can hold child groups, so the layout forms a tree of any depth.
        /// </summary>
        public List<GroupItem> GroupChildren { get; set; }
    }


}
