/*
 * Fills the object from GlobalProperties.Instance with settings read from ServerPipe, but only
 * when the pipe check returns the expected reply. It then lets username and password from the
 * command line override the pipe values. If the check fails, the other properties keep their
 * previous values.
 */
using CommonLib.HelperCode;
using System;


namespace ClientLib
{
    public static class ServerSettings
    {
        public static GlobalProperties GetServerSettings()
        {
            GlobalProperties globalProperties = GlobalProperties.Instance;
            // Any reply other than this exact string skips the whole block, including every enum
            // conversion.
            if (ServerPipe.CheckServerPipe() == "Living!")
            {
                globalProperties.Username = ServerPipe.Username();
                globalProperties.Password = ServerPipe.Password();
                globalProperties.LicenseAreaPath = ServerPipe.LicenseAreaPath();
                // Enum.Parse throws ArgumentException when the text names no member, which stops
                // the later assignments and leaves the earlier ones already written.
                globalProperties.DefaultClassificationMethod = (ClassificationMethods)Enum.Parse(typeof(ClassificationMethods), ServerPipe.DefaultClassificationMethod());
                globalProperties.DefaultNumberOfClasses = ServerPipe.DefaultNumberOfClasses();
                globalProperties.RemoveSmallZones = ServerPipe.RemoveSmallZones();
                globalProperties.MinimumZoneSize = ServerPipe.MinimumZoneSize();
                globalProperties.AreaType = (AreaTypes)Enum.Parse(typeof(AreaTypes), ServerPipe.DefaultAreaType());
                globalProperties.VolumeType = (VolumeTypes)Enum.Parse(typeof(VolumeTypes), ServerPipe.DefaultVolumeType());
                globalProperties.LengthType = (LengthTypes)Enum.Parse(typeof(LengthTypes), ServerPipe.DefaultLengthType());
                // Water depth reuses the length enumeration and irrigation volume reuses the
                // volume enumeration, so they accept the same names as LengthType and VolumeType.
                globalProperties.WaterDepthType = (LengthTypes)Enum.Parse(typeof(LengthTypes), ServerPipe.DefaultWaterDepthType());
                globalProperties.IrrigationVolumeType = (VolumeTypes)Enum.Parse(typeof(VolumeTypes), ServerPipe.DefaultIrrigationVolumeType());
                globalProperties.AreaPerSample = ServerPipe.AreaPerSample();
                globalProperties.PageType = (PageTypes)Enum.Parse(typeof(PageTypes), ServerPipe.DefaultPageType());
                globalProperties.CustomLogoPath = ServerPipe.CustomLogoPath();
                globalProperties.CustomFooterPath = ServerPipe.CustomFooterPath();
                globalProperties.SelectedPageTemplate = ServerPipe.SelectedPageTemplate();
                globalProperties.SelectedComPort = ServerPipe.SelectedComPort();
                globalProperties.SelectedBaudRate = ServerPipe.SelectedBaudRate();
                globalProperties.SelectedDataBits = ServerPipe.SelectedDataBits();
                globalProperties.SelectedParity = ServerPipe.SelectedParity();
                globalProperties.SelectedStopBits = ServerPipe.SelectedStopBits();
                globalProperties.SelectedHandshake = ServerPipe.SelectedHandshake();                
            }
            // These checks run after the pipe block, so credentials given on the command line win
            // over the server's; the keys are lowercase because parsing lowered them.
            if (ComandLineArgs.ArgumentPairs.ContainsKey("username"))
            {
                globalProperties.Username = ComandLineArgs.ArgumentPairs["username"];
            }
            if (ComandLineArgs.ArgumentPairs.ContainsKey("password"))
            {
                globalProperties.Password = ComandLineArgs.ArgumentPairs["password"];
            }
            return globalProperties;
        }

    }
}
