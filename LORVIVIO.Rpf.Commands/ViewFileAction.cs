/*
 * Extracts one selected pack entry into the system temp folder and opens it with the shell's
 * default handler, gathering any failures into a single message box. Execute first resolves the
 * message box and dialog services. It then builds a temp path from the entry's bare file name and
 * checks with IsInsideFolder that the path stays under the temp folder. If that file already
 * exists and is read-only, it picks a numbered name instead. Finally it calls the inherited
 * Extract and, on success, Process.Start.
 */
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor;
using LORVIVIO.Rpf.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace LORVIVIO.Rpf.Commands
{
    public class ViewFileAction : ExtractionAction
    {
        #region Constructors
        public ViewFileAction(ParameterResolverDelegate<IEnumerable<PackEntryViewModel>> resolver)
            : base(resolver)
        { }
        #endregion Constructors

        #region Overrides
        public override bool CanExecute(IEnumerable<PackEntryViewModel> commandParameter)
        {
            // Viewing is enabled only when exactly one entry is selected.
            return commandParameter.Count() == 1;
        }

        public override void Execute(IEnumerable<PackEntryViewModel> commandParameter)
        {
            // The CanExecute rule is checked again, so Execute does not rely on CanExecute having
            // been called first.
            if (commandParameter.Count() != 1)
            {
                return;
            }

            IMessageBoxService messageBoxService = GetService<IMessageBoxService>();
            ICommonDialogService dialogService = GetService<ICommonDialogService>();
            // Returns without extracting anything if either service cannot be resolved.
            if (messageBoxService == null || dialogService == null)
            {
                return;
            }

            string tempDir = Path.GetTempPath();
            Dictionary<PackEntryViewModel, string> failures = new Dictionary<PackEntryViewModel, string>();
            foreach (PackEntryViewModel entry in commandParameter)
            {
                if (entry == null)
                {
                    continue;
                }

                // GetFileName drops any directory part of the entry name, so "a/b/c.txt" yields
                // "c.txt"; a null or empty result is reported below as an unknown failure.
                string name = Path.GetFileName(entry.Name);
                string fullFilepath = Path.Combine(tempDir, name ?? String.Empty);
                // Rejects any name whose combined path would resolve outside the temp folder.
                if (String.IsNullOrEmpty(name) || !IsInsideFolder(tempDir, fullFilepath))
                {
                    failures.Add(entry, Resources.StringTable.ExtractionUnknownFailedMsg);
                    continue;
                }

                FileInfo fi = new FileInfo(fullFilepath);
                if (fi.Exists && fi.IsReadOnly)
                {
                    // This file is readonly. We don't want to change another file on disk that could be being
                    // used, so just rename the file itself.
                    int i = 0;
                    // Strips every extension, so "data.tar.gz" becomes "data"; the loop below then
                    // builds "data00.gz", which keeps only the last extension.
                    string filename = Path.GetFileNameWithoutExtension(fullFilepath);
                    while (filename.Contains('.'))
                    {
                        filename = Path.GetFileNameWithoutExtension(filename);
                    }

                    string fileId = null;
                    do
                    {
                        // The first 100 tries use the two-digit suffixes 00 to 99; after that each
                        // try uses a braced GUID string.
                        if (i < 100)
                        {
                            fileId = (i++).ToStringInvariant("D2");
                        }
                        else
                        {
                            fileId = Guid.NewGuid().ToString("B", CultureInfo.CurrentCulture);
                        } 

                        string fileWithId = filename + fileId + Path.GetExtension(name);
                        fullFilepath = Path.Combine(tempDir, fileWithId);
                        fi = new FileInfo(fullFilepath);
                    } while (fi.Exists && fi.IsReadOnly);
                }

                try
                {
                    // The file is opened only when Extract reports success; a false result is
                    // recorded as a stream failure.
                    if (Extract(entry, fullFilepath))
                    {
                        Process.Start(fullFilepath);
                    }
                    else
                    {
                        failures.Add(entry, Resources.StringTable.ExtractionStreamFailedMsg);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    failures.Add(entry, Resources.StringTable.ExtractionPermissionFailedMsg);
                }
                catch (Exception)
                {
                    failures.Add(entry, Resources.StringTable.ExtractionUnknownFailedMsg);
                }
            }

            // Each failing entry adds one line of the form "name - reason" to the message.
            if (failures.Count != 0)
            {
                StringBuilder builder = new StringBuilder();
                foreach (KeyValuePair<PackEntryViewModel, string> pair in failures)
                {
                    builder.Append(pair.Key.Name);
                    builder.Append(" - ");
                    builder.AppendLine(pair.Value);
                }

                messageBoxService.Show(Resources.StringTable.ExtractionFailedMsg.FormatCurrent(builder), String.Empty,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion Overrides

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator makes the prefix test match only whole folder names, so a
            // root of "C:\Temp\" does not accept "C:\Temp2\x". The comparison ignores case.
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
