using System;
using System.Windows;

namespace CommonLib.HelperCode
{
	public class CoordinateConversion
	{
        // Ellipsoid Model Constants
        public double dCvtDeg2Rad = (Math.PI / 180.0); //conversion factor deg to rad
        public double dCvtRad2Deg = (180.0 / Math.PI);     //conversion factor rad to deg
        public double eccSquared = 0.00669438;//eccentricity squared for WGS_84
        public double dEquatorialRadius = 6378137.00; //Ellipsoid Model Constant for WGS_84
        public double dScaleFactor = 0.9996; //scale factor for UTM zones
        public double dDenominatorOfFlatteningRatio = 298.257223563; //Ellipsoid Model Constant for WGS_84

	    public CoordinateConversion()
	    {
	    }

        public class cEllipsoid
        {
            private string sName;
            private double EquatorialRadius;
            private double eccentricitySquared;

            public cEllipsoid(string name, double radius, double ecc)
            {
                sName = name;
                EquatorialRadius = radius;
                eccentricitySquared = ecc;
            }
        }

        private cEllipsoid[] EllipsoidLoad()
        {
            int surface_parameter_count = 23; //number of ellipsiods in the list
            int surface_parameter_count_index = 0;
            cEllipsoid[] saEllipsoid = new cEllipsoid[surface_parameter_count];

            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Airy", 6377563, 0.00667054);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Australian National", 6378160, 0.006694542);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Bessel 1841", 6377397, 0.006674372);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Bessel 1841 (Nambia) ", 6377484, 0.006674372);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Clarke 1866", 6378206, 0.006768658);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Clarke 1880", 6378249, 0.006803511);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Everest", 6377276, 0.006637847);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Fischer 1960 (Mercury) ", 6378166, 0.006693422);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Fischer 1968", 6378150, 0.006693422);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("GRS 1967", 6378160, 0.006694605);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("GRS 1980", 6378137, 0.00669438);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Helmert 1906", 6378200, 0.006693422);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Hough", 6378270, 0.00672267);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("International", 6378388, 0.00672267);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Krassovsky", 6378245, 0.006693422);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Modified Airy", 6377340, 0.00667054);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Modified Everest", 6377304, 0.006637847);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("Modified Fischer 1960", 6378155, 0.006693422);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("South American 1969", 6378160, 0.006694542);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("WGS 60", 6378165, 0.006693422);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("WGS 66", 6378145, 0.006694542);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("WGS-72", 6378135, 0.006694318);
            saEllipsoid[surface_parameter_count_index++] =
                    new cEllipsoid("WGS-84", 6378137, 0.00669438);

            return saEllipsoid;
        }

        private int _uTMZone = -1;
        public int UTMZone
        {
            get { return _uTMZone; }
            set
            {
                _uTMZone = value;
                CentralMeridian = (_uTMZone == -1) ? double.MinValue : dSet_CentralMeridian_from_UtmZone(_uTMZone);
            }
        }

        private double _centralMeridian = double.MinValue;
        public double CentralMeridian
        {
            get { return _centralMeridian; }
            set { _centralMeridian = value; }
        }

        //Converts lat/long (decimal degrees) into UTM easting and northing.
        public int iLatLon2UTM(double dLat, double dLon, ref double UTMNorthing, ref double UTMEasting, ref string sUtmZone)
        {
            // Convert to Radians
            double rLat = dLat * dCvtDeg2Rad;
            double _dLon = ((dLon + 180) - (int)((dLon + 180) / 360) * 360 - 180);
            double rLon = _dLon * dCvtDeg2Rad;

            int utmZone = -1;//set UTM zone
            if (UTMZone == -1)
            {
                utmZone = iGetUtmZone(dLat, _dLon);
            }
            else
            {
                utmZone = UTMZone;
            }

            sUtmZone = (utmZone).ToString() + (sUtmLetterNS(dLat));//Format UTM zone for output

            double cmeridian = double.MinValue;
            if (CentralMeridian == double.MinValue)
            {
                cmeridian = dSet_CentralMeridian_from_UtmZone(utmZone);
            }
            else
            {
                cmeridian = CentralMeridian;
            }
            double rLon0 = cmeridian * dCvtDeg2Rad; //set up the 0 longitude based on the central meridia

            //Calculations Performed Before Conversion
	        double eccPrimeSq = eccSquared / ( 1.0 - eccSquared );//Convert quantity called e'^2 in Snyder formula using algebra
	        double N = dEquatorialRadius / Math.Sqrt( 1.0 - eccSquared * Math.Sin( rLat )*Math.Sin( rLat ) );//Convert quantity called N in Snyder formula using algebra
	        double T = Math.Tan( rLat )*Math.Tan( rLat );//Convert quantity called T in Snyder formula using algebra
	        double C = eccPrimeSq * Math.Cos( rLat ) * Math.Cos( rLat ); //Convert quantity called C in Snyder formula using algebra
	        double A = Math.Cos( rLat ) * ( rLon - rLon0 ); //qantity called A in Snyder's formula

	        double M = dEquatorialRadius*
		        ( ( 1.0 - eccSquared/4.0 - 3.0*eccSquared*eccSquared/64.0 - 5.0*eccSquared*eccSquared*eccSquared/256.0 ) * rLat
		        - ( 3.0*eccSquared/8.0 + 3.0*eccSquared*eccSquared/32.0 + 45.0*eccSquared*eccSquared*eccSquared/1024.0 ) * Math.Sin( 2.0*rLat )
		        + ( 15.0*eccSquared * eccSquared/256.0 + 45.0*eccSquared*eccSquared*eccSquared/1024.0 )*Math.Sin( 4.0*rLat )
		        - ( 35.0*eccSquared * eccSquared * eccSquared/3072.0 ) * Math.Sin( 6.0*rLat ) );


            UTMEasting = (dScaleFactor * N *
		        ( A + (1.0-T+C)*A*A*A/6.0
		        + (5.0-18.0*T + T * T + 72.0*C - 58.0*eccPrimeSq )*A*A*A*A*A/120.0 )
		        + 500000.0);

	        UTMNorthing = (dScaleFactor*( M+N * Math.Tan( rLat )*( A*A/2+(5-T+9*C+4*C*C)*A*A*A*A/24
	        + (61-58*T + T*T + 600*C - 330*eccPrimeSq )*A*A*A*A*A*A/720 ))) ;

	        if( dLat < 0 ) //Adjust for S latitudes  
            {
		        UTMNorthing += 10000000.0;
            }

	        return 0;
        }

        //Converts UTM northing and easting into LAT LON
        public int iUTM2LatLon(double UTMNorthing, double UTMEasting, string sUTMZone, ref double dLat, ref double dLon)
        {
            //Check the hemisphere letter of the zone
            char ns = sUTMZone[sUTMZone.Length - 1];
            bool North = (ns == 'N');//Flag for northern hemisphere

            //format input for calculations
            string _numeric = sUTMZone.Substring(0, sUTMZone.Length - 1);
            int UTMZoneNumber = Convert.ToInt32(_numeric);

            double x = UTMEasting - 500000.0; //remove 500,000 meter offset for easting
            double y = UTMNorthing;

            //correct northing for called value
	        if(!North)
		        y -= 10000000.0;//remove 10,000,000 meter offset used for southern hemisphere

	        double rLon0 = (UTMZoneNumber - 1.0) * 6.0 - 180.0 + 3.0;//+3 puts origin in middle of zone

	        double eccPrimeSq = (eccSquared) / (1.0 - eccSquared);

	        double M = y / dScaleFactor;
	        double mu = M/(dEquatorialRadius*(1.0 - eccSquared/4.0 - 3*eccSquared*eccSquared/64.0 - 5*eccSquared*eccSquared*eccSquared/256.0));

	        double eFp = (1.0-System.Math.Sqrt(1.0-eccSquared))/(1.0+System.Math.Sqrt(1.0-eccSquared));//Convert quantity called e1 in Snyder Algebra
	        double rLat1 = mu + (3.0*eFp/2.0-27.0*eFp*eFp*eFp/32.0)* Math.Sin( 2.0*mu ) +
		        (21.0*eFp*eFp/16.0-55.0*eFp*eFp*eFp*eFp/32.0)*Math.Sin( 4.0*mu ) +
		        (151.0*eFp*eFp*eFp/96.0) * Math.Sin( 6.0*mu );//Snyder formula 2-26 for latitude in radians

	        double N = dEquatorialRadius/Math.Sqrt( 1.0 - eccSquared*Math.Sin( rLat1 )*Math.Sin( rLat1 ) );//Snyder formula 2-12 using algebra

	        double T = Math.Tan( rLat1 ) * Math.Tan( rLat1 );//Convert quantity called T in Snyder formula using algebra
	        double C = eccPrimeSq * Math.Cos( rLat1 ) * Math.Cos( rLat1 ); //Convert quantity called C in Snyder formula using algebra

	        double R = dEquatorialRadius*(1.0-eccSquared)/Math.Pow( 1.0 - eccSquared * Math.Sin( rLat1 ) * Math.Sin( rLat1 ), 1.5 );//Snyder formula 2-14 using algebra

	        double D = x/( N * dScaleFactor );

	        dLat = ((rLat1 - ( N * Math.Tan( rLat1 ) )/R
		        * (D*D / 2.0
		        - (5.0 + 3.0 * T + 10.0 * C - 4.0*C*C - 9.0*eccPrimeSq) * D*D*D*D/24.0
		        + (61.0 + 90.0*T + 298.0*C + 45.0 * T * T - 252.0 * eccPrimeSq - 3.0*C*C) * D*D*D*D* D*D /720.0))) ;

	        dLat = dLat * dCvtRad2Deg; //convert from radians to decimal degrees

	        dLon = ((D -(1.0 + 2.0 * T + C) * D*D*D / 6.0 +
		        ( 5.0 - 2.0 *C + 28.0 * T - 3.0 * C * C + 8.0 * eccPrimeSq + 24.0 * T * T )
			         * D*D*D*D*D / 120.0) / Math.Cos( rLat1 ) );// Snyder formula 2-31 using algebra
	        dLon = rLon0 + dLon * dCvtRad2Deg; //correct longitude for meridian position

            return 0;
        }


        //Sets and returns the utm zone from the given WGS-84 datum
        public string sSetUtmZone(double dLat, double dLon)
        {
            string utm_zone = string.Empty;
            int utmzone = iGetUtmZone(dLat, dLon);
            utm_zone = Convert.ToString(utmzone);
            utm_zone += ((dLat < 0.0) ? "S" : "N");
            return utm_zone;
        }


        public bool bSet_CentralMeridian(double dLon, ref double dpCentralMeridian)
        {
            int ipUtmZone = 0;
            bSet_CentralMeridian_and_UtmZone(dLon, ref dpCentralMeridian, ref ipUtmZone);
            return true;
        }

        //Calculates the central meridian and utm zone based on the given longitude
        public bool bSet_CentralMeridian_and_UtmZone(double dLongitude, ref double dCentralMeridian, ref int ipUtmZone)
        {
            ipUtmZone = iGetUtmZone(0, dLongitude);
            dCentralMeridian = dSet_CentralMeridian_from_UtmZone(ipUtmZone);
            return true;
        }

        //Returns the central meridian (in degrees) of the given UTM zone number
        public double dSet_CentralMeridian_from_UtmZone(int iZoneNum)
        {
            return ((183 - (6 * (iZoneNum))) * -1);
        }

        //Accepts a Latitude/Longitude [decimal degrees] pair and calculates the corresponding UTM zone number
        public int iGetUtmZone(double dLat, double dLon) 
        {
	        if(dLon < -180 || dLon > 180)
		        return 0;

	        int utm_zone = (int)((180 + dLon) / 6 + 1);//based on formula (180+lon)/6 +1

            if ((dLat >= 56.0) && (dLat < 64.0) && (dLon >= 3) && (dLon < 12))//correct UTM for Norway	
            {
                utm_zone = 32;
            }
            /* For the region 72 --> 84 X, the U.T.M. zones are 31X,33X, 35X and 37X . */

            else if ((dLat >= 72.0) && (dLat < 84.0)) //correct UTM for Svalbard
            {
                if ((dLon >= 0) && (dLon < 9))
                    utm_zone = 31;
                else if ((dLon >= 9) && (dLon < 21))
                    utm_zone = 33;
                else if ((dLon >= 21) && (dLon < 33))
                    utm_zone = 35;
                else if ((dLon >= 33) && (dLon < 42))
                    utm_zone = 37;
            }
	        return utm_zone;
        }

        //Calculates the north or south based on the given latitude
        private string sUtmLetterNS(double dLat)
        {
	        if(dLat >= 0)
		        return "N";
	        else
		        return "S";
        }

        //Returns the UTM latitude band letter (C to X) for the given latitude
        private string sUtmLetterActual(double Lat) 
        {
	        char UTM_Letter = 'Z'; /* Z is an error flag, the Latitude is outside the UTM limits */

	        /* Letters A, B, I and O are not used for the U.T.M. letter designators. Letter Z is
	        not used for U.T.M. grid zone designation, however it is used for an error flag */

	        /* X is repeated for 80-84N because it is big, otherwise adds another line to the
	        conditionals */

	        if((84 >= Lat) && (Lat >= 72)) UTM_Letter = 'X'; else
	        if((72 > Lat) && (Lat >= 64)) UTM_Letter = 'W'; else
	        if((64 > Lat) && (Lat >= 56)) UTM_Letter = 'V'; else
	        if((56 > Lat) && (Lat >= 48)) UTM_Letter = 'U'; else
	        if((48 > Lat) && (Lat >= 40)) UTM_Letter = 'T'; else
	        if((40 > Lat) && (Lat >= 32)) UTM_Letter = 'S'; else
	        if((32 > Lat) && (Lat >= 24)) UTM_Letter = 'R'; else
	        if((24 > Lat) && (Lat >= 16)) UTM_Letter = 'Q'; else
	        if((16 > Lat) && (Lat >= 8)) UTM_Letter = 'P'; else
	        if(( 8 > Lat) && (Lat >= 0)) UTM_Letter = 'N'; else
	        if(( 0 > Lat) && (Lat >= -8)) UTM_Letter = 'M'; else
	        if((-8 > Lat) && (Lat >= -16)) UTM_Letter = 'L'; else
	        if((-16 > Lat) && (Lat >= -24)) UTM_Letter = 'K'; else
	        if((-24 > Lat) && (Lat >= -32)) UTM_Letter = 'J'; else
	        if((-32 > Lat) && (Lat >= -40)) UTM_Letter = 'H'; else
	        if((-40 > Lat) && (Lat >= -48)) UTM_Letter = 'G'; else
	        if((-48 > Lat) && (Lat >= -56)) UTM_Letter = 'F'; else
	        if((-56 > Lat) && (Lat >= -64)) UTM_Letter = 'E'; else
	        if((-64 > Lat) && (Lat >= -72)) UTM_Letter = 'D'; else
	        if((-72 > Lat) && (Lat >= -80)) UTM_Letter = 'C';
	        return UTM_Letter.ToString();
        }

	}
}
