/*
 * Two static filters over usage records. The first keeps every record that has a software version
 * and adds each one a second time when the third dot-separated part of its version parses as an
 * integer of at least 8275; records with a null or empty version are dropped. The second sorts
 * records by license and timestamp, then drops repeats of the same license that arrive close
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RegistrationDataLayer;

namespace LicenseManager.Perspectives
{
    public class DuplicateTreatement
    {
       public static List<UsageInfo> addDuplicates(List<UsageInfo> data)
        {
            List<UsageInfo> returnList = new List<UsageInfo>();

            for (int i = 0; i < data.Count; i++)
            {
                if (!String.IsNullOrEmpty(data[i].SoftwareVersion))
                {
                    string[] version = data[i].SoftwareVersion.Split('.');
                    int svn          = 0;

                    // For example, "2.1.8300" is added twice, while "2.1" or "2.1.x" is added
                    // once.
                    if (version.Length >= 3 && int.TryParse(version[2], out svn) && svn >= 8275)
                    {
                        returnList.Add(data[i]);
                    }
                    returnList.Add(data[i]);
                }
            }
            return returnList;
        }

       public static List<UsageInfo> removeDuplicates(List<UsageInfo> data)
       {
            // The Registration server receives double entries from most GUI's.
            if ((data != null) && (data.Count > 0))
            {
                // Sorting puts each license's records next to each other in timestamp order, so
                // each record only has to be compared with the one before it.
                data = data.OrderBy(x => x.License).ThenBy(x => x.TimeStamp).ToList();

                List<UsageInfo> filteredData = new List<UsageInfo>();

                // The first sorted record is always kept because it has no predecessor.
                filteredData.Add(data[0]);

                for (int i = 1; i < data.Count; i++)
                {
                    // multiple hits within three seconds are perceived as a double entry
                    DateTime t1 = DateTime.Parse(data[i].TimeStamp);
                    DateTime t2 = DateTime.Parse(data[i - 1].TimeStamp);
                    // The gap is measured from the previous input record, not the last kept one,
                    // so hits at 0, 2, 4 and 6 seconds keep only the first. DateTime.Parse throws
                    // on an unparsable timestamp.
                    if ((t1.Subtract(t2).TotalSeconds > 3) || (data[i].License.Equals(data[i - 1].License) == false))
                    {
                        filteredData.Add(data[i]);
                    }
                }
                data = filteredData;
            }
            // A null or empty input is returned unchanged.
            return data;
         }
    }
}
