/*
 * Converts between clash review states and issue states using per-project mappings stored as JSON
 * text files. GetStatusMap looks for a project's file first in the user data folder and then in
 * the local settings folder. SaveStatusMap always writes to the local one, so a file in the user
 * folder takes precedence over a saved local file. Both file methods build paths through
 * GetStatusMapFilePath and report the outcome through an IOResponse rather than throwing. The
 * conversion methods take a mapping that is already loaded and share no state with the file
 * methods.
 */
using System;
using System.IO;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Api.Clash;
using Autodesk.BIM360.DesktopIssues.DTO;

namespace Pelvotor.Nwi.Plugins
{
	public class StatusMap
	{
		private static StatusMap _instance;
		/// <summary>
		/// Created on first access and then shared by every caller.
		/// </summary>
		public static StatusMap Instance
		{
			get
			{
				if (_instance == null) { _instance = new StatusMap(); }
				return _instance;
			}
		}

		private string GetStatusMapFilePath(string accountId, string projectId, string dirPath)
		{
			var statusMapsDir = Path.Combine(dirPath, "StatusMaps");
			var filePath = Path.Combine(statusMapsDir, projectId + ".txt");
			// The full folder path gets exactly one trailing separator, so the prefix test cannot
			// match a sibling folder such as StatusMapsOld.
			var fullStatusMapsDir = Path.GetFullPath(statusMapsDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var fullFilePath = Path.GetFullPath(filePath);
			// For dirPath D:\Data and ID "P1", the file is D:\Data\StatusMaps\P1.txt, but "..\P1"
			// resolves to D:\Data\P1.txt and is rejected.
			if (!fullFilePath.StartsWith(fullStatusMapsDir, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidDataException("Status map project ID does not resolve to a file within the status maps folder.");
			}
			return filePath;
		}

		private bool FindStatusMapFilePath(string accountId, string projectId, out string filePath)
		{
			// Check the current user's data folder first
			// i.e. C:\Users\<USER>\AppData\Roaming\Autodesk\Pelvotor Manage <VERSION>\Settings\0409\Data\StatusMaps\<PROJECT_ID>.txt
			var currentUserDataDir = LcUResource.GetDataSearchDir(LcUResourceSearchDir.LcUResourceSearchDirUser);
			if (!string.IsNullOrWhiteSpace(currentUserDataDir))
			{
				filePath = this.GetStatusMapFilePath(accountId, projectId, currentUserDataDir);
				if (File.Exists(filePath)) { return true; }
			}

			// If not there then check the local settings folder
			// i.e. C:\Users\<USER>\AppData\Local\Autodesk\Pelvotor Manage <VERSION>\Settings\0409\Data\StatusMaps\<PROJECT_ID>.txt
			var localSettingsDataDir = LcUResource.GetDataSearchDir(LcUResourceSearchDir.LcUResourceSearchDirLocalUser);
			// Reached whenever the user folder has no file, so filePath ends as this local path
			// whether or not that file exists.
			filePath = this.GetStatusMapFilePath(accountId, projectId, localSettingsDataDir);
			return File.Exists(filePath);
		}

		public IOResponse<StatusMapData> GetStatusMap(string accountId, string projectId)
		{
			IOResponse<StatusMapData> response = new IOResponse<StatusMapData>();
			try
			{
				var found = this.FindStatusMapFilePath(accountId, projectId, out var filePath);
				// Set before loading, so the caller learns which path was used even when the file
				// is absent or fails to load.
				response.FilePath = filePath;
				// A missing file is not an error: Success becomes true and Data stays null.
				if (found) 
				{
					var statusMap = Json.Deserialise<StatusMapData>(File.ReadAllText(filePath));
					// Data is assigned before the ID checks, so on a mismatch the response carries
					// the loaded map with Success false.
					response.Data = statusMap;

					if (accountId != statusMap.AccountId) 
					{
						throw new InvalidDataException("Loaded status map account ID does not match requested account ID.");
					}

					if (projectId != statusMap.ProjectId)
					{
						throw new InvalidDataException("Loaded status map project ID does not match requested project ID.");
					}
				}
				response.Success = true;
			}
			catch (Exception e)
			{
				// Every failure ends here, including ID mismatches and rejected paths, and leaves
				// Success false.
				Utils.AssertAndLog($"Failed to load status map from file:\n{e.Message}");
			}
			return response;
		}

		public IOResponse<StatusMapData> SaveStatusMap(string statusMap)
		{
			IOResponse<StatusMapData> response = new IOResponse<StatusMapData>();
			try
			{
				// The text is parsed and then serialised again, so invalid JSON fails before any
				// write, and the file name comes from the map's own project ID.
				var statusMapData = Json.Deserialise<StatusMapData>(statusMap);
				var dir = LcUResource.GetDataSearchDir(LcUResourceSearchDir.LcUResourceSearchDirLocalUser);
				var path = this.GetStatusMapFilePath(statusMapData.AccountId, statusMapData.ProjectId, dir);
				response.FilePath = path;
				var fileDir = Path.GetDirectoryName(path);
				if (!Directory.Exists(fileDir)) { Directory.CreateDirectory(fileDir); }
				File.WriteAllText(path, Json.Serialise(statusMapData));
				response.Success = true;
			}
			catch (Exception e)
			{
				Utils.AssertAndLog($"Failed to save status map to file:\n{e.Message}");
			}
			return response;
		}

		public string GetIssueStatus(Autodesk.BIM360.DesktopIssues.DTO.StatusMap statusMap, ClashResultStatus clashStatus)
		{
			switch (clashStatus)
			{
				case ClashResultStatus.New: return statusMap.New;
				case ClashResultStatus.Active: return statusMap.Active;
				case ClashResultStatus.Reviewed: return statusMap.Reviewed;
				case ClashResultStatus.Approved: return statusMap.Approved;
				case ClashResultStatus.Resolved: return statusMap.Resolved;
				// Any other enum value throws instead of returning a default.
				default: throw new NotImplementedException(string.Format("Unknown clash status: {0}", clashStatus));
			}
		}

		public bool TryGetClashStatus(Autodesk.BIM360.DesktopIssues.DTO.StatusMap statusMap, string issueStatus, out ClashResultStatus clashStatus)
		{
			// The out value is New whenever false is returned, so callers must check the result.
			clashStatus = ClashResultStatus.New;
			if (statusMap == null || string.IsNullOrWhiteSpace(issueStatus)) { return false; }
			// Checks run in order, so if two clash states share an issue status, the earlier one
			// wins. For example, if Active and Reviewed both map to "open", then "open" yields
			// Active. Matching is case-sensitive.
			if (issueStatus == statusMap.New) { clashStatus = ClashResultStatus.New; return true; }
			if (issueStatus == statusMap.Active) { clashStatus = ClashResultStatus.Active; return true; }
			if (issueStatus == statusMap.Reviewed) { clashStatus = ClashResultStatus.Reviewed; return true; }
			if (issueStatus == statusMap.Approved) { clashStatus = ClashResultStatus.Approved; return true; }
			if (issueStatus == statusMap.Resolved) { clashStatus = ClashResultStatus.Resolved; return true; }
			return false;
		}
	}
}
