/*
 * Describes software modules as plain serializable records. Each ModuleDescription holds names, a
 * version string, a group, a compile date and three availability flags, and ModuleDescriptions
 * wraps a list of them. The parameterless constructors leave every property at its default, so
 * Modules stays null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace SolneNex
{
    [Serializable]
    public class ModuleDescription
    {
        public ModuleDescription()
        {
        }

        public string ProductName
        {
            get;
            set;  
        }

        public string ArchiveName
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string ModuleGroup
        {
            get;
            set;
        }

        public DateTime CompileDate
        {
            get;
            set;
        }

        public bool IsAvailable
        {
            get;
            set;
        }

        public bool IsLicensed
        {
            get;
            set;
        }

        public bool IsCurrent
        {
            get;
            set;
        }
    }

    [Serializable]
    public class ModuleDescriptions
    {
        public ModuleDescriptions()
        {
        }

        public List<ModuleDescription> Modules { get; set; }
    }

}
