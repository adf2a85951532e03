/*
 * Transfer states shared by upload items; Waiting is the same value as Pending.
 */
using Microsoft.Win32;
using SolneNex;

namespace Module_DataManager.HelperCode
{
    public enum TransferStatusMessages { Pending, Paused, InProgress, Cancelled, Complete, Error, Waiting = Pending }

    
    
}
