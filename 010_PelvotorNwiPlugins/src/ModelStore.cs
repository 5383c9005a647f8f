/*
 * Keeps a cache of ModelRecord entries keyed by model id and turns it into what the issues UI
 * consumes. Refresh syncs the cache with the current id-to-file map. It builds missing records
 * through the model coordination provider, then the desktop connector provider, then a local-file
 * fallback. ValidateRecords, SelectAppropriateRecords and ComputeIssueCreationMode each re-read
 * the same dictionary and ValidationOptions, and GetModelCollection combines their results with
 * the first account, project, region, model set and view ids found. Lookups by an unknown id log a
 * line and return false or null, so Refresh should run before them.
 */
using Autodesk.BIM360.DesktopIssues.DTO;
using Pelvotor.Nwi.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvotor.Nwi.Plugins
{
    public class ModelStore
    {
        /// <summary>
        /// After a Refresh that runs to the end, this holds exactly the ids that call was given.
        /// </summary>
        private Dictionary<string, ModelRecord> _records;
        private ILocalisedStringProvider _stringProvider;
        private IModelRecordProvider _desktopConnectorProvider;
        private IModelRecordProvider _modelCoordinationProvider;
        private ValidationOptions _options;

        public ModelStore(
            ILocalisedStringProvider stringProvider,
            ValidationOptions options,
            IModelRecordProvider desktopConnectorProvider,
            IModelRecordProvider modelCoordinationProvider,
            Dictionary<string, ModelRecord> initialRecords = null)
        {
            // The given dictionary itself becomes the store, not a copy, so the caller's instance
            // sees every later add and remove.
            _records = initialRecords ?? new Dictionary<string, ModelRecord>();
            _desktopConnectorProvider = desktopConnectorProvider;
            _modelCoordinationProvider = modelCoordinationProvider;
            _stringProvider = stringProvider;
            _options = options;
        }

        /// <summary>
        /// Maps an error enum value to the DTO shown by the UI. NoModels gets its own title and
        /// description strings. DesktopConnectorError is the only case shown as ERROR with refresh
        /// enabled. Any other value uses its enum name as the title's string key and has no
        /// description.
        /// </summary>
        public Autodesk.BIM360.DesktopIssues.DTO.ModelError CreateModelError(ModelError id)
        {
            switch (id)
            {
                case ModelError.NoModels:
                {
                    return new Autodesk.BIM360.DesktopIssues.DTO.ModelError
                    {
                        Icon = "INFO",
                        Title = _stringProvider.GetString("NoModelsTitle"),
                        Description = _stringProvider.GetString("NoModelsDescription"),
                        DisableRefresh = true
                    };
                }
                 case ModelError.DesktopConnectorError:
                 {
                     return new Autodesk.BIM360.DesktopIssues.DTO.ModelError
                     {
                         Icon = "ERROR",
                         Title = _stringProvider.GetString(id.ToString()),
                         DisableRefresh = false
                     };
                 }
                default:
                {
                    return new Autodesk.BIM360.DesktopIssues.DTO.ModelError
                    {
                        Icon = "INFO",
                        Title = _stringProvider.GetString(id.ToString()),
                        DisableRefresh = true
                    };
                }
            }
        }

        /// <summary>
        /// Takes the first non-null response in a fixed order: model coordination (skipped when not
        /// supplied), then desktop connector, then a LocalFile record. A non-null failure response
        /// is returned as is and does not fall through to the next provider.
        /// </summary>
        private ApiResponse<ModelRecord> CreateModelRecord(string modelId, string filePath)
        {
            ApiResponse<ModelRecord> response = null;

            if (_modelCoordinationProvider != null)
            {
                response = _modelCoordinationProvider.CreateModelRecord(modelId, filePath);
            }

            if (response == null)
            {
                response = _desktopConnectorProvider.CreateModelRecord(modelId, filePath);
            }

            if (response == null)
            {
                response = new ApiResponse<ModelRecord>(new ModelRecord(ModelSource.LocalFile));
            }

            return response;
        }

        /// <summary>
        /// Adds records for ids not yet present, then drops records whose ids are absent from the
        /// argument; existing records are never rebuilt, even if their file name changed.
        /// </summary>
        public void Refresh(IDictionary<string, string> modelIdsAndFileNames)
        {
            foreach (var kvp in modelIdsAndFileNames)
            {
                var modelId = kvp.Key;
                var fileName = kvp.Value;

                if (!_records.ContainsKey(modelId))
                {
                    var createModelRecordResponse = CreateModelRecord(modelId, fileName);

                    // A failed creation returns at once, so later entries are not added and the
                    // removal pass below does not run for this call.
                    if (createModelRecordResponse.Status != ResponseStatus.Success)
                    {
                        return;
                    }

                    try
                    {
                        _records.Add(modelId, createModelRecordResponse.Data);
                    } catch (Exception exc)
                    {
                        Utils.AssertAndLog($"Failed to add record: {exc}");
                    }
                }
            }

            // ToList snapshots the keys because removing entries while enumerating the live Keys
            // collection would throw.
            foreach (var id in _records.Keys.ToList())
            {
                if (!modelIdsAndFileNames.ContainsKey(id))
                {
                    _records.Remove(id);
                }
            }
        }

        /// <summary>
        /// A record with an error never qualifies. When desktop connector and model coordination
        /// records are both loaded, only records of the preferred source qualify, so a Neither
        /// preference excludes all of them; otherwise any non-local record qualifies. Example: one
        /// DC and two MC records with ModelCoordination preferred gives true only for the two MC
        /// ids.
        /// </summary>
        public bool IsIssueModel(string modelId)
        {
            if (_records.TryGetValue(modelId, out var record))
            {
                if (record.Error.HasValue)
                {
                    return false;
                }

                var numDCModels = CountModelsOfSource(ModelSource.DesktopConnector);
                var numMCModels = CountModelsOfSource(ModelSource.ModelCoordination);

                if (numDCModels > 0 && numMCModels > 0)
                {
                    return _options.PreferredModelSource == ModelPreference.ModelCoordination && record.ModelSource == ModelSource.ModelCoordination ||
                            _options.PreferredModelSource == ModelPreference.DesktopConnector && record.ModelSource == ModelSource.DesktopConnector;
                }
                else
                {
                    return record.ModelSource != ModelSource.LocalFile;
                }
            }

            BrowserApplication.Instance.Application.LogLine("Expected model to be in the ModelStore, but it wasn't.");
            return false;
        }

        /// <summary>
        /// Returns the first failing check as an error DTO, or null when the store is usable. The
        /// checks run in this order: empty store, several accounts or projects, several model sets,
        /// mixed sources with no preference, a record error, local files, then the per-source view
        /// issue modes. Example: two DC records plus one MC with DesktopConnector preferred ignores
        /// MC errors and MC mode checks, and gives UnsupportedModelType if DCViewIssueMode is
        /// Single.
        /// </summary>
        private Autodesk.BIM360.DesktopIssues.DTO.ModelError ValidateRecords()
        {
            if (_records.Count == 0)
            {
                return CreateModelError(ModelError.NoModels);
            }

            // Empty GUIDs are filtered out, so records without an account or project never count
            // as a second one.
            var accountCount = ValidAccountIds().Distinct().Count();
            var projectCount = ValidProjectIds().Distinct().Count();
            var modelSetCount = ValidMcModels().Select(x => x.ModelSetId).Distinct().Count();

            if (accountCount > 1 || projectCount > 1)
            {
                return CreateModelError(ModelError.MultipleProjects);
            }

            if (modelSetCount > 1)
            {
                return CreateModelError(ModelError.MultipleModelSets);
            }

            var numDCModels = CountModelsOfSource(ModelSource.DesktopConnector);
            var numMCModels = CountModelsOfSource(ModelSource.ModelCoordination);
            var areBothTypesLoaded = numDCModels > 0 && numMCModels > 0;
            // True when exactly one of DC or MC is present, whatever local files sit beside it;
            // false when only local files are loaded.
            var isSingleTypeLoaded = (numDCModels > 0 || numMCModels > 0) && !areBothTypesLoaded;

            if (_options.PreferredModelSource == ModelPreference.Neither && areBothTypesLoaded)
            {
                return CreateModelError(ModelError.MixedModelSourceError);
            }

            var allErrors = _records.Values.Where(record => record.Error.HasValue);
            // In the mixed case only errors on the preferred source block; Neither was rejected
            // above, so a preference is set here. Otherwise the first erroring record of any
            // source is used.
            var firstErrorRecord = areBothTypesLoaded
                ? allErrors.FirstOrDefault(record =>
                    _options.PreferredModelSource == ModelPreference.ModelCoordination && record.ModelSource == ModelSource.ModelCoordination ||
                    _options.PreferredModelSource == ModelPreference.DesktopConnector && record.ModelSource == ModelSource.DesktopConnector)
                : allErrors.FirstOrDefault();

            if (firstErrorRecord != null)
            {
                return CreateModelError(firstErrorRecord.Error.Value);
            }

            // Reads as (local files disallowed and any present) or (every record local); the store
            // is non-empty here, so the All part cannot be vacuously true.
            if (!_options.AllowLocalFiles && ModelSources().Any(source => source == ModelSource.LocalFile) || ModelSources().All(source => source == ModelSource.LocalFile))
            {
                return CreateModelError(ModelError.UnsupportedModelType);
            }

            // Single mode allows at most one model of that source and Disabled allows none.
            if (isSingleTypeLoaded || (areBothTypesLoaded && _options.PreferredModelSource == ModelPreference.DesktopConnector))
            {
                if (_options.DCViewIssueMode == IssueMode.Disabled && numDCModels > 0 || _options.DCViewIssueMode == IssueMode.Single && numDCModels > 1)
                {
                    return CreateModelError(ModelError.UnsupportedModelType);
                }
            }

            // Same rule for MC models, reported as MultipleModels.
            if (isSingleTypeLoaded || (areBothTypesLoaded && _options.PreferredModelSource == ModelPreference.ModelCoordination))
            {
                if (_options.MCViewIssueMode == IssueMode.Disabled && numMCModels > 0 || _options.MCViewIssueMode == IssueMode.Single && numMCModels > 1)
                {
                    return CreateModelError(ModelError.MultipleModels);
                }
            }

            return null;
        }

        /// <summary>
        /// Gives all records when at most one of DC and MC is loaded (local files included), only
        /// the preferred source when both are, and none when both are loaded with no preference.
        /// Records with a null Model are always dropped.
        /// </summary>
        private IList<ModelRecord> SelectAppropriateRecords()
        {
            var numDCModels = CountModelsOfSource(ModelSource.DesktopConnector);
            var numMCModels = CountModelsOfSource(ModelSource.ModelCoordination);
            var areBothTypesLoaded = numDCModels > 0 && numMCModels > 0;

            IEnumerable<ModelRecord> filteredRecords = _records.Values;

            if (areBothTypesLoaded)
            {
                if (_options.PreferredModelSource == ModelPreference.Neither)
                {
                    return new List<ModelRecord>();
                }
                
                if (_options.PreferredModelSource == ModelPreference.ModelCoordination)
                {
                    filteredRecords = _records.Values.Where(record => record.ModelSource == ModelSource.ModelCoordination);
                }
                else
                {
                    filteredRecords = _records.Values.Where(record => record.ModelSource == ModelSource.DesktopConnector);
                }
            }

            return filteredRecords.Where(record => record.Model != null).ToList();
        }

        private IEnumerable<ModelSource> ModelSources()
        {
            return _records.Values.Select(record => record.ModelSource);
        }

        private bool AnyModelOfSource(ModelSource modelSource) => ModelSources().Any(source => source == modelSource);
        private int CountModelsOfSource(ModelSource modelSource) => ModelSources().Count(source => source == modelSource);
        public IEnumerable<System.Guid> ValidAccountIds() => _records.Values.Select(x => x.AccountId).Where(x => x != Guid.Empty);
        private IEnumerable<System.Guid> ValidProjectIds() => _records.Values.Select(x => x.ProjectId).Where(x => x != Guid.Empty);
        private IEnumerable<string> ValidRegions() => _records.Values.Select(x => x.Region).Where(x => !string.IsNullOrWhiteSpace(x));
        private IEnumerable<ModelRecord> ValidMcModels() => _records.Values.Where(x => x.ModelSetId.HasValue);
        private IEnumerable<System.Guid?> ValidViewIds() => _records.Values.Select(x => x.ViewId).Where(x => x.HasValue);
        /// <summary>
        /// Counts only the records SelectAppropriateRecords picks, so a non-preferred source never
        /// trips the create modes. Any MC record among them gives MODEL_SET, and an empty selection
        /// gives STANDARD. Example: one MC record with MCCreateIssueMode Single gives MODEL_SET;
        /// two give DISABLED.
        /// </summary>
        private string ComputeIssueCreationMode()
        {
            if (!_options.AllowIssueCreation)
            {
                return "DISABLED";
            }
            
            var appropriateRecords = SelectAppropriateRecords();

            var numDCModels = appropriateRecords.Count(record => record.ModelSource == ModelSource.DesktopConnector);
            var numMCModels = appropriateRecords.Count(record => record.ModelSource == ModelSource.ModelCoordination);

            if (_options.DCCreateIssueMode == IssueMode.Disabled && numDCModels > 0 || _options.DCCreateIssueMode == IssueMode.Single && numDCModels > 1)
            {
                return "DISABLED";
            }

            if (_options.MCCreateIssueMode == IssueMode.Disabled && numMCModels > 0 || _options.MCCreateIssueMode == IssueMode.Single && numMCModels > 1)
            {
                return "DISABLED";
            }

            if (numMCModels > 0 && numDCModels > 0 && _options.PreferredModelSource == ModelPreference.Neither)
            {
                return "DISABLED";
            }

            return numMCModels > 0 ? "MODEL_SET" : "STANDARD";
        }
        
        /// <summary>
        /// On a validation error the model list is empty, but the issue creation mode and ids are
        /// still filled in. Ids come from all records, not only the selected ones, taking the first
        /// non-empty value of each in dictionary order. Model set id and version come from the same
        /// first MC record.
        /// </summary>
        public ModelCollection GetModelCollection()
        {
            var error = ValidateRecords();
            var appropriateModels = SelectAppropriateRecords().Select(record => record.Model).ToList();
            var firstAccountId = ValidAccountIds().FirstOrDefault();
            var firstProjectId = ValidProjectIds().FirstOrDefault();
            var firstRegion = ValidRegions().FirstOrDefault();
            var firstMcModel = ValidMcModels().FirstOrDefault();
            var firstModelSetId = firstMcModel?.ModelSetId;
            var firstModelSetVersion = firstMcModel?.ModelSetVersion;
            var firstViewId = ValidViewIds().FirstOrDefault();

            return new ModelCollection
            {
                Error = error,
                Models = error == null ? appropriateModels : new List<Model>(),
                IssueCreationMode = ComputeIssueCreationMode(),
                AccountId = firstAccountId.Equals(Guid.Empty) ? null : firstAccountId.ToString(),
                ProjectId = firstProjectId.Equals(Guid.Empty) ? null : firstProjectId.ToString(),
                Region = firstRegion,
                ModelSetId = firstModelSetId.HasValue ? firstModelSetId.ToString() : null,
                ModelSetVersion = firstModelSetVersion,
                ViewId = firstViewId.HasValue ? firstViewId.ToString() : null,
                IsExplicit = _records.Values.Any(r => r.IsExplicit)
            };
        }
        
        /// <summary>
        /// Only model coordination records that have a Model produce a document; other known ids
        /// give null, and unknown ids are also logged.
        /// </summary>
        private ViewableDocument ViewableDocumentForModel(string modelId)
        {
            if (_records.TryGetValue(modelId, out var record))
            {
                if (record.Model != null && record.ModelSource == ModelSource.ModelCoordination)
                {
                    return new ViewableDocument
                    {
                        Urn = record.Model.VersionUrn,
                        ViewableName = record.Model.ViewableName,
                        ViewableId = record.Model.ViewableId
                    };
                }

                return null;
            }

            BrowserApplication.Instance.Application.LogLine("Expected model to be in the ModelStore, but it wasn't.");
            return null;
        }

        /// <summary>
        /// Ids without a document are left out, so positions in the result need not match the
        /// input.
        /// </summary>
        public List<ViewableDocument> GetViewableDocuments(List<string> modelIds)
        {
            return modelIds.Select(id => ViewableDocumentForModel(id))
                .Where(x => x != null)
                .ToList();
        }

        public ModelRecord GetModelRecord(string modelId)
        {
            if (_records.TryGetValue(modelId, out var record))
            {
                return record;
            }

            BrowserApplication.Instance.Application.LogLine("Expected model to be in the ModelStore, but it wasn't.");
            return null;
        }
    }
}
