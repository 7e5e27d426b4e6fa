/*
 * Finds files whose names contain any of a set of keywords, searching the documents, downloads and
 * desktop folders. GetPathsByKeywords decodes the JSON keyword and extension lists, starts one
 * SearchFolder per root and concatenates the results. FindFiles lists every file under a root
 * recursively, keeps whitelisted extensions, and yields a File when a keyword equals a whole word
 * or a camel-case part of the name. Matching ignores case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvriLix.Data.Defaults;
using EvriLix.FileSystem.FileScanner.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SharedLib;
using EvriLix.SystemBase.Utils;
using File = EvriLix.FileSystem.Shared.Structure.File;
using IO = EvriLix.SystemBase.IO;

namespace EvriLix.FileSystem.FileScanner
{
    [AppScope(Scope.UserProcess, true)]
    public class FileScanner : IFileScanner
    {
        /// <summary>
        /// Characters that split a name into words for whole-word matching.
        /// </summary>
        private const string NAME_SEPARATORS = " _-.";
        /// <summary>
        /// Each match is a run of capitals followed by lowercase letters or digits, so
        /// "MyTaxReport2020" yields "My", "Tax" and "Report2020", while "PDFFile" yields the single
        /// token "PDFFile".
        /// </summary>
        private readonly Regex _camelCaseRegex = new Regex("([A-Z]+[a-z0-9]+)", RegexOptions.Compiled);

        /// <summary>
        /// Both arguments are JSON string arrays, e.g. filterString ["tax","invoice"] and
        /// extensionsWhitelist ["pdf","docx"].
        /// </summary>
        public async Task<IEnumerable<FileStructureItem>> GetPathsByKeywords(string filterString, string extensionsWhitelist)
        {
            if (string.IsNullOrEmpty(filterString))
            {
                return new List<FileStructureItem>();
            }

            var filters = JsonConvert.DeserializeObject<List<string>>(filterString);
            // A JSON null here leaves extensions null, which FindFiles treats as no extension
            // filter.
            var extensions = JsonConvert.DeserializeObject<List<string>>(extensionsWhitelist);

            // The three roots are searched concurrently and their results are flattened in the
            // order the roots are listed.
            return (await Task.WhenAll(new[] {
                Constants.DocumentsPath,
                Constants.DownloadsPath,
                Constants.DesktopPath
            }.Select(x => SearchFolder(x, filters, extensions)))).SelectMany(r => r);
        }

        private async Task<IEnumerable<FileStructureItem>> SearchFolder(string folder,
            IEnumerable<string> filters,
            IEnumerable<string> extensionsWhitelist)
        {
            // A missing root contributes nothing.
            if (!IO.DirectoryExists(folder))
            {
                return new List<FileStructureItem>();
            }

            var foundFiles = new List<FileStructureItem>();

            // AddRange enumerates the lazy FindFiles iterator fully, so all disk access happens
            // here.
            foundFiles.AddRange(FindFiles(folder, filters, extensionsWhitelist));

            return foundFiles;
        }

        private IEnumerable<FileStructureItem> FindFiles(
            string folder,
            IEnumerable<string> filters,
            IEnumerable<string> extensionsWhitelist)
        {
            var files = IO.GetFiles(folder, "*.*", System.IO.SearchOption.AllDirectories);

            if (extensionsWhitelist != null)
            {
                // Whitelist entries carry no leading dot: "pdf" matches "Report.PDF". ToArray
                // stops the filter from being re-run on later enumeration.
                files = files.Where(file => extensionsWhitelist.Any(ext =>
                    System.IO.Path.GetExtension(file.FullName).Equals("." + ext,
                        StringComparison.CurrentCultureIgnoreCase))).ToArray();
            }

            foreach (var file in files)
            {
                // A file is yielded once even when several keywords match it.
                if (filters.Any(filter => NameMatchesFilter(file.NameWithoutExtension, filter)))
                {
                    yield return new File(file.FullName, null);
                }
            }
        }

        private IEnumerable<FileStructureItem> FindFolders(
            string folder,
            IEnumerable<string> filters)
        {
            var dirs = IO.GetDirectories(folder, "*.*", System.IO.SearchOption.AllDirectories);
            foreach (var dir in dirs)
            {
                // Same matching as FindFiles, applied to directory names.
                if (filters.Any(filter => NameMatchesFilter(dir.Name, filter)))
                {
                    yield return new Folder(dir.FullName, null);
                }
            }
        }

        /// <summary>
        /// Whole-word match first: "tax_report-2020" splits into "tax", "report", "2020", so
        /// "report" matches but "rep" does not.
        /// </summary>
        private bool NameMatchesFilter(string name, string filter)
        {
            return name.Split(NAME_SEPARATORS.ToCharArray()).Any(word => word.Equals(filter, StringComparison.CurrentCultureIgnoreCase))
                   || CamelCaseNameMatchesFilter(name, filter);
        }

        /// <summary>
        /// Catches names without separators: "MyTaxReport" matches "tax" here but not in the split
        /// check.
        /// </summary>
        private bool CamelCaseNameMatchesFilter(string name, string filter)
        {
            foreach (Match match in _camelCaseRegex.Matches(name))
            {
                if (match.Value.Equals(filter, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;        
                }
            }

            return false;
        }
    }
}
