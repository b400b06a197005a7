using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Xml.Serialization;

using ControlsExtensions;
using FinanceMath;
using NetFinanceData;
using ReturnGraph;
using GeneralHelpers;
using GeneralHelpers.windows;

namespace Calnedex
{
    /// <summary>
    /// static helper functions
    /// </summary>
    public static class StaticFunctions
    {
        #region common functions
        /// <summary>
        /// delete all old files according to date
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="toDate"></param>
        public static void deleteAllFilesAt(String folderName, DateTime toDate)
        {
            // Only files directly inside the folder are checked, not those in subfolders.
            String[] dirs = Directory.GetFiles(folderName);

            // file name must have a time stamp of yyyyMMdd
            foreach (String file in dirs)
            {
                // Each name must have eight digits in yyyyMMdd form right after its last
                // underscore. A shorter tail throws ArgumentOutOfRangeException, and non-date
                // digits throw FormatException, which stops the whole loop.
                String dtstr = file.Substring(file.LastIndexOf("_")+1, 8);
                DateTime dt = DateTime.ParseExact(dtstr, "yyyyMMdd", null);
              
                // if date stamp, is older than toDate delete it
                if (dt < toDate)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception) { }
                }
            }

        }

        #endregion Strategyf
    }
}
