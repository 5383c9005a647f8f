// Stand-in for the local connector program's API (Autodesk.DesktopConnector.API): answers from a
// JSON file naming drives, workspace paths, item ids and their properties:
// { "drives": [ { "id": "d1", "name": "Docs", "driveType": "...", "workspacePath": "C:/DC/Docs",
//                 "propertyDefinitions": [ "ForgeHubId", "ForgeProjectId", ... ] } ],
//   "items":  [ { "id": "i1", "driveId": "d1", "workspacePath": "C:/DC/Docs/P/a.nwd", "isOnServer": true,
//                 "properties": { "ForgeHubId": "b.<guid>", ... } } ] }
// Without the file the connector counts as not running: every call throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.DesktopConnector.API
{
    /// <summary>
    /// Answers connector queries from a JSON file that is read on first use and kept until Dispose
    /// clears it. GetDrives and GetPropertyDefinitions read the drives array.
    /// GetItemsByWorkspacePaths matches items by path after expanding environment variables,
    /// turning backslashes into slashes, trimming a trailing slash and ignoring case, so
    /// "C:\DC\Docs\a.nwd" matches "c:/dc/docs/a.nwd/". GetProperties returns only the wanted
    /// properties that each item has. Once a query reads the data, a missing file makes it throw
    /// InvalidOperationException, and an item without isOnServer counts as on the server.
    /// </summary>
    public enum Result { Success, PathNotFound, PermissionDenied, Error }

    public class Drive
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DriveType { get; set; }
        public string WorkspacePath { get; set; }
    }

    public class PropertyDefinition
    {
        public string Id { get; set; }
        public string DriveId { get; set; }
    }

    public class Item
    {
        public string Id { get; set; }
        public string DriveId { get; set; }
        public string WorkspacePath { get; set; }
        public bool IsOnServer { get; set; }
    }

    public class ItemPathResult
    {
        public string Path { get; set; }
        public Result Result { get; set; }
        public Item Item { get; set; }
    }

    public class PropertyValue
    {
        public string ItemId { get; set; }
        public string PropertyDefinitionId { get; set; }
        public object Value { get; set; }
    }

    public class PropertyValuesResult
    {
        public List<PropertyValue> Values { get; set; } = new List<PropertyValue>();
    }

    public sealed class DesktopConnectorService : IDisposable
    {
        /// <summary>The JSON file the connector answers from.</summary>
        public static string DataFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "desktop-connector.json");

        private JObject _data;

        private JObject Data
        {
            get
            {
                if (_data == null)
                {
                    if (!File.Exists(DataFile)) throw new InvalidOperationException("The connector is not running (no " + DataFile + ")");
                    _data = JObject.Parse(File.ReadAllText(DataFile));
                }
                return _data;
            }
        }

        private static string Normalise(string path) =>
            Environment.ExpandEnvironmentVariables(path ?? "").Replace('\\', '/').TrimEnd('/');

        public IEnumerable<Drive> GetDrives() =>
            (Data["drives"] ?? new JArray()).Select(d => new Drive
            {
                Id = (string)d["id"], Name = (string)d["name"], DriveType = (string)d["driveType"], WorkspacePath = (string)d["workspacePath"]
            }).ToList();

        public IEnumerable<PropertyDefinition> GetPropertyDefinitions(string driveId)
        {
            var drive = (Data["drives"] ?? new JArray()).FirstOrDefault(d => (string)d["id"] == driveId)
                ?? throw new ArgumentException("Unknown drive " + driveId);
            return (drive["propertyDefinitions"] ?? new JArray()).Select(p => new PropertyDefinition { Id = (string)p, DriveId = driveId }).ToList();
        }

        /// <summary>The item at each workspace path; PathNotFound for a path that names none.</summary>
        public IEnumerable<ItemPathResult> GetItemsByWorkspacePaths(IEnumerable<string> paths)
        {
            var items = (Data["items"] ?? new JArray()).ToList();
            return paths.Select(path =>
            {
                var item = items.FirstOrDefault(i => string.Equals(Normalise((string)i["workspacePath"]), Normalise(path), StringComparison.OrdinalIgnoreCase));
                return item == null
                    ? new ItemPathResult { Path = path, Result = Result.PathNotFound }
                    : new ItemPathResult
                    {
                        Path = path,
                        Result = Result.Success,
                        Item = new Item { Id = (string)item["id"], DriveId = (string)item["driveId"], WorkspacePath = (string)item["workspacePath"], IsOnServer = (bool?)item["isOnServer"] ?? true }
                    };
            }).ToList();
        }

        /// <summary>The values of the given properties for the given items (properties an item lacks are left out).</summary>
        public PropertyValuesResult GetProperties(IEnumerable<string> itemIds, IEnumerable<string> propertyDefinitionIds)
        {
            var wanted = new HashSet<string>(propertyDefinitionIds);
            var result = new PropertyValuesResult();
            foreach (var id in itemIds)
            {
                var item = (Data["items"] ?? new JArray()).FirstOrDefault(i => (string)i["id"] == id);
                if (item?["properties"] is JObject properties)
                {
                    result.Values.AddRange(properties.Properties().Where(p => wanted.Contains(p.Name))
                        .Select(p => new PropertyValue { ItemId = id, PropertyDefinitionId = p.Name, Value = ((JValue)p.Value).Value }));
                }
            }
            return result;
        }

        public void Dispose() { _data = null; }
    }
}
