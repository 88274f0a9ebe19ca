/*
 * Ignores events on side files such as shortcuts, temporary files, desktop.ini and Office "~$"
 * owner files by testing the upper-case path against fixed suffixes and folder markers. A rename
 * is ignored only when both the old and the new name are of that kind, so renaming a temporary
 * file to a real document is still reported. Each verdict is logged at trace level.
 */
using NLog;
using System;
using System.IO;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// This filter removes autocreated names by Office and Windows.
    /// </summary>
    public class DropUselessNamesFilter : IFilter
    {
        #region logger

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Private static functions

        private static Func<IActivityEvent, string, FilterResult> DropUselessNames = (e, pathUpperCase) =>
        {
            if (e.Operation == Operation.Rename)
            {
                var removedSrc = IsUselessPath(pathUpperCase);
                // RenamePath is upper-cased here because, unlike the main path, it arrives as the
                // event gives it.
                var removedDst = IsUselessPath(e.RenamePath.ToUpper());
                // Example: "~$REPORT.DOCX" renamed to "REPORT.DOCX" is reported because only the
                // source is a side file, while "A.TMP" renamed to "B.TMP" is ignored.
                if (removedSrc && removedDst)
                    return FilterResult.IgnoreEvent;
                else
                    return FilterResult.ReportEvent;
            }
            else
            {
                if (IsUselessPath(pathUpperCase))
                    return FilterResult.IgnoreEvent;
                else
                    return FilterResult.ReportEvent;
            }
        };

        /// <summary>
        /// The tests expect upper-case input, so a lower-case ".tmp" path would not match. Suffix
        /// tests look at the whole path, so a name ending in "MYDESKTOP.INI" also matches. The
        /// folder markers need backslashes on both sides, so a path that uses forward slashes does
        /// not match them.
        /// </summary>
        private static bool IsUselessPath(String filePath)
        {
            return
                (
                filePath.EndsWith(".LNK") ||
                filePath.EndsWith(".TMP") ||
                filePath.EndsWith(".DS_STORE") ||
                filePath.EndsWith(".POLICY") ||
                filePath.EndsWith(".MANIFEST") ||
                filePath.EndsWith("DESKTOP.INI") ||
                filePath.Contains(@"\.TEMPORARYITEMS\") ||
                filePath.Contains(@"\~SNAPSHOT\") ||
                filePath.EndsWith(".LACCDB") ||
                filePath.EndsWith(".LDB") ||
                filePath.EndsWith(@"\WATSONRC.DAT") ||
                IsOfficeTempFile(filePath)
                );
        }

        /// <summary>
        /// Office marks opened document by ~$xxx.doc filename.
        /// </summary>
        /// <param name="filePath">File name</param>
        /// <returns>TRUE if filter must be applied otherwise FALSE.</returns>
        private static bool IsOfficeTempFile(String filePath)
        {
            // The "~$" prefix is tested on the file name alone and the extension on the full path.
            // Example: "\DOCS\~$PLAN.DOCX" matches, but "\~$DIR\PLAN.DOCX" does not, because its
            // file name is "PLAN.DOCX".
            return (Path.GetFileName(filePath).StartsWith(@"~$") &&
                (filePath.EndsWith(".DOC") ||
                filePath.EndsWith(".DOCX") ||
                filePath.EndsWith(".ODT") ||
                filePath.EndsWith(".PPT") ||
                filePath.EndsWith(".PPTX") ||
                filePath.EndsWith(".PUB") ||
                filePath.EndsWith(".RTF") ||
                filePath.EndsWith(".TXT") ||
                filePath.EndsWith(".WPS") ||
                filePath.EndsWith(".XLSX") ||
                filePath.EndsWith(".XSN") ||
                filePath.EndsWith(".XML") ||
                filePath.EndsWith(".DOCM") ||
                filePath.EndsWith(".DOTX") ||
                filePath.EndsWith(".DOTM") ||
                filePath.EndsWith(".DOT") ||
                filePath.EndsWith(".MHT") ||
                filePath.EndsWith(".HTM") ||
                filePath.EndsWith(".XLSM") ||
                filePath.EndsWith(".XLSB") ||
                filePath.EndsWith(".XLTX") ||
                filePath.EndsWith(".XLTM") ||
                filePath.EndsWith(".XLAM") ||
                filePath.EndsWith(".ODS") ||
                filePath.EndsWith(".PPTM") ||
                filePath.EndsWith(".POTX") ||
                filePath.EndsWith(".POTM") ||
                filePath.EndsWith(".POT") ||
                filePath.EndsWith(".THMX") ||
                filePath.EndsWith(".PPSX") ||
                filePath.EndsWith(".PPSM") ||
                filePath.EndsWith(".PPS") ||
                filePath.EndsWith(".ODP") ||
                filePath.EndsWith(".PDF") ||
                filePath.EndsWith(".XPS")));
        }

        #endregion Private functions

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            var result = DropUselessNames(e, path);
            Log.Trace("Evaluated to {0}", result);
            return result;
        }

        #endregion IFilter
    }
}
