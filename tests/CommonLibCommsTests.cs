/*
 * Feeds the serial-data parsers and numeric helpers of CommonLib with fixed inputs whose results
 * can be worked out by hand. GPS and DualEm21 take raw text through AddData, check each sentence's
 * checksum and raise one event per accepted sentence. The tests subscribe before feeding data and
 * split sentences across calls to show that a partial line waits for the rest. The remaining tests
 * check summary statistics and least-squares fits on points lying exactly on a known line or
 * curve.
 */
using System;
using System.Collections.Generic;
using CommonLib.Comms;
using CommonLib.HelperCode;
using Xunit;

namespace Tests
{
    public class CommonLibCommsTests
    {
        /// <summary>
        /// Sample GGA sentence. 4807.038,N is 48 + 7.038/60 = 48.1173 degrees, and 01131.000,E is
        /// 11 + 31/60 = 11.516667. Time 123519 is 12:35:19, with fix quality 1 and 8 satellites.
        /// HDOP is 0.9, altitude 545.4 m and geoid separation 46.9 m, and the differential-age
        /// field is empty.
        /// </summary>
        private const string Gga = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";
        /// <summary>
        /// Sample GSA sentence whose last three numeric fields are PDOP 2.5, HDOP 1.3 and VDOP 2.1.
        /// </summary>
        private const string Gsa = "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39";

        [Fact]
        public void GpsGivesPositionFixQualityAndTimeFromChunkedNmea()
        {
            GPS gps = new GPS();
            List<NmeaGGAReading> ggaReadings = new List<NmeaGGAReading>();
            int gsaCount = 0;
            gps.GGA_NMEAEvent += (s, r) => ggaReadings.Add(r);
            gps.GSA_NMEAEvent += (s, r) => gsaCount++;

            // The first 30 characters end mid-sentence, so no event may fire yet. The second call
            // completes the GGA line and adds a whole GSA sentence.
            gps.AddData(Gga.Substring(0, 30));
            gps.AddData(Gga.Substring(30) + "\r\n" + Gsa + "\r\n");

            NmeaGGAReading reading = Assert.Single(ggaReadings);
            Assert.Equal(1, gsaCount);
            Assert.Equal(48.1173, reading.LatitudeDD, 4);
            Assert.Equal(11.516667, reading.LongitudeDD, 5);
            Assert.Equal(new TimeSpan(12, 35, 19), reading.UtcTime.TimeOfDay);
            Assert.Equal(8, reading.NumberOfSatellites);
            Assert.Equal(545.4, reading.Altitude);
            // The empty differential-age field is reported as NaN, not zero.
            Assert.True(double.IsNaN(reading.DifferentialTime));
            Assert.Equal(FixQuality.GpsFix, gps.GetFixQuality(reading.GpsQuality));
            // Code 4 maps to RTK fixed, and an unlisted code such as 9 gives Unknown instead of
            // throwing.
            Assert.Equal(FixQuality.FixedRealTimeKinematic, gps.GetFixQuality(4));
            Assert.Equal(FixQuality.Unknown, gps.GetFixQuality(9));
        }

        [Fact]
        public void GpsReadsGgaAndGsaUnderCommaDecimalCulture()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so the parser must read '0.9', '545.4'
            // and '1.3' independently of culture. The finally block restores the thread culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                GPS gps = new GPS();
                List<NmeaGGAReading> ggaReadings = new List<NmeaGGAReading>();
                List<NmeaGSAReading> gsaReadings = new List<NmeaGSAReading>();
                gps.GGA_NMEAEvent += (s, r) => ggaReadings.Add(r);
                gps.GSA_NMEAEvent += (s, r) => gsaReadings.Add(r);

                gps.AddData(Gga + "\r\n" + Gsa + "\r\n");

                NmeaGGAReading reading = Assert.Single(ggaReadings);
                Assert.Equal(48.1173, reading.LatitudeDD, 4);
                Assert.Equal(11.516667, reading.LongitudeDD, 5);
                Assert.Equal(0.9, reading.DOP);
                Assert.Equal(545.4, reading.Altitude);
                Assert.Equal(46.9, reading.GeoidalSeparation);
                Assert.Equal(1.3, Assert.Single(gsaReadings).HDOP);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GpsRefusesSentenceWithBadChecksum()
        {
            GPS gps = new GPS();
            int ggaCount = 0;
            gps.GGA_NMEAEvent += (s, r) => ggaCount++;

            // Changing only the checksum from 47 to 48 is enough for the sentence to be dropped
            // with no event.
            gps.AddData(Gga.Replace("*47", "*48") + "\r\n");

            Assert.Equal(0, ggaCount);
        }

        [Fact]
        public void DualEm21GivesReadingsOfEachPdlmStringAndRefusesBadChecksum()
        {
            DualEm21 dualEm21 = new DualEm21();
            List<PdlmString> readings = new List<PdlmString>();
            dualEm21.PdlmStringEvent += (s, r) => readings.Add(r);

            // The first call holds a complete PDLM1 line and a PDLM2 line cut after its third
            // field, which the second call completes. The second call also adds a PDLM1 whose time
            // differs but whose checksum is unchanged, so it must be refused. That leaves two
            // readings.
            dualEm21.AddData("$PDLM1,183735.0,15.21,0.52,14.61,0.08*17\r\n$PDLM2,183735.0,22.40,1.10,");
            dualEm21.AddData("19.75,0.31*12\r\n$PDLM1,183736.0,15.21,0.52,14.61,0.08*17\r\n");

            Assert.Equal(2, readings.Count);
            Assert.Equal(1, readings[0].StringIndex);
            // The time field 183735.0 comes back as the whole number 183735.
            Assert.Equal(183735, readings[0].MessageTime);
            Assert.Equal(15.21, readings[0].Reading1);
            Assert.Equal(0.52, readings[0].Reading1Inphase);
            Assert.Equal(14.61, readings[0].Reading2);
            Assert.Equal(0.08, readings[0].Reading2Inphase);
            Assert.Equal(2, readings[1].StringIndex);
            Assert.Equal(183735, readings[1].MessageTime);
            Assert.Equal(19.75, readings[1].Reading2);
        }

        [Fact]
        public void StatsHelpersGiveMeanRangeSdAndCvOfList()
        {
            // Mean is 40/8 = 5. The squared deviations 9,1,1,1,0,0,4,16 sum to 32, and 32/8 = 4,
            // so the standard deviation divides by n and is 2. The coefficient is 2/5 = 0.4 and
            // the range is 9 - 2 = 7.
            DataStatistics stats = StatsHelpers.GetStatisticsFromList(new List<double> { 2, 4, 4, 4, 5, 5, 7, 9 });

            Assert.Equal(8, stats.Count);
            Assert.Equal(2, stats.Minimum);
            Assert.Equal(9, stats.Maximum);
            Assert.Equal(7, stats.Range);
            Assert.Equal(5, stats.Mean, 10);
            Assert.Equal(2, stats.StandardDeviation, 10);
            Assert.Equal(0.4, stats.CoefficientOfVariance, 10);
            // GetValueCounts maps each distinct value to how often it occurs; 4 occurs three
            // times.
            Assert.Equal(3, StatsHelpers.GetValueCounts(new List<double> { 2, 4, 4, 4, 5 })[4]);
            // The string overload parses each entry as a number, so 1.5 and 2.5 average to 2.
            Assert.Equal(2.0, StatsHelpers.GetStatisticsFromList(new List<string> { "1.5", "2.5" }).Mean, 10);
        }

        [Fact]
        public void StraightLineBestFitOnKnownPoints()
        {
            // Every point lies on y = 2x + 1, so the fit must give slope 2, intercept 1 and R² of
            // exactly 1.
            LinearBestFitParams fit = LineOfBestFit.GetLineOfBestFit(new double[] { 0, 1, 2, 3, 4 }, new double[] { 1, 3, 5, 7, 9 });

            Assert.Equal(2, fit.Slope, 10);
            Assert.Equal(1, fit.YIntercept, 10);
            Assert.Equal(1, fit.R2, 10);
        }

        [Fact]
        public void PolynomialBestFitOnKnownPoints()
        {
            double[] x = { -2, -1, 0, 1, 2, 3 };
            double[] y = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
                y[i] = 1 - 2 * x[i] + 0.5 * x[i] * x[i];

            // y is built from 1 - 2x + 0.5x², and the degree-2 fit returns Coefficients in
            // ascending power order, constant first.
            PolynomialBestFitParams fit = LineOfBestFit.GetPolynomialBestFit(x, y, 2);

            Assert.Equal(1, fit.Coefficients[0], 8);
            Assert.Equal(-2, fit.Coefficients[1], 8);
            Assert.Equal(0.5, fit.Coefficients[2], 8);
            Assert.Equal(1, fit.R2, 8);
        }
    }
}
