/*
 * Drives the scene's sun lighting from a calendar date, clock time, UTC offset and geographic
 * position. setSunTimeAndPosition passes the date, time and coordinates to EnviroSkyMgr when it
 * exists, then sets a flag. The next Update sees that flag and recomputes the backdrop light
 * intensity from the direction this object faces. sunpos2 computes the solar zenith angle,
 * azimuth, sunrise and sunset, and when a Light is attached it stores a new intensity and fog
 * scale that Update applies on the following frame. Start fetches that Light and the backdrop
 * lights, so it must run before either path has any visible effect.
 */
using System;
using UnityEngine;


namespace IxvoVo
{
    public class SunPosition : MonoBehaviour
    {

        #region Structures of data
        /// <summary>
        /// Month and day are used as counts for the month-length loops. gmtOffset is in hours, and
        /// sunpos2 multiplies it by 15 to get degrees of longitude.
        /// </summary>
        public struct cTime
        {
            public int iYear, iMonth, iDay;
            public double dHours, dMinutes, dSeconds;
            public double gmtOffset;
        };

        /// <summary>
        /// Both values are in degrees; sunpos2 converts only the latitude to radians.
        /// </summary>
        private struct cLocation
        {
            public double dLongitude, dLatitude;
        };

        /// <summary>
        /// The angles are in degrees; sunrise and sunset are hours of the day, where 12 is solar
        /// noon before the equation-of-time shift.
        /// </summary>
        private struct cSunCoordinates
        {
            public double dZenithAngle;
            public double dAzimuth;
            public double sunrise, sunset;
        };

        #endregion

        #region Member variables

        #region Constants
        /// <summary>
        /// Awake assigns this, so with several instances the last one to wake is the one
        /// referenced.
        /// </summary>
        public static SunPosition Instance = null;
        public const double dEarthMeanRadius = 6371.01;    // In km
        public const double dAstronomicalUnit = 1.4959789e+008;    // In km

        // Constants
        public const double PI = 3.1415926535897932384626433832795;
        public const double twopi = (2 * PI);
        public const double DegToRad = (PI / 180.0);
        #endregion

        Matrix4x4 sunMatrix = Matrix4x4.identity;
        Light sunLight = null;
        /// <summary>
        /// Set by setSunTimeAndPosition and cleared by Update, which then recomputes the backdrop
        /// lights once.
        /// </summary>
        bool sunMatrixChanged = false;
        /// <summary>
        /// Ranges from 0 to 1 and multiplies the fog colour in Update, so 0 gives black fog.
        /// </summary>
        float scaleFactor = 1.0f;
        float sunLightIntensity = 1.0f;
        /// <summary>
        /// Set by sunpos2 and cleared by Update after it copies sunLightIntensity to the Light.
        /// </summary>
        bool newSunIntensity = false;
        #region SkyLight
        /// <summary>
        /// Its child lights are collected in Start, and the object is then deactivated there.
        /// </summary>
        public GameObject SkyLightChildrenRoot = null;
        float extraSkyLightIntensity = 0.0f;
        Light[] extraSkyLights = null;
        #endregion

        #endregion

        #region Setup functions
        void Awake()
        {
            Instance = this;

        }
        #endregion

        #region Main function used by users
        /// <summary>
        /// Only the EnviroSkyMgr calls and the flag have an effect outside this method. The hours,
        /// minutes and seconds are truncated to int for Enviro, and the month and day are folded
        /// into a day-of-year number.
        /// </summary>
        public void setSunTimeAndPosition(int year, int month, int day, double hours, double minutes, double seconds, double gmtOffset, double latitude, double longitude)
        {
            cTime time;
            time.iYear = year;
            time.iMonth = month;
            time.iDay = day;
            time.dHours = hours;
            time.dMinutes = minutes;
            time.dSeconds = seconds;
            time.gmtOffset = gmtOffset;

            cLocation location;
            location.dLongitude = longitude;
            location.dLatitude = latitude;

            if (EnviroSkyMgr.instance != null)
            {
                EnviroSkyMgr.instance.SetTime(year, getDayOfYear(month, day), (int)hours, (int)minutes, (int)seconds);
                EnviroSkyMgr.instance.SetTimeProgress(EnviroTime.TimeProgressMode.None);
                if (EnviroSkyMgr.instance.Time != null)
                {
                    EnviroSkyMgr.instance.Time.Latitude = (float)latitude;
                    EnviroSkyMgr.instance.Time.Longitude = (float)longitude;
                    // Math.Floor rounds toward negative infinity, so an offset of 5.5 becomes 5
                    // and -5.5 becomes -6.
                    EnviroSkyMgr.instance.Time.utcOffset = (int)Math.Floor(gmtOffset);
                }
            }

            sunMatrixChanged = true;
        }

        /// <summary>
        /// Adds the length of each month index from 0 to month-1, then adds day. February always
        /// counts 28 days, and indices above 11 add nothing. For example, month 2 and day 5 gives
        /// 31 + 28 + 5 = 64.
        /// </summary>
        private int getDayOfYear(int month, int day)
        {
            int sum = 0;
            for (int i = 0; i < month; i++)
            {
                switch (i)
                {
                    case 0:
                        sum += 31;
                        break;
                    case 1:
                        sum += 28;
                        break;
                    case 2:
                        sum += 31;
                        break;
                    case 3:
                        sum += 30;
                        break;
                    case 4:
                        sum += 31;
                        break;
                    case 5:
                        sum += 30;
                        break;
                    case 6:
                        sum += 31;
                        break;
                    case 7:
                        sum += 31;
                        break;
                    case 8:
                        sum += 30;
                        break;
                    case 9:
                        sum += 31;
                        break;
                    case 10:
                        sum += 30;
                        break;
                    case 11:
                        sum += 31;
                        break;
                }
            }
            sum += day;
            return sum;
        }

        private void sunpos2(cTime udtTime, cLocation udtLocation, ref cSunCoordinates udtSunCoordinates)
        {

            //   Calculate current Ephemerides

            const double Rad = Math.PI / 180.0;

            // The offset in hours times 15 degrees per hour gives the longitude of the time-zone
            // meridian, so 1 hour becomes 15.
            double gmtOffset = udtTime.gmtOffset * 15;
            bool leap_year = false;

            int CTim = udtTime.iYear;
            // This is the Gregorian rule: 2000 is a leap year, 1900 is not, and 2024 is.
            if (CTim % 400 == 0)
            {  // Calculate if it is a leap year
                leap_year = true;
            }
            else if ((CTim % 100) == 0)
            {
                leap_year = false;
            }
            else if ((CTim % 4) == 0)
            {
                leap_year = true;
            }
            else
            {
                leap_year = false;
            }
            double dt = 0;
            int cM = udtTime.iMonth;
            dt = udtTime.iDay; //1 for 1st of every month
            // Walks month indices from iMonth-1 down to 0, adding each length to the day, with
            // index 0 as January. For iMonth 1 and iDay 10, this gives dt = 10 + 31 = 41.
            for (cM--; cM >= 0; cM--) // Calculate how many days so far this year i.e. from December backwards
                switch (cM)
                {
                    case 0:
                    case 2:
                    case 4:
                    case 6:         // January, March, May, July, 
                    case 7:
                    case 9:
                    case 11:        // August, October, and december  
                        dt += 31;
                        break;       // There are 31 days.
                    case 3:
                    case 5:
                    case 8:
                    case 10:         // April, June, September, November 
                        dt += 30;
                        break;       // has 30.
                    default:

                        // Only index 1, February, reaches this branch, so its length is the only
                        // one that depends on the leap year.
                        if (leap_year)
                        {
                            dt += 29; // one more if a leap year!
                        }
                        else
                        {
                            dt += 28;  // February has 28 days
                        }
                        break;
                }
            //   Calculate DECL declination angle (aka Earth Tilt)

            double dtTotal = (leap_year) ? 366 : 365;// Days in this year.
            // This is the yearly angle in radians. It is 0 when dt is 81 and grows by 2π over
            // dtTotal days.
            double decl = 2 * PI * (dt - 81) / dtTotal;
            // This is the equation of time in minutes, computed as a sum of sine and cosine terms
            // of that angle. Mathf works in float, so the value carries float precision.
            double decl2 = 9.87 * Mathf.Sin((float)(2 * decl)) - 7.53 * Mathf.Cos((float)decl) - 1.5 * Mathf.Sin((float)decl);

            //   Calculate EVT (Equation Of Time) in Minutes, which is the difference in time
            //   between Universal Time Coordinated and Solar Time. This is caused by the
            //   Ecliptic not lying exactly in the XZ plane of the earth.
            double evt = 4 * (udtLocation.dLongitude - gmtOffset) + decl2;

            //  Calculate Time in Minutes

            double tim = udtTime.dHours * 60.0 + udtTime.dMinutes + udtTime.dSeconds / 60.0 + evt;
            // evt is 4 minutes per degree between the longitude and the zone meridian, plus decl2.
            // For longitude 10 and offset 1 hour, this is 4 × (10 − 15) = −20 minutes plus decl2.
            // Only negative totals are wrapped into the day, by adding 1440 minutes.
            if (tim < 0) tim += 24 * 60;
            //   Calculate HRA hour angle
            double HRA = (PI / 12) * (((tim) / 60.0) - 12);   // Radians 15 degrees per hour


            //   Calculate the sun elevation angle in Radians
            //   elevation angle calculated from latitude, declination and hour angle


            double eldeg1 = Mathf.Sin(0.4092797f) * Mathf.Sin((float)decl);

            // This declination in radians comes from asin(sin(0.4092797) · sin(decl)). It is zero
            // when decl is zero, that is, at dt = 81.
            double ELD = Mathf.Asin((float)eldeg1);

            //   Calculate the Zenith angle from Elevation angle elevation will + or -

            double ROSH = (udtLocation.dLatitude * DegToRad);
            // ROSH is the latitude in radians.
            double SinROSH = Mathf.Sin((float)ROSH);

            double CosROSH = Mathf.Cos((float)ROSH);
            double SinELD = Mathf.Sin((float)ELD);
            double CosELD = Mathf.Cos((float)ELD);
            double CosHRA = Mathf.Cos((float)HRA);


            // This is the elevation from the standard spherical formula with latitude, declination
            // and hour angle. The hour angle is 0 at tim = 720 minutes and π/4 at 900 minutes.
            double ast = Mathf.Asin((float)(SinELD * SinROSH + CosELD * CosROSH * CosHRA));

            double ZenithAngle = (90 - (ast / Rad));   //In degrees

            //   Calculate the azimuth angle

            double caz = (SinELD * CosROSH - CosELD * SinROSH * CosHRA) / Mathf.Cos((float)ast);
            // Acos only returns 0 to 180 degrees, so this alone cannot tell morning from
            // afternoon.
            double Azimuth = (Mathf.Acos((float)caz) / Rad);  // in degrees
                                                              //   and set the correct quadtrant degrees
            if (HRA > 0)
            {
                // A positive hour angle means afternoon, so the result is mirrored: 120 degrees
                // becomes 240.
                Azimuth = 360 - Azimuth;
            }

            udtSunCoordinates.dAzimuth = Azimuth;
            udtSunCoordinates.dZenithAngle = ZenithAngle;
            if (sunLight != null)
            {
                // Beyond 100 degrees the sun is dark. Between 90 and 100 degrees it fades
                // linearly, and at 90 degrees or less it is at full EntityManager intensity.
                if (udtSunCoordinates.dZenithAngle > 100)
                {
                    scaleFactor = 0.0f;
                    sunLightIntensity = 0.0f;
                    newSunIntensity = true;
                }
                else
                    if (udtSunCoordinates.dZenithAngle > 90)
                {
                    // For a zenith angle of 95, alpha = (100 − 95) / 10 = 0.5, which halves the
                    // intensity and the fog scale.
                    float alpha = (100.0f - (float)udtSunCoordinates.dZenithAngle) / 10.0f;
                    scaleFactor = alpha;
                    sunLightIntensity = EntityManager.Instance.sunIntensity * alpha;
                    newSunIntensity = true;
                }
                else if (sunLightIntensity != EntityManager.Instance.sunIntensity)
                {
                    // This branch only runs when the stored intensity differs from full, so Update
                    // is not flagged again while the sun stays up.
                    scaleFactor = 1.0f;
                    sunLightIntensity = EntityManager.Instance.sunIntensity;
                    newSunIntensity = true;
                }

            }

            // The sunrise hour angle acos(−tan φ · tan δ), in degrees, is divided by 15 to get
            // hours, then shifted by evt. At the equator this gives acos(0) = 90 degrees, which is
            // 6 hours, so with evt = 0 sunrise is 6 and sunset is 18.
            double sunrise1 = (1.0 / 15.0) * Mathf.Acos(-Mathf.Tan((float)ROSH) * Mathf.Tan((float)ELD)) / Rad - (evt / 60);
            double sunrise = 12 - sunrise1;
            double sunset = 12 + sunrise1;

            udtSunCoordinates.sunrise = sunrise;
            udtSunCoordinates.sunset = sunset;
        }


        #endregion

        #region Runtime functions
        // Use this for initialization
        void Start()
        {

            // Until this runs, sunLight is null, so sunpos2 skips its intensity update.
            sunLight = gameObject.GetComponent<Light>();

            if (SkyLightChildrenRoot != null)
            {
                if (extraSkyLights == null)
                {
                    // The lights are collected before the root is deactivated, because
                    // GetComponentsInChildren without includeInactive skips inactive objects.
                    extraSkyLights = SkyLightChildrenRoot.GetComponentsInChildren<Light>();
                }
                // The collected lights stay referenced, so updateBackdropLights can still set
                // their intensity.
                SkyLightChildrenRoot.SetActive(false);
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (sunMatrixChanged)
            {
                sunMatrixChanged = false;
                updateBackdropLights();
            }
            if (newSunIntensity)
            {
                newSunIntensity = false;
                // Fog is a fixed bluish grey scaled by scaleFactor; for example, 0.5 gives (0.225,
                // 0.25, 0.275).
                sunLight.intensity = sunLightIntensity;
                RenderSettings.fogColor = new Color((scaleFactor) * 0.45f, (scaleFactor) * 0.5f, (scaleFactor) * 0.55f);
            }
        }

        /// <summary>
        /// Backdrop intensity depends only on the downward part of this object's forward vector, so
        /// the transform must already face the new sun direction.
        /// </summary>
        public void updateBackdropLights()
        {
            if (extraSkyLights != null)
            {
                // A forward vector that points level or upward gives no backdrop light.
                if (gameObject.transform.forward.y >= 0.0f)
                {
                    extraSkyLightIntensity = 0.0f;
                }
                else
                {
                    extraSkyLightIntensity = -gameObject.transform.forward.y;
                    extraSkyLightIntensity -= 0.6f;
                    // With x = −forward.y, the intensity is 3.45(x − 0.6)³ + 0.75. At x = 0.6 it
                    // is 0.75, at x = 1 it is about 0.97, and as x approaches 0 it falls to about
                    // 0.005. The clamp keeps the result between 0 and 1.
                    extraSkyLightIntensity = extraSkyLightIntensity * extraSkyLightIntensity * extraSkyLightIntensity * 3.45f + 0.75f;
                    if (extraSkyLightIntensity > 1.0f)
                        extraSkyLightIntensity = 1.0f;
                    else if (extraSkyLightIntensity < 0.0f)
                        extraSkyLightIntensity = 0.0f;
                }
                foreach (Light l in extraSkyLights)
                    l.intensity = extraSkyLightIntensity;

            }
        }
        #endregion
    }
}
