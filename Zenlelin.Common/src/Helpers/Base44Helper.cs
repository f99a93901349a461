/*
 * Converts an extracted front-end project that calls a base44 client into one that calls a
 * generated REST back end, and generates back-end C# files from SQL table definitions.
 * DeployFrontEnd drives the front-end path: it extracts the archive, writes a helper module and a
 * .env file, and turns function files into exported modules. It then rewrites entity imports and
 * base44 calls into fetch requests, edits index.html, runs npm install and build, and adds a
 * firewall rule when a web port is set. GenerateBackEndFiles drives the back-end path: for each
 * CREATE TABLE statement it writes a model, a DTO and a controller and registers each in the
 * .csproj, then writes one DbContext listing every DbSet. The methods share no state besides files
 * on disk, so order matters: ReplaceConstantsToValues runs before UpdateRequestsInDirectory
 * because it produces the base44.entities.X forms the call rewriter matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using log4net;
using Zenlelin.Common.Domain.Constants;
using Zenlelin.Domain.Core.ViewModels;
using WidgetsViewModel = Zenlelin.Domain.Core.ViewModels.WidgetsViewModel;
using System.IO;

namespace Zenlelin.Common.Helpers
{
    /// <summary>
    /// Static helpers with no shared state apart from the logger, which only BackupAppDataDirectory
    /// uses; all paths are joined with backslashes, so they assume Windows.
    /// </summary>
    public static class Base44Helper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Walks path depth first, skipping any subdirectory whose path ends in node_modules, and
        /// passes every .js, .jsx, .ts and .tsx file to ReplaceBase44Calls. Subfolders are handled
        /// before the files of the current folder. fePath is carried unchanged so ImportLineToFile
        /// can compute import prefixes relative to the front-end src folder. The suffix checks are
        /// case-sensitive, so a file ending in .JS is not rewritten.
        /// </summary>
        public static void UpdateRequestsInDirectory(string fePath, string path)
        {
            foreach (var dir in Directory.GetDirectories(path))
                if (!dir.EndsWith("node_modules"))
                    UpdateRequestsInDirectory(fePath, dir);

            foreach (var file in Directory.GetFiles(path))
                if (file.EndsWith(".js") || file.EndsWith(".jsx") ||
                    file.EndsWith(".ts") || file.EndsWith(".tsx"))
                    ReplaceBase44Calls(fePath, file);
        }

        /// <summary>
        /// Registers relativePath as a Compile item in the first .csproj found under
        /// widgetsDirectoryPath\databaseName\&lt;BaseApiProjectName&gt;\&lt;BaseApiProjectName&gt;.
        /// The item goes into the first ItemGroup that already has Compile children, or into a new
        /// ItemGroup appended to the root. The file is saved only when no Compile element has the
        /// same Include text, so repeated calls for one path change nothing. That comparison is
        /// exact and case-sensitive.
        /// </summary>
        public static void AddFileToConfigs(string databaseName, string relativePath, string widgetsDirectoryPath)
        {
            var csprojFilePath = Directory
                .GetFiles(widgetsDirectoryPath + @"\" + databaseName + @"\" + WidgetsConstants.BaseApiProjectName + @"\" + WidgetsConstants.BaseApiProjectName, "*.csproj")
                .FirstOrDefault();

            if (csprojFilePath == null)
                throw new Exception("Could not find .csproj file!");

            var xml = XDocument.Load(csprojFilePath);
            // New and searched elements must carry the root's default namespace to match existing
            // ones; if the root declares none this is XNamespace.None and plain names are used.
            XNamespace ns = xml.Root.GetDefaultNamespace();

            var compileGroup = xml.Descendants(ns + "ItemGroup")
                                  .FirstOrDefault(group => group.Elements(ns + "Compile").Any());
            if (compileGroup == null)
            {
                // Create an ItemGroup if missing
                compileGroup = new XElement(ns + "ItemGroup");
                xml.Root.Add(compileGroup);
            }

            if (!compileGroup.Elements(ns + "Compile")
                             .Any(e => (string)e.Attribute("Include") == relativePath))
            {
                compileGroup.Add(new XElement(ns + "Compile",
                    new XAttribute("Include", relativePath)));
                xml.Save(csprojFilePath);
            }
        }

        /// <summary>
        /// Reads a .env-style file and returns the two front-end port values, treating each line as
        /// key=value. Lines with no '=' or more than one '=' are ignored, and keys and values are
        /// trimmed. A missing key leaves its port at 0. Because int.TryParse writes 0 on failure, a
        /// later line with the same key but an unparsable value resets an earlier valid port to 0,
        /// and a later valid line overrides an earlier one.
        /// </summary>
        public static (int port, int sslPort) GetPortsFromEnv(string filePath)
        {
            int port = 0, sslPort = 0;

            var lines = File.ReadAllLines(filePath);

            foreach (var line in lines)
            {
                var keyValuePair = line.Split('=');
                if(keyValuePair.Length==2)
                {
                    string key = keyValuePair[0].Trim();
                    string value = keyValuePair[1].Trim();
                    if (key == WidgetsConstants.FrontEndServerPortKey)
                    {
                        int.TryParse(value, out port);
                    }
                    else if (key == WidgetsConstants.FrontEndServerSslPortKey)
                    {
                        int.TryParse(value, out sslPort);
                    }
                }
            }
            return (port, sslPort);
        }

        /// <summary>
        /// Turns off authentication by plain text replacement in src\api\base44Client.js. Only the
        /// exact spelling "requiresAuth: true" with a single space matches, and every occurrence is
        /// replaced. The file is rewritten even when nothing matched, and nothing happens when the
        /// file is absent.
        /// </summary>
        public static void SetAuthToFalse(string pathToFrontEndDirectory)
        {
            var filePath = pathToFrontEndDirectory + @"\src\api\base44Client.js";
            if (File.Exists(filePath))
            {
                var content = File.ReadAllText(filePath);
                var updatedContent = content.Replace("requiresAuth: true", "requiresAuth: false");
                File.WriteAllText(filePath, updatedContent);
            }
        }

        /// <summary>
        /// Replaces the text between the title open and close tags in index.html with newTitle.
        /// newTitle is inserted as-is, without HTML encoding, and the method returns silently when
        /// the file or either tag is missing.
        /// </summary>
        public static void UpdateSiteTitle(string pathToFrontEndDirectory, string newTitle)
        {
            var filePath = pathToFrontEndDirectory + @"\index.html";

            if (File.Exists(filePath))
            {
                var content = File.ReadAllText(filePath);

                // This Contains check is ordinal and case-sensitive while the IndexOf below
                // ignores case, so a tag written only in a different case makes the method return
                // here.
                if (!content.Contains(WidgetsConstants.FrontEndSiteTitleOpenTag))
                {
                    return;
                }

                int startIndex = content.IndexOf(WidgetsConstants.FrontEndSiteTitleOpenTag, StringComparison.OrdinalIgnoreCase);
                if (startIndex < 0)
                {
                    return;
                }
                // Moves past the open tag so the prefix keeps the tag itself, and the close tag is
                // searched from there, so only the first title is changed. Example: an open tag
                // found at 10 that is 7 characters long gives startIndex 17; the text from 17 up
                // to endIndex is dropped and newTitle takes its place, with both tags kept.
                startIndex += WidgetsConstants.FrontEndSiteTitleOpenTag.Length;

                int endIndex = content.IndexOf(WidgetsConstants.FrontEndSiteTitleCloseTag, startIndex, StringComparison.OrdinalIgnoreCase);
                if (endIndex < 0)
                {
                    return;
                }
                content = content.Substring(0, startIndex) + newTitle + content.Substring(endIndex);

                File.WriteAllText(filePath, content);
            }
        }

        /// <summary>
        /// Copies the favicon from a fixed subfolder of installFolder into the front-end root and
        /// points index.html at it. installFolder is concatenated without a separator, so it needs
        /// a trailing backslash. File.Copy throws if the source icon is missing and overwrites an
        /// existing icon. The copy happens before the HTML is inspected, so the icon is placed even
        /// when the HTML is then left unchanged.
        /// </summary>
        public static void UpdateSiteIcon(string pathToFrontEndDirectory, string installFolder)
        {
            string sourceFavIconPath = installFolder + @"Monitors AnyWhere\Web.Client\favicon.ico";
            string filePath = pathToFrontEndDirectory + @"\index.html";

            if (!File.Exists(filePath))
                return;

            string faviconFileName = Path.GetFileName(sourceFavIconPath);
            string destFaviconPath = pathToFrontEndDirectory + @"\" + faviconFileName;
            File.Copy(sourceFavIconPath, destFaviconPath, true);

            string htmlContent = File.ReadAllText(filePath);
            string newFaviconLink = $"<link rel=\"icon\" type=\"image/x-icon\" href=\"/{faviconFileName}\" />";

            // An existing favicon link matched by the pattern is replaced, every match and
            // ignoring case. Otherwise the link is inserted on a new, indented line after each
            // occurrence of the title close tag. With neither present, the HTML is not written.
            if (Regex.IsMatch(htmlContent, WidgetsConstants.FrontEndFaviconLinkTagPattern, RegexOptions.IgnoreCase))
            {
                htmlContent = Regex.Replace(
                    htmlContent,
                    WidgetsConstants.FrontEndFaviconLinkTagPattern,
                    newFaviconLink,
                    RegexOptions.IgnoreCase);
            }
            else if (htmlContent.Contains(WidgetsConstants.FrontEndSiteTitleCloseTag))
            {
                htmlContent = htmlContent.Replace(
                    WidgetsConstants.FrontEndSiteTitleCloseTag,
                    WidgetsConstants.FrontEndSiteTitleCloseTag + Environment.NewLine + "    " + newFaviconLink);
            }
            else
            {
                return;
            }

            File.WriteAllText(filePath, htmlContent);
        }

        /// <summary>
        /// Rewrites named imports from entities/&lt;Name&gt; and integrations/Core so the imported
        /// names are reached through the base44 object, then turns "await X" into "await
        /// base44.entities.X" for entity aliases. There are three passes over one file list. The
        /// first rewrites imports and writes changed files. The second collects aliases from the
        /// files as the first pass left them. The third applies the alias rewrite everywhere. The
        /// list is built once, and both the node_modules filter and the extension test are plain,
        /// case-sensitive string tests on the full path.
        /// </summary>
        public static void ReplaceConstantsToValues(string rootPath)
        {
            var targetExtensions = new[] { ".js", ".jsx", ".ts", ".tsx" };
            HashSet<string> allAssignedEntities = new HashSet<string>();

            // Get all files in the directory
            var allFiles = Directory.EnumerateFiles(rootPath, "*.*", SearchOption.AllDirectories)
                .Where(f => !f.Contains("node_modules") &&
                            targetExtensions.Contains(Path.GetExtension(f)))
                .ToList();

            foreach (var file in allFiles)
            {
                var content = File.ReadAllText(file);
                var updated = content;

                // Match single import statement that includes 'entities'
                var singleImportPattern = @"import\s*\{\s*([^}]+)\s*\}\s*from\s*['""](?:@/)?entities/(\w+)['""];?\r?\n?";
                // Matches come from the unmodified content but are removed from updated with
                // string Replace, so the exact import text is deleted wherever it appears.
                // Example: "import { User, Project } from '@/entities/all';" yields User and
                // Project, the line is deleted, and "User.list(" becomes
                // "base44.entities.User.list(".
                foreach (Match importMatch in Regex.Matches(content, singleImportPattern))
                {
                    var importedTypes = importMatch.Groups[1].Value
                        .Split(',')
                        .Select(n => n.Trim())
                        .Where(n => !string.IsNullOrEmpty(n))
                        .ToArray();

                    updated = updated.Replace(importMatch.Value, string.Empty);

                    foreach (var type in importedTypes)
                    {
                        // The \b on both sides keeps "MyUser." from matching and requires a word
                        // character after the dot, so only member accesses such as "User.create"
                        // are rewritten.
                        var starter = $@"\b{Regex.Escape(type)}\.\b";
                        var replacement = $"base44.entities.{type}.";

                        updated = Regex.Replace(updated, starter, replacement);
                    }
                }

                // This pattern runs on updated, so it sees the text after entity imports were
                // removed.
                var coreImportPattern = @"import\s*\{\s*([^}]+)\s*\}\s*from\s*['""](?:@/)?integrations/Core['""];?\r?\n?";
                foreach (Match importMatch in Regex.Matches(updated, coreImportPattern))
                {
                    var importedTypes = importMatch.Groups[1].Value
                        .Split(',')
                        .Select(n => n.Trim())
                        .Where(n => !string.IsNullOrEmpty(n))
                        .ToArray();

                    updated = updated.Replace(importMatch.Value, string.Empty);

                    foreach (var type in importedTypes)
                    {
                        // Only awaited uses are rewritten: "await  UploadFile(" becomes "await
                        // base44.integrations.Core.UploadFile(", with the whitespace collapsed to
                        // one space.
                        var starter = $@"await\s+{Regex.Escape(type)}\b";
                        var replacement = $"await base44.integrations.Core.{type}";

                        updated = Regex.Replace(updated, starter, replacement);
                    }
                }
                // Only files whose text changed are written, so untouched files keep their
                // timestamps.
                if (content != updated)
                {
                    File.WriteAllText(file, updated);
                }
            }

            // Match entity aliases from data.js like: export const User = base44.entities.User;
            var dataPattern = @"export\s+const\s+(\w+)\s+=\s+base44\.entities\.\1;";

            foreach (var file in allFiles)
            {
                var content = File.ReadAllText(file);
                foreach (Match match in Regex.Matches(content, dataPattern))
                {
                    allAssignedEntities.Add(match.Groups[1].Value); // e.g., User, Project, Reports
                }
            }

            if (allAssignedEntities.Count == 0)
            {
                return; // No entity aliases found
            }

            // Collected names come from \w+, so they are joined into the alternation unescaped.
            // Example: with User and Project collected the pattern is await\s+(User|Project)\b,
            // turning "await User.list()" into "await base44.entities.User.list()".
            var assignedEntityPattern = $@"await\s+({string.Join("|", allAssignedEntities)})\b";

            // This pass rereads every file, so it works on the output of the first pass, including
            // the file that declared the aliases.
            foreach (var file in allFiles)
            {
                var content = File.ReadAllText(file);
                var updated = Regex.Replace(content, assignedEntityPattern, m =>
                {
                    var entityName = m.Groups[1].Value;
                    return $"await base44.entities.{entityName}";
                });

                if (content != updated)
                {
                    File.WriteAllText(file, updated);
                }
            }
        }

        /// <summary>
        /// Copies the top-level files of App_Data from the appName_old project into the same folder
        /// of the appName project, overwriting files with the same name. Subdirectories of App_Data
        /// are not copied. A missing source folder makes Directory.GetFiles throw. Any exception is
        /// logged and rethrown, possibly after the destination folder was already created.
        /// </summary>
        public static void BackupAppDataDirectory(string widgetsDirectoryPath, string appName)
        {
            string sourcePath = widgetsDirectoryPath + @"\" + appName + @"_old\" + WidgetsConstants.BaseApiProjectName + @"\" + WidgetsConstants.BaseApiProjectName + @"\" + "App_Data";
            string destinationPath = widgetsDirectoryPath + @"\" + appName + @"\" + WidgetsConstants.BaseApiProjectName + @"\" + WidgetsConstants.BaseApiProjectName + @"\" + "App_Data";

            try
            {
                if (!Directory.Exists(destinationPath))
                    Directory.CreateDirectory(destinationPath);

                // Copy files from source to destination
                string[] sourceFiles = Directory.GetFiles(sourcePath);
                foreach (var sourceFile in sourceFiles)
                {
                    string fileName = Path.GetFileName(sourceFile);
                    string destFile = Path.Combine(destinationPath, fileName);
                    File.Copy(sourceFile, destFile, true); // Overwrite if exists
                }
            }
            catch (Exception e)
            {
                _log.Error($"Error during copy App_Data files: {e}");
                throw;
            }
        }

        /// <summary>
        /// Writes the server port and SSL port from schemaDeployment into the .env file under
        /// frontEndFilePath, keeping every other line. For each key, the first line starting with
        /// "KEY=" (ignoring case) is replaced; if none exists a line is appended, and later
        /// duplicates stay as they were. Example: with ServerPort 5000 and an existing port line
        /// holding 3000, that line becomes "&lt;port key&gt;=5000". The file is always written and
        /// is created when absent.
        /// </summary>
        public static void AddEnvFile(WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment, string frontEndFilePath)
        {
            var envFilePath = frontEndFilePath + @"\.env";

            var values = new Dictionary<string, string>();

            var serverPortKey = WidgetsConstants.FrontEndServerPortKey;
            values[serverPortKey] = schemaDeployment.ServerPort.ToString();

            var serverSslPortKey = WidgetsConstants.FrontEndServerSslPortKey;
            values[serverSslPortKey] = schemaDeployment.ServerSslPort.ToString();

            List<string> originalLines;
            if (File.Exists(envFilePath))
            {
                originalLines = File.ReadAllLines(envFilePath).ToList();
            }
            else
            {
                originalLines = new List<string>();
            }

            foreach (var kvp in values)
            {
                string key = kvp.Key;
                string newVal = kvp.Value;
                int index = originalLines.FindIndex(l => l.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    if(originalLines[index] != key + "=" + newVal)
                    {
                        originalLines[index] = key + "=" + newVal;
                    }
                }
                else
                {
                    originalLines.Add(key + "=" + newVal);
                }
            }
            File.WriteAllLines(envFilePath, originalLines);
        }

        /// <summary>
        /// Converts each file in the functions folder into src\functions\&lt;name&gt;.js, a module
        /// that exports a function of the same name taking formData. First it drops the sdk import,
        /// Deno.env reads and the "const base44" line. Next it drops every line mentioning a name
        /// the sdk import brought in. Last it rewrites the Deno.serve wrapper into an export. Every
        /// output gets .js, so sources differing only in extension write the same target, and
        /// existing outputs are overwritten.
        /// </summary>
        public static void HandleBase44Functions(string frontEndFilePath)
        {
            var functionsPath = frontEndFilePath + @"\functions";

            if (Directory.Exists(functionsPath))
            {
                var pathToCopyTo = frontEndFilePath + @"\src\functions";
                if (!Directory.Exists(pathToCopyTo))
                {
                    Directory.CreateDirectory(pathToCopyTo);
                }

                var functionFilePaths = Directory.GetFiles(functionsPath);
                foreach (var functionFilePath in functionFilePaths)
                {
                    var originalName = Path.GetFileNameWithoutExtension(functionFilePath);
                    var newFilePath = Path.Combine(pathToCopyTo, originalName + ".js");
                    var lines = File.ReadAllLines(functionFilePath).ToList();
                    var namesToCleanup = new List<string>();
                    for (int i = 0; i < lines.Count; i++)
                    {
                        // RemoveAt(i--) deletes the line and steps back so the line that moves
                        // into slot i is checked next. Only the braces of an sdk import are read,
                        // and if several lines import from it the last one's names are kept.
                        if (lines[i].Contains("@base44/sdk"))
                        {
                            var match = Regex.Match(lines[i], @"\{([^}]+)\}");
                            if (match.Success)
                            {
                                namesToCleanup = match.Groups[1].Value
                                       .Split(',')
                                       .Select(n => n.Trim())
                                       .ToList();
                            }
                            lines.RemoveAt(i--);
                        }
                        else if (lines[i].Contains("Deno.env") || lines[i].Contains("const base44"))
                        {
                            lines.RemoveAt(i--);
                        }
                    }

                    if (namesToCleanup.Any())
                    {
                        // This is a plain substring test, so a line is removed whenever it
                        // contains any imported name anywhere, including inside a longer word.
                        lines.RemoveAll(line => namesToCleanup.Any(name => line.Contains(name)));
                    }

                    string updatedText = string.Join(Environment.NewLine, lines);

                    // Convert serve block into exported function
                    bool containsServe = updatedText.Contains("Deno.serve");
                    // Example: for a file named Foo, "Deno.serve(async (req) =>" becomes "export
                    // async function Foo(formData)" and "await req.json()" becomes "formData".
                    // Both need the exact spacing and the parameter name req.
                    updatedText = updatedText
                        .Replace("Deno.serve(async (req) =>", $"export async function {originalName}(formData)")
                        .Replace("await req.json()", "formData");

                    // Remove extra closing paren if needed
                    int lastParen = updatedText.LastIndexOf(')');
                    // Replacing the call head leaves the closing parenthesis of Deno.serve(...)
                    // after the handler body. The last ')' in the text is taken to be that one and
                    // removed, but only when the text contained Deno.serve.
                    if (containsServe && lastParen != -1)
                    {
                        updatedText = updatedText.Remove(lastParen, 1);
                    }

                    File.WriteAllText(newFilePath, updatedText);
                }
            }
        }

        /// <summary>
        /// Rewrites base44 SDK calls in one source file into fetch calls against
        /// Helper.getApiBase(). Each Regex.Replace pass runs on the output of the one before, so
        /// the order of patterns decides which rewrite claims a call. After the passes, rewritten
        /// function calls get imports from src/functions, "response.data" becomes "response", and a
        /// Helper import is added. The file is written only if its text changed.
        /// </summary>
        public static void ReplaceBase44Calls(string fePath, string file)
        {
            string original = File.ReadAllText(file);
            string text = original;
            List<string> functionNames = new List<string>();

            // Spans from <html to </html>, across lines and ignoring case, are recorded so calls
            // inside embedded markup are left alone.
            var forbiddenZones = Regex.Matches(original, @"(?i)<html.*?>.*?</html>", RegexOptions.Singleline)
                        .Cast<Match>()
                        .Select(m => new { Start = m.Index, End = m.Index + m.Length })
                        .ToList();

            bool IsInsideForbiddenZone(int matchIndex) =>
                forbiddenZones.Any(zone => matchIndex >= zone.Start && matchIndex <= zone.End);

            // The filter argument runs to the first ')' after the opening one. It is wrapped as
            // element 0 of the q array, while the list rewrite below puts null there and the sort
            // key and limit at 1 and 2. Example: "base44.entities.Tasks.filter({ done: true })"
            // becomes a fetch of /<singular>?q= with JSON.stringify([{ done: true }]), followed by
            // .then(res => res.json()), where <singular> is what WordHelper.ToSingular returns for
            // Tasks.
            var pattern1 = @"base44\.entities\.([A-Za-z0-9_]+)\.filter\(([\s\S]*?)\)";
            text = Regex.Replace(original, pattern1, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                string type = match.Groups[1].Value;
                string raw = match.Groups[2].Value.Trim();

                type = WordHelper.ToSingular(type);

                return $@"fetch(`${{Helper.getApiBase()}}/{type}?q=${{encodeURIComponent(JSON.stringify([{raw}]))}}`).then(res => res.json())";
            });

            // Service-role filter calls produce the same request as plain filter calls.
            var patternAsServiceRoleFilter = @"base44\.asServiceRole\.entities\.([A-Za-z0-9_]+)\.filter\(([\s\S]*?)\)";
            text = Regex.Replace(text, patternAsServiceRoleFilter, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                string type = match.Groups[1].Value;
                string raw = match.Groups[2].Value.Trim();

                type = WordHelper.ToSingular(type);

                return $@"fetch(`${{Helper.getApiBase()}}/{type}?q=${{encodeURIComponent(JSON.stringify([{raw}]))}}`).then(res => res.json())";
            });

            // The empty list() is handled before pattern2, which would otherwise also match it and
            // build a query of [null, '', null].
            var patternList1 = @"base44\.entities\.([A-Za-z0-9_]+)\.list\(\s*\)";
            text = Regex.Replace(text, patternList1, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                string type = match.Groups[1].Value;
                type = WordHelper.ToSingular(type);
                return $@"fetch(`${{Helper.getApiBase()}}/{type}`).then(res => res.json())";
            });

            // A quoted sort key has its surrounding quotes trimmed and is reinserted in single
            // quotes. Example: list('-created_date', 20) gives q=[null, '-created_date', 20], and
            // list('name') gives [null, 'name', null].
            var pattern2 = @"base44\.entities\.([A-Za-z0-9_]+)\.list\((['""]?[^'""]*['""]?)\s*(?:,\s*(\d+))?\s*\)";
            text = Regex.Replace(text, pattern2, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                string type = match.Groups[1].Value;
                string sortKey = match.Groups[2].Value.Trim('\'', '\"');
                string limit = match.Groups[3].Success ? match.Groups[3].Value : "null";

                type = WordHelper.ToSingular(type);
                string testArray = $"[null, '{sortKey}', {limit}]";
                return $@"fetch(`${{Helper.getApiBase()}}/{type}?q=${{encodeURIComponent(JSON.stringify({testArray}))}}`).then(res => res.json())";
            });

            // Only the exact form "const { file_url } = await
            // base44.integrations.Core.UploadFile({ file });" is replaced. It expands to a
            // multipart POST to /files/upload that reads file_url from the JSON reply. A variable
            // named file must be in scope, and because the expansion declares const formData and
            // response, those names must not already be declared in that block.
            var uploadFilePattern = @"const\s+\{\s*file_url\s*\}\s*=\s*await\s+base44\.integrations\.Core\.UploadFile\(\{\s*file\s*\}\);";
            text = Regex.Replace(text, uploadFilePattern, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                return $@"const formData = new FormData();
      formData.append('file', file);

      const response = await fetch(`${{Helper.getApiBase()}}/files/upload`, {{
        method: 'POST',
        body: formData,
      }});

      const {{ file_url }} = await response.json();";
            });

            // String literals are consumed whole, so a ')' inside quotes does not end the match
            // but any unquoted ')' does; create({ title: "a)b" }) is captured entire. Unlike the
            // read rewrites, the result has no .then(res => res.json()), so callers receive the
            // Response object.
            var patternCreate1 = @"base44\.entities\.([A-Za-z0-9_]+)\.create\(\s*((?:""[^""]*""|'[^']*'|`[^`]*`|[^)])+)\)";
            text = Regex.Replace(text, patternCreate1, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                string type = match.Groups[1].Value;
                string raw = match.Groups[2].Value.Trim();

                type = WordHelper.ToSingular(type);
                return
                    $@"fetch(`${{Helper.getApiBase()}}/{type}`, {{
                method: ""POST"",
                headers: {{
                  ""Content-Type"": ""application/json""
                }},
                body: JSON.stringify({raw})
            }})";
            });

            // The argument rule is the same as for create. The POST goes to the captured name as
            // written plus "/bulk", so bulkCreate on Assets posts to /Assets/bulk.
            var pattern3a = @"base44\.entities\.([A-Za-z0-9_]+)\.bulkCreate\(\s*((?:""[^""]*""|'[^']*'|`[^`]*`|[^)])+)\)";
            text = Regex.Replace(text, pattern3a, match =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                string baseType = match.Groups[1].Value;  // e.g. "assets"
                string rawArray = match.Groups[2].Value.Trim();

                // Append "/bulk" to the endpoint
                const string bulkSuffix = "/bulk";
                string endpoint = baseType + bulkSuffix;

                // Convert "assets" => singular("asset")
                baseType = WordHelper.ToSingular(baseType);

                // Build the expanded code
                return
        $@"fetch(`${{Helper.getApiBase()}}/{endpoint}`, {{
    method: ""POST"",
    headers: {{
        ""Content-Type"": ""application/json""
    }},
    body: JSON.stringify({rawArray})
}})";
            });

            // The id must contain no comma or whitespace. The body uses a balancing group, so
            // nested parentheses are matched in pairs and only an unpaired ')' ends it. Example:
            // update(task.id, { ...data, due: format(d) }) captures idVar "task.id" and the whole
            // object, producing a PUT to /<singular>/${task.id}.
            var pattern3 = @"base44\.entities\.([A-Za-z0-9_]+)\.update\s*\(\s*([^,\s]+)\s*,\s*((?>[^()]+|(?<open>\()|(?<-open>\)))+(?(open)(?!)))\)";
            text = Regex.Replace(text, pattern3, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                string type = match.Groups[1].Value;
                string idVar = match.Groups[2].Value;
                string raw = match.Groups[3].Value.Trim();

                type = WordHelper.ToSingular(type);

                // This strips a single trailing ")" left at the end of the captured body when it
                // has no matching "(".
                if (raw.EndsWith(")") && raw.Count(c => c == ')') > raw.Count(c => c == '('))
                {
                    raw = raw.Substring(0, raw.Length - 1);
                }

                return $@"fetch(`${{Helper.getApiBase()}}/{type}/${{{idVar}}}`, {{
    method: ""PUT"",
    headers: {{
        ""Content-Type"": ""application/json""
    }},
                body: JSON.stringify({raw})
            }})".Replace("{{idVar}}", idVar);
            });

            // The pattern we want to handle:
            // base44.entities.<Something>.delete(<anything>)
            // for instance: base44.entities.Expense.delete(id)
            var pattern4 = @"base44\.entities\.([A-Za-z0-9_]+)\.delete\(\s*([^)]+?)\s*\)";
            // The argument runs to the first ')', and surrounding quotes are trimmed before it is
            // placed inside ${...}. Example: delete(item.id) becomes a DELETE fetch to
            // /<singular>/${item.id}.
            text = Regex.Replace(text, pattern4, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                // 1st capture group => entity name (e.g. "Expense")
                // 2nd capture group => the argument (e.g. "id")
                string type = match.Groups[1].Value;   // e.g. "Expense"
                string arg = match.Groups[2].Value.Trim();  // e.g. "id"

                type = WordHelper.ToSingular(type);

                // Let's strip quotes from arg if they exist:
                var idExpression = arg.Trim('\'', '\"');

                // Build the replacement:
                return $@"fetch(`${{Helper.getApiBase()}}/{type}/${{{idExpression}}}`, {{ method: 'DELETE' }})";
            });

            // Only calls with a quoted function name and an object-literal second argument match,
            // and the object ends at the first '}' followed by optional space and ')'. Example:
            // base44.functions.invoke('syncData', { id }) becomes syncData({ id }).then(res =>
            // res.json()), and syncData is recorded so an import from src/functions is added.
            var patternFunctions = @"base44\.functions\.invoke\(\s*['""]([^'""\s]+)['""]\s*,\s*(\{[\s\S]*?\})\s*\)";
            text = Regex.Replace(text, patternFunctions, (match) =>
            {
                if (IsInsideForbiddenZone(match.Index)) return match.Value;

                string type = match.Groups[1].Value;
                string raw = match.Groups[2].Value.Trim(); // Should be a JS object literal

                functionNames.Add(type);

                return $@"{type}({raw}).then(res => res.json())";
            });

            // Save only if changed
            if (text != original)
            {
                if (functionNames.Any())
                {
                    // Once any function call was rewritten, every "response.data" in the file is
                    // shortened, not only those tied to the rewritten calls.
                    text = text.Replace("response.data", "response");
                    foreach (var functionName in functionNames)
                    {
                        // The doubled braces survive concatenation and become single braces when
                        // ImportLineToFile applies string.Format, which also fills {0} with the
                        // relative prefix. Repeats are prevented by ImportLineToFile's exact-line
                        // check.
                        var functionImportText = "import {{ " + functionName + " }} from \"{0}/functions/" + functionName + "\";";
                        text = ImportLineToFile(fePath, file, text, functionImportText, $"import {functionName} from ");
                    }
                }
                text = ImportLineToFile(fePath, file, text, "import Helper from \"{0}/helpers\";", $"import Helper from ");

                File.WriteAllText(file, text);
            }
        }

        /// <summary>
        /// Prepends importLine to text unless text contains targetLine, the file lies outside
        /// fePath\src, or an identical trimmed line exists. importLine is a format string whose {0}
        /// becomes the path from the file's folder back to src. Example: a file in src\pages\admin
        /// has relFolder "pages\admin", depth 2 and prefix "../..", giving "../../helpers"; a file
        /// directly in src gets "./helpers".
        /// </summary>
        public static string ImportLineToFile(string fePath, string file, string text, string importLine, string targetLine)
        {
            if (text.Contains(targetLine))
            {
                return text;
            }

            // Paths
            string srcRoot = fePath + @"\src";
            string fileDir = Path.GetDirectoryName(file);

            // Ensure it's within src
            if (!fileDir.StartsWith(srcRoot, StringComparison.OrdinalIgnoreCase))
            {
                return text;
            }

            // Get relative folder structure from src
            string relFolder = fileDir.Substring(srcRoot.Length).TrimStart(Path.DirectorySeparatorChar);
            int depth = string.IsNullOrEmpty(relFolder)
                            ? 0
                            : relFolder.Split(Path.DirectorySeparatorChar).Length;

            // Build relative prefix, e.g. src => ".", one level down => "..", two levels down => "../.."
            string relativePrefix = depth == 0
                            ? "."
                            : string.Join("/", Enumerable.Repeat("..", depth));

            // e.g. "../functions/PullJiraProjects"
            importLine = string.Format(importLine, relativePrefix);

            // Check if it’s already there
            if (!text.Split('\n').Any(l => l.Trim() == importLine))
            {
                // Insert at top
                text = importLine + Environment.NewLine + text;
            }

            return text;
        }

        /// <summary>
        /// Unpacks the front-end archive into frontEndPath, adapts it to the generated back end,
        /// builds it and sets its port.
        /// </summary>
        public static void DeployFrontEnd(WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment, string frontEndPath, string siteTitle, string installFolder, Action<string> log)
        {
            ZipHelper.ExtractArchive(frontEndPath, schemaDeployment.PathToFrontEndZipDirectory);

            // The order matters because each step edits files a later one reads. helpers.js and
            // .env must exist before the build. Function files are copied into src before the tree
            // is scanned, so the call rewriter also processes them. Imports become base44.entities
            // form before UpdateRequestsInDirectory matches that form.
            AddFrontEndHelperFile(frontEndPath);
            AddEnvFile(schemaDeployment, frontEndPath);
            HandleBase44Functions(frontEndPath);
            ReplaceConstantsToValues(frontEndPath);
            UpdateRequestsInDirectory(frontEndPath, frontEndPath);
            SetAuthToFalse(frontEndPath);
            UpdateSiteTitle(frontEndPath, siteTitle);
            UpdateSiteIcon(frontEndPath, installFolder);
            ExecuteNpmInstall(frontEndPath, log);
            BuildSite(frontEndPath, log);

            // A web.config is written only when the build did not place one in dist, so a file the
            // project provides is kept.
            var distWebConfigPath = frontEndPath + "\\dist\\web.config";
            if (!File.Exists(distWebConfigPath))
            {
                AddFrontEndWebConfig(distWebConfigPath);
            }

            // A WebPort of 0 means none was chosen, and no firewall rule is added.
            if (schemaDeployment.WebPort != 0)
            {
                SetPortGlobally(schemaDeployment.WebPort);
            }
        }

        /// <summary>
        /// Runs "npm install" through cmd.exe with projectPath as the working folder, logging
        /// before and after.
        /// </summary>
        public static void ExecuteNpmInstall(string projectPath, Action<string> log)
        {
            const string cmd = "cmd.exe";
            const string args = "/c npm install";
            log("HandleFrontEnd - started npm installation");
            CmdHelper.RunProcess(cmd, args, projectPath);
            log("HandleFrontEnd - finalized npm installation");
        }

        /// <summary>
        /// Runs "npm run build" and, while the error output reports unresolved imports, installs
        /// those packages and builds again. An empty or null error result is treated as success.
        /// </summary>
        public static void BuildSite(string deployPath, Action<string> log)
        {
            const string cmd = "cmd.exe";
            const string args = "/c npm run build";

            log("HandleFrontEnd - started building frontend project");
            var errorLog = CmdHelper.RunProcessReturnErrorIfNotSuccess(cmd, args, deployPath);
            // Each failed build installs the packages it names and then rebuilds. The loop ends
            // when the build succeeds, fails for some other reason, or fails again on the same
            // imports.
            string previousImports = null;
            while (!string.IsNullOrEmpty(errorLog) && errorLog.Contains("failed to resolve import"))
            {
                // Example: errors naming "axios" and then "date-fns" give "axios,date-fns"; if the
                // next build reports the same list in the same order, installing did not help and
                // the loop stops. Duplicates stay in this string, unlike the set built in
                // FixAllMissingPackages.
                var currentImports = string.Join(",", Regex.Matches(errorLog, @"failed to resolve import ""([^""]+)""")
                    .Cast<Match>()
                    .Select(m => m.Groups[1].Value));
                if (currentImports == previousImports)
                {
                    break;
                }
                previousImports = currentImports;
                FixAllMissingPackages(errorLog, deployPath, log);
                errorLog = CmdHelper.RunProcessReturnErrorIfNotSuccess(cmd, args, deployPath);
            }
            log("HandleFrontEnd - finalized building frontend project");
        }

        /// <summary>
        /// Overwrites the given path with the fixed web.config text, creating the file if needed.
        /// </summary>
        public static void AddFrontEndWebConfig(string frontEndWebConfigFilePath)
        {
            File.WriteAllText(frontEndWebConfigFilePath, WidgetsConstants.FEWebConfigFileText);
        }

        /// <summary>
        /// Replaces src\helpers.js with the fixed helper module that ReplaceBase44Calls imports as
        /// Helper for getApiBase(). The src folder must already exist, or the write throws.
        /// </summary>
        public static void AddFrontEndHelperFile(string pathToFrontEndDirectory)
        {
            // Combine the directory path and file name
            string filePath = pathToFrontEndDirectory + @"\src\helpers.js";

            // Check if the file already exists
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // Write text to the file
            File.WriteAllText(filePath, WidgetsConstants.FEHelperFileText);
        }

        /// <summary>
        /// Builds the given project or solution file in Release with the .NET Framework 4 MSBuild
        /// at its fixed Windows path. The path is quoted, so spaces are allowed.
        /// </summary>
        public static void RebuildApplication(string projectPath)
        {
            var fullCommand = $"\"{projectPath}\" /p:Configuration=Release";

            string buildCmd = @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\MSBuild.exe";
            CmdHelper.RunProcess(buildCmd, fullCommand, null);
        }

        /// <summary>
        /// Adds an inbound TCP allow rule named "Allow &lt;port&gt;" unless one with that name
        /// exists. The show command's output is discarded, and "||" runs the add only when show
        /// fails. The whole pair is wrapped in one set of quotes for cmd /c, and changing firewall
        /// rules needs administrator rights.
        /// </summary>
        public static void SetPortGlobally(int port)
        {
            CmdHelper.RunProcess(
                "cmd.exe",
                $@"/c ""netsh advfirewall firewall show rule name=""Allow {port}"" >nul 2>&1 || " +
                $@"netsh advfirewall firewall add rule name=""Allow {port}"" dir=in action=allow protocol=TCP localport={port}""",
                null
            );
        }

        /// <summary>
        /// For each SQL statement in Tables, finds CREATE TABLE &lt;name&gt;, derives the singular
        /// class name, writes the model, DTO and controller, and collects a DbSet line. After the
        /// loop it writes one DbContext with all the lines. Statements that do not match are
        /// skipped silently. Example: "CREATE TABLE Orders (...)" gives "public DbSet&lt;S&gt;
        /// Orders { get; set; }", where S is WordHelper.ToSingular("Orders"), plus S.cs, SDto.cs
        /// and OrdersController.cs. The name stops at the first character outside letters, digits
        /// and underscore.
        /// </summary>
        public static void GenerateBackEndFiles(string widgetsDirectoryPath, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment)
        {
            var tableRegex = new Regex(@"CREATE\s+TABLE\s+([A-Za-z0-9_]+)", RegexOptions.IgnoreCase);
            StringBuilder dbSetsContent = new StringBuilder();

            foreach (var sqlQuery in schemaDeployment.Tables)
            {
                // Extract the table name from query
                Match match = tableRegex.Match(sqlQuery);
                if (match.Success)
                {
                    var tableName = match.Groups[1].Value;

                    var nameSingular = WordHelper.ToSingular(tableName);

                    dbSetsContent.AppendLine("public DbSet<" + nameSingular + "> " + tableName + " { get; set; }");

                    var sqlColumns = SqlHelper.ExtractColumnsFromSql(sqlQuery);
                    var idType = SqlHelper.GetIdType(sqlColumns);

                    CreateModelWithDto(widgetsDirectoryPath, nameSingular, sqlColumns, schemaDeployment.DbName, tableName);

                    CreateController(widgetsDirectoryPath, schemaDeployment.DbName, tableName, nameSingular, idType);
                }
            }

            AddDbContext(widgetsDirectoryPath, schemaDeployment.DbName, dbSetsContent.ToString());
        }

        /// <summary>
        /// The tableName parameter receives the singular class name and tableNameOriginal the table
        /// name. The model is generated with the flag false and the DTO with true. Each file is
        /// written to Models or DTOs and registered in the .csproj right after, and those folders
        /// must already exist.
        /// </summary>
        private static void CreateModelWithDto(
            string widgetsDirectoryPath, 
            string tableName, 
            List<(string columnName, string columnType, bool isRequired)> sqlColumns, 
            string databaseName,
            string tableNameOriginal)
        {
            var model = SqlHelper.GenerateClassFromSql(tableName, sqlColumns, false, tableNameOriginal);
            File.WriteAllText(widgetsDirectoryPath + @"\" + databaseName + @"\" + WidgetsConstants.BaseApiProjectName + @"\" + WidgetsConstants.BaseApiProjectName + @"\Models\" + tableName + ".cs", model);
            AddFileToConfigs(databaseName, "Models\\" + tableName + ".cs", widgetsDirectoryPath);

            var dto = SqlHelper.GenerateClassFromSql(tableName, sqlColumns, true, tableNameOriginal);
            File.WriteAllText(widgetsDirectoryPath + @"\" + databaseName + @"\" + WidgetsConstants.BaseApiProjectName + @"\" + WidgetsConstants.BaseApiProjectName + @"\DTOs\" + tableName + "Dto.cs", dto);
            AddFileToConfigs(databaseName, "DTOs\\" + tableName + "Dto.cs", widgetsDirectoryPath);
        }

        /// <summary>
        /// Fills {0}, {1} and {2} of the controller template with the singular name, the table name
        /// and the id type, so any literal braces in the template must be doubled for
        /// string.Format. The file is named after the table, not the class.
        /// </summary>
        private static void CreateController(string widgetsDirectoryPath, string dbName,string entityName, string entityNameSingular, string idType)
        {
            string newControllerContent = string.Format(WidgetsConstants.ControllerText, entityNameSingular, entityName, idType);
            File.WriteAllText(widgetsDirectoryPath + @"\" + dbName + @"\" + WidgetsConstants.BaseApiProjectName + @"\" + WidgetsConstants.BaseApiProjectName + @"\Controllers\" + entityName + "Controller.cs", newControllerContent);
            AddFileToConfigs(dbName, "Controllers\\" + entityName + "Controller.cs", widgetsDirectoryPath);
        }

        /// <summary>
        /// The DbSet lines fill {0} of the DbContext template. Data\CustomDbContext.cs is
        /// overwritten on each call, so it lists only the tables of the latest run.
        /// </summary>
        private static void AddDbContext(string widgetsDirectoryPath, string dbName, string dbSets)
        {
            string updatedCustomDbContext = string.Format(WidgetsConstants.DBContext, dbSets);
            string customDbContextFilePath = Path.Combine(widgetsDirectoryPath + @"\" + dbName + @"\" + WidgetsConstants.BaseApiProjectName + @"\" + WidgetsConstants.BaseApiProjectName + @"\Data", $"CustomDbContext.cs");
            File.WriteAllText(customDbContextFilePath, updatedCustomDbContext);
            AddFileToConfigs(dbName, "Data\\CustomDbContext.cs", widgetsDirectoryPath);
        }

        private static void FixAllMissingPackages(string errorLog, string projectPath, Action<string> log)
        {
            var matches = Regex.Matches(errorLog, @"failed to resolve import ""([^""]+)""");
            HashSet<string> missingModules = new HashSet<string>();
            foreach (Match match in matches)
            {
                missingModules.Add(match.Groups[1].Value);
            }

            foreach (string moduleName in missingModules)
            {
                // Only plain package names may be passed to the shell
                if (!Regex.IsMatch(moduleName, @"^[A-Za-z0-9@._/-]+$"))
                {
                    log("HandleFrontEnd - skipped invalid module name");
                    continue;
                }

                log("HandleFrontEnd - installing " + moduleName);
                CmdHelper.RunProcess("cmd.exe", "/c npm install " + moduleName, projectPath);
                log("HandleFrontEnd - installed " + moduleName);

                // Special case: if it's tanstack/react-query, update main.jsx
                if (moduleName == "@tanstack/react-query")
                {
                    log("HandleFrontEnd - updating main.jsx");
                    UpdateMainJsx(projectPath);
                }
            }
        }

        /// <summary>
        /// Replaces src\main.jsx entirely with the fixed TanStack entry text when the file exists,
        /// discarding its old content.
        /// </summary>
        private static void UpdateMainJsx(string pathToFrontEndDirectory)
        {
            var filePath = pathToFrontEndDirectory + @"\src\main.jsx";

            if (File.Exists(filePath))
            {
                File.WriteAllText(filePath, WidgetsConstants.TanstackMainJsxFileText);
            }
        }
    }
}
