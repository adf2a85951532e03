using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;

using CommonLib.HelperCode.IO;
using Ionic.Zip;

namespace Module_DataVault.HelperCode {
    public class ImportDrive {
        #region Attributes
        private BackgroundWorker _worker;
        private string _rootDrive;
        private CardInfo _cardInfo;
        private string _totalProgress = string.Empty;
        #endregion /Attributes

        #region Constructor
        /// <summary>
        /// The constructor runs the whole import before it returns. Afterwards either ArchiveName
        /// names the saved zip, or DriveOverSize is true and ArchiveName stays null.
        /// </summary>
        public ImportDrive(ref BackgroundWorker worker, DriveInfo driveInfo, CardInfo cardInfo) {
            _worker = worker;
            _rootDrive = driveInfo.RootDirectory.FullName;
            _cardInfo = cardInfo;
            DriveOverSize = false;
            ImportDriveContents(driveInfo);
        }
        #endregion /Constructor

        #region Properties
        public string ArchiveName { get; set; }
        public bool DriveOverSize {get; set;}
        #endregion /Properties

        #region Private helper methods
        private void ImportDriveContents(DriveInfo driveInfo) {
            if (driveInfo.TotalSize > Properties.Settings.Default.MaxDriveCapacity) {
                MessageBox.Show("To avoid copying large amounts of data by mistake"
                    + " you can't copy from devices with capacities larger than "
                    + Properties.Settings.Default.MaxDriveCapacity
                    + " bytes." + Environment.NewLine + "To change this behavior you can go to Settings"
                    + " and change the maximum strage capacity field.",
                    "Can't copy!", MessageBoxButton.OK, MessageBoxImage.Hand);
                DriveOverSize = true;
                return;
            }

            DateTime dateTime = DateTime.Now;
            // Milliseconds are part of the name so two imports within the same second get
            // different archive names. The pattern is yyyy-MM-dd_HHhmmm_ss_fffs.zip.
            string curDateTime = dateTime.Year.ToString("D4") + "-"
                + dateTime.Month.ToString("D2") + "-"
                + dateTime.Day.ToString("D2") + "_"
                + dateTime.Hour.ToString("D2") + "h"
                + dateTime.Minute.ToString("D2") + "m"
                + dateTime.Second.ToString("D2") + "_"
                + dateTime.Millisecond.ToString("D3") + "s.zip";
            ArchiveName = Path.Combine(Properties.Settings.Default.StorageRoot, curDateTime);

            String cardInfoFilename = "BralaZaCardInfo.xml";
            if (driveInfo.RootDirectory.GetFiles(cardInfoFilename).Length > 0) {
                // The file is deleted from the drive itself. The archive then holds only the copy
                // serialized from _cardInfo below.
                File.Delete(Path.Combine(driveInfo.RootDirectory.FullName, cardInfoFilename));
            }
            using (ZipFile zip = new ZipFile()) {
                zip.AddProgress += new EventHandler<AddProgressEventArgs>(zip_AddProgress);
                zip.TempFileFolder = Path.GetTempPath();
                zip.AddDirectory(driveInfo.RootDirectory.FullName, driveInfo.RootDirectory.Name);
                zip.AddEntry(cardInfoFilename, FileIoHelpers.SerializeToString(_cardInfo));
                zip.Comment = "This zip was created by BralaZa DataVault at " + DateTime.Now.ToString("G");
                zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(zip_SaveProgress);
                zip.Save(ArchiveName);
            }
        }
        #endregion /Private helper methods

        #region Event handlers
        void zip_SaveProgress(object sender, SaveProgressEventArgs e) {
            if (e.CurrentEntry != null) {
                String[] temp = e.CurrentEntry.ToString().Split('/');
                String status = temp.Length != 0 ? temp[temp.Length - 1] : DateTime.Now.ToLongTimeString();
                // This is the percent of the current entry. For example, 512 of 2048 bytes gives
                // 25. Multiplying before dividing keeps integer precision, and a zero total
                // reports 0.
                int progress = e.TotalBytesToTransfer > 0 ? Convert.ToInt32((100 * e.BytesTransferred) / e.TotalBytesToTransfer) : 0;
                // The last known count is kept when this event carries none, so the message does
                // not go blank.
                if (e.EntriesSaved != 0 && e.EntriesTotal != 0) {
                    _totalProgress = e.EntriesSaved + " of " + e.EntriesTotal;
                }
                _worker.ReportProgress(
                    progress,
                    new KeyValuePair<string, string>(status, "Copying, compiling, and archiving. " + _totalProgress)
                );
            }
            if (_worker.CancellationPending) {
                e.Cancel = true;
            }
        }

        void zip_AddProgress(object sender, AddProgressEventArgs e) {
            if (e.CurrentEntry != null) {
                _worker.ReportProgress(
                    -1, new KeyValuePair<string, string>("Scanning " + _rootDrive, e.CurrentEntry.FileName)
                );
            }
            // Cancellation is checked on every event, even ones with no current entry.
            if (_worker.CancellationPending) {
                e.Cancel = true;
            }
        }
        #endregion /Event handlers
    }
}
