// Does the part of a viewer program: loads an archive through RpfViewerDataContext and lists it,
// or extracts or views one of its entries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using LORVIVIO.Editor;
using LORVIVIO.Rpf.Commands;
using LORVIVIO.Rpf.ViewModel;

namespace LORVIVIO.Rpf.Example
{
    internal static class Program
    {
        /// <summary>
        /// Exit codes: 0 on success; 1 when the archive is missing, the entry is not found, or its
        /// data cannot be read; 2 for a wrong argument count.
        /// </summary>
        private static int Main(string[] args)
        {
            // Accepts exactly one argument, four with extract second, or three with view second;
            // for example "a.rpf view dir/b.txt" passes, while "a.rpf view" and "a.rpf extract x"
            // fall through to the usage line.
            if (args.Length != 1 && !(args.Length == 4 && args[1] == "extract") && !(args.Length == 3 && args[1] == "view"))
            {
                Console.Error.WriteLine("usage: <archive.rpf> [extract <entry path> <destination> | view <entry path>]");
                return 2;
            }

            RpfViewerDataContext context = new RpfViewerDataContext();
            // The handlers print the load outcome and the unload. As the tests check, a file that
            // is not an archive makes Load report Successful false rather than throw, and the
            // listing below then comes out empty.
            context.LoadedFile += (sender, e) => Console.WriteLine("Loaded {0}: successful {1}", e.Path, e.Successful);
            context.UnloadedFile += (sender, e) => Console.WriteLine("Unloaded");
            // Only a missing archive is caught here; any other exception from Load leaves Main
            // unhandled.
            try
            {
                context.Load(args[0]);
            }
            catch (FileNotFoundException)
            {
                Console.Error.WriteLine("error: there is no archive at {0}", args[0]);
                return 1;
            }

            // The finally unloads on every exit past this point, including the error returns and
            // any exception, so UnloadedFile prints once for each run that got the archive loaded.
            try
            {
                if (args.Length == 1)
                {
                    List(context);
                    return 0;
                }

                // Entries are matched in the slash form that FullName builds, so a path typed as
                // dir\b.txt becomes dir/b.txt; the comparison is ordinal and case-sensitive, and
                // the first match wins.
                string wanted = args[2].Replace('\\', '/');
                PackEntryViewModel entry = context.AllEntries.FirstOrDefault(e => FullName(e) == wanted);
                if (entry == null)
                {
                    Console.Error.WriteLine("error: the archive holds no entry {0}", args[2]);
                    return 1;
                }

                if (args[1] == "view")
                {
                    View(entry);
                    return 0;
                }

                // A null result means the entry gave no readable data; it is reported with exit
                // code 1.
                byte[] data = context.PackFileViewModel.ExtractEntryToByteArray(entry);
                if (data == null)
                {
                    Console.Error.WriteLine("error: the entry {0} holds no data that can be read", args[2]);
                    return 1;
                }

                // WriteAllBytes creates the destination or overwrites it.
                File.WriteAllBytes(args[3], data);
                Console.WriteLine("Extracted {0} bytes to {1}", data.Length, args[3]);
                return 0;
            }
            finally
            {
                context.Unload();
            }
        }

        private static string FullName(PackEntryViewModel entry)
        {
            // Root entries have an empty Path, so a.txt stays a.txt, while b.txt inside dir
            // becomes dir/b.txt.
            return entry.Path.Length == 0 ? entry.Name : entry.Path + "/" + entry.Name;
        }

        private static void List(RpfViewerDataContext context)
        {
            foreach (PackEntryViewModel e in context.AllEntries)
            {
                // The name is left-aligned and padded to 24 characters and the category to 9.
                // Sizes use the current culture's group separators, and the ratio shows one
                // decimal.
                string line = String.Format(CultureInfo.CurrentCulture, "{0,-24} {1,-9} size {2,9:N0} packed {3,9:N0} ratio {4,5:F1}%",
                    FullName(e), e.CategoryName, e.Size, e.Packed, e.Ratio);
                // The tests show these resource strings as null for plain files, so they are
                // appended only for resources.
                if (e.Category == PackEntryCategory.Resource)
                {
                    line += String.Format(CultureInfo.CurrentCulture, " version {0} virtual {1} ({2} x {3}) physical {4} ({5} x {6})",
                        e.VersionString, e.VirtualSizeString, e.VirtualChunkCountString, e.VirtualChunkSizeString,
                        e.PhysicalSizeString, e.PhysicalChunkCountString, e.PhysicalChunkSizeString);
                }

                Console.WriteLine(line);
            }

            PackFileViewModel pack = context.PackFileViewModel;
            // The key prints as eight hex digits. The Total properties below are already formatted
            // text such as "Total: 526,306 bytes", so they are printed as they come.
            Console.WriteLine("Platform {0}, encryption key 0x{1:X8}, virtual leaf {2}, physical leaf {3}",
                pack.Platform, pack.EncryptionKey, pack.VirtualLeafSize, pack.PhysicalLeafSize);
            Console.WriteLine("Files {0}, resources {1}, unknown {2}", pack.FileCount, pack.ResourceCount, pack.UnknownCount);
            Console.WriteLine("Size {0}; packed {1}; virtual {2}; physical {3}; virtual chunks {4}; physical chunks {5}",
                pack.TotalSize, pack.TotalPacked, pack.TotalVirtualSize, pack.TotalPhysicalSize,
                pack.TotalVirtualChunkCount, pack.TotalPhysicalChunkCount);
        }

        private static void View(PackEntryViewModel entry)
        {
            // The action turns its command parameter into entries through this cast. Run is given
            // a one-element array; the tests show CanExecute true for one entry and false for none
            // or two.
            ViewFileAction action = new ViewFileAction(parameter => (IEnumerable<PackEntryViewModel>)parameter);
            action.Run(new[] { entry }, new ConsoleMessageBoxService(), new CommonDialogService());
        }

        private sealed class ConsoleMessageBoxService : IMessageBoxService
        {
            public void Show(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
            {
                // Caption, button and icon are ignored; only the message text reaches the console.
                Console.WriteLine(message);
            }
        }

        private sealed class CommonDialogService : ICommonDialogService
        {
        }
    }
}
