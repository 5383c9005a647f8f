// Stand-in for the Pelvotor host's handling of cloud documents (nwacc aggregate URLs, ".nwfacc"),
// in its plainest form: opening, Save, Save As and Append call the LcAccInterface that a plug-in
// handed over, in the order the host does. The document keeps the aggregate it was read from or
// saved to; its NWF is a small JSON file of the document's models that the host writes on save.
// The host's grid import model-data plug-in ("bim::GridImportPlugin.Pelvotor") imports a file's
// grids and levels into a loaded model's document as the grid import add-in does (GridImport.cs),
// placed as that model is (its units to the document's, then its transform).
using System;
using System.IO;
using System.Linq;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.Interop.Plugins;
using Autodesk.Pelvotor.Api.Plugins;
using Newtonsoft.Json.Linq;

namespace Autodesk.Pelvotor.Api
{
    public partial class Document
    {
        /// <summary>The cloud aggregate the document was read from or saved to; null for a local document.</summary>
        public LcAccAggregateDocument Aggregate { get; private set; }

        /// <summary>The private NWF downloaded when the aggregate was opened; null when it had none.</summary>
        public string NwfFile { get; private set; }

        /// <summary>An nwacc URL naming an aggregate (".nwfacc"), as opposed to a model URL.</summary>
        public static bool IsAccAggregateUrl(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == "nwacc" && uri.AbsolutePath.EndsWith(".nwfacc", StringComparison.OrdinalIgnoreCase);

        /// <summary>File > New: a fresh main document; the cloud interface is told.</summary>
        public static Document NewFile()
        {
            var document = new Document();
            Application.OpenDocument(document);
            LcAccInterface.Current?.NotifyFileNew();
            return document;
        }

        /// <summary>
        /// Opens an aggregate URL: reads the aggregate at that version (0: the latest; a deleted one
        /// is reported through ShowMessage), downloads its NWF when it has one, then loads its
        /// models into this document in place of the ones it held.
        /// </summary>
        public LcAccInterfaceOpenResult OpenAccAggregate(string url, int version = 0)
        {
            var acc = LcAccInterface.Current;
            if (acc == null) return LcAccInterfaceOpenResult.kFailed;
            var aggregate = new LcAccAggregateDocument { Url = url, AggregateVersion = version };
            var result = acc.ReadLatestAggregateFromCloud(aggregate);
            if (result == LcAccInterfaceOpenResult.kDocumentDeleted)
            {
                var answer = acc.ShowMessage(LcAccInterfaceMessage.AggregateDeleted);
                LcUError.LogWideString($"Host: {url} is deleted; answer {answer}\n");
            }
            if (result != LcAccInterfaceOpenResult.kOk) return result;
            string nwfFile = null;
            if (aggregate.NwfVersion > 0)
            {
                result = acc.DownloadCloudNwf(aggregate.Url, aggregate.NwfVersion, aggregate.NwfDownloadUrl, out nwfFile);
                if (result != LcAccInterfaceOpenResult.kOk) return result;
            }
            LcAccAggregateDocument.SetLastLoaded(aggregate);
            Clear();
            Aggregate = Copy(aggregate);
            NwfFile = nwfFile;
            var ok = LcAccInterface.TryAppendAnonymousAggregate(State, aggregate);
            IsModified = false;
            return ok ? LcAccInterfaceOpenResult.kOk : LcAccInterfaceOpenResult.kFailed;
        }

        /// <summary>Save of a cloud document: the aggregate with the document's models and a fresh NWF.</summary>
        public LcAccInterfaceSaveResult SaveAcc()
        {
            if (Aggregate == null || LcAccInterface.Current == null) return LcAccInterfaceSaveResult.kFailed;
            return SaveAcc(Aggregate);
        }

        /// <summary>
        /// Save As to the cloud: the interface's dialog fills a new aggregate document, which is then
        /// saved; a save-locally or cancel answer saves nothing here.
        /// </summary>
        public LcAccInterfaceSaveAsDialogResult SaveAsAcc(out LcAccInterfaceSaveResult saved)
        {
            saved = LcAccInterfaceSaveResult.kCancelled;
            var acc = LcAccInterface.Current;
            if (acc == null) return LcAccInterfaceSaveAsDialogResult.kUnknownError;
            var newDoc = new LcAccAggregateDocument();
            var answer = acc.ShowSaveAsDialog(State, newDoc);
            if (answer == LcAccInterfaceSaveAsDialogResult.kOk) saved = SaveAcc(newDoc);
            return answer;
        }

        /// <summary>Append from the cloud: the interface picks and appends the models.</summary>
        public LcAccInterfaceOpenResult AppendAcc() =>
            LcAccInterface.Current?.OnFileAppend(State) ?? LcAccInterfaceOpenResult.kFailed;

        private LcAccInterfaceSaveResult SaveAcc(LcAccAggregateDocument aggregate)
        {
            aggregate.Models.Clear();
            foreach (var model in Models) aggregate.AddModel(new LcAccModel(model.FileName));
            var nwfFile = Path.GetTempFileName();
            File.WriteAllText(nwfFile, NwfText());
            try
            {
                var result = LcAccInterface.Current.SaveAggregateToCloud(aggregate, nwfFile);
                if (result == LcAccInterfaceSaveResult.kOk)
                {
                    Aggregate = aggregate;
                    LcAccAggregateDocument.SetLastLoaded(Copy(aggregate));
                    IsModified = false;
                }
                return result;
            }
            finally
            {
                File.Delete(nwfFile);
            }
        }

        /// <summary>The NWF the host writes: the document's models with their units and transform.</summary>
        public string NwfText() => new JObject
        {
            ["models"] = new JArray(Models.Select(m => new JObject
            {
                ["fileName"] = m.FileName,
                ["units"] = m.Units.ToString(),
                ["translation"] = new JArray(m.Transform.Translation.X, m.Transform.Translation.Y, m.Transform.Translation.Z),
            })),
        }.ToString(Newtonsoft.Json.Formatting.None);

        private static LcAccAggregateDocument Copy(LcAccAggregateDocument source)
        {
            var copy = new LcAccAggregateDocument
            {
                Url = source.Url, Name = source.Name, Description = source.Description, IsPrivate = source.IsPrivate,
                RequiredNwfFormatVersion = source.RequiredNwfFormatVersion,
            };
            copy.Initialise(source.AggregateId, source.AggregateVersion, source.ModelSetId);
            copy.SetNwfInformation(source.NwfVersion, source.NwfDownloadUrl, source.NwfCreated);
            foreach (var model in source.Models) copy.AddModel(model);
            return copy;
        }
    }

    [Plugin("bim::GridImportPlugin", "Pelvotor")]
    internal class GridImportModelDataPlugin : ModelDataPlugin
    {
        /// <summary>Imports into the model: its units to the document's, then its transform.</summary>
        public override bool ImportData(LcOpModel model, string fileName)
        {
            var scale = LcOaUnit.ScaleFactor(model.Model.Units, Application.MainDocument.Units);
            return GridImportAddIn.Import(fileName, p => model.Model.Transform.Apply(new Point3D(p.X * scale, p.Y * scale, p.Z * scale))) == 0;
        }
    }
}
