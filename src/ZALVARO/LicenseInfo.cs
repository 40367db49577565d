/*
 * Fills the two static records from a controller's registers. ReadLicInfo reads the license words,
 * builds the current time from the controller's clock registers, and turns each packed expiry
 * value into whole days left. Callers read VLicense.LicenseInfo and RepairInfo afterwards; until a
 * read succeeds, both hold their field defaults.
 */
using System;

namespace ZALVARO
{
    public class VLicenseInfo
    {
        public uint id_code;
        public uint expireDay;
        public uint presentid;

        /// <summary>
        /// Stays at this default until ReadLicInfo gets through the date math; after a read, a
        /// negative value means the expiry date has passed.
        /// </summary>
        public int updays = 36500;//授权天数
    }
    public class VRepairInfo
    {
        public uint expireDay;
        public int updays = 36500;//维修到期天数
    }
    public class VLicense
    {
        public static VLicenseInfo LicenseInfo = new VLicenseInfo();
        public static VRepairInfo RepairInfo = new VRepairInfo();

        public static void ReadLicInfo(VPlcXinje mb)
        {
            try
            {
                // ReadDWord results are cast to uint, so a negative register value wraps to a
                // large unsigned number.
                LicenseInfo.id_code = (uint)mb.ReadDWord("HD66");
                LicenseInfo.expireDay = (uint)mb.ReadDWord("HD60");
                LicenseInfo.presentid = (uint)mb.ReadDWord("HD64");

                // The controller clock supplies a two-digit year and no minutes, so now is
                // truncated to the hour.
                int year = mb.ReadWord("SD18");
                int month = mb.ReadWord("SD17");
                int day = mb.ReadWord("SD16");
                int hour = mb.ReadWord("SD15");

                DateTime now = new DateTime(2000 + year, month, day, hour, 0, 0);

                // Expiry values are packed decimal digits: for a value v, the day is v/100%100,
                // the month v/10000%100 and the year v/1000000%100, and the two lowest digits are
                // dropped. A zero or out-of-range month or day makes the DateTime constructor
                // throw, which lands in the catch below and leaves the later fields untouched.
                int u = (int)LicenseInfo.expireDay;
                int dd = u / 100 % 100;
                int mm = u / 10000 % 100;
                int yy = u / 1000000 % 100;

                DateTime licd = new DateTime(2000 + yy, mm, dd);

                LicenseInfo.updays = (licd - now).Days;

                int xx = mb.ReadDWord("HD56");
                 
                // A zero repair register falls back to this fixed value so that the repair date
                // can still be built.
                if(xx==0)
                    xx=2024010110;
     
                int ddx = xx / 100 % 100;
                int mmx = xx / 10000 % 100;
                int yyx = xx / 1000000 % 100;

                DateTime repaird = new DateTime(2000 + yyx, mmx, ddx);

                RepairInfo.updays = (repaird - now).Days;
                RepairInfo.expireDay = (uint)xx;

                u = (int)LicenseInfo.expireDay;
                dd = u / 100 % 100;
                mm = u / 10000 % 100;
                yy = u / 1000000 % 100;

                repaird = new DateTime(2000 + yy, mm, dd);

                LicenseInfo.updays = (repaird - now).Days;
            }
            catch (Exception e)
            {
                // Errors are only logged and the caller gets no signal; fields set before the
                // failure keep their new values.
                VLog.AddError(e.Message);
            }
        }
    }
}
