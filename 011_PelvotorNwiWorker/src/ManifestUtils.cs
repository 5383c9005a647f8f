/*
 * Searches a parsed manifest design tree for the nodes the bubble builder needs: geometry nodes
 * that stand for viewables, the graphics resource URN under each, and the AEC model data resource
 * paired with a display name taken from a top-level folder. Both recursive searches are
 * depth-first and stop descending at a match, so the descendants of a matching node are never
 * examined. The Try methods then use only the first match and return false, with a default out
 * value, when it is missing or is not a resource node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Derivatives.Client;
using Autodesk.Derivatives.Client.Bubble;
using Autodesk.Derivatives.Client.Entities;
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Autodesk.Otg.Client.Entities.Manifest;
using Microsoft.Extensions.DependencyInjection;
using Pelvotor.Nwi.Common;

namespace Pelvotor.Nwi.Worker
{
    public static class ManifestUtils
    {
        /// <summary>
        /// Searches only within the given node's subtree. If the first node with role graphics is
        /// not a resource node, false is returned even when a later match is one.
        /// </summary>
        public static bool TryFindResourceUrn(DesignTreeNode node, out string resourceUrn)
        {
            resourceUrn = string.Empty;
            var graphicsNodes = new List<DesignTreeNode>();
            GetNodesByRole(node, "graphics", graphicsNodes);

            if (graphicsNodes == null || graphicsNodes.Count < 1)
            {
                return false;
            }

            var graphicsNode = graphicsNodes[0] as DesignTreeResourceNode;

            if (graphicsNode == null)
            {
                return false;
            }

            resourceUrn = graphicsNode.Urn;
            return true;
        }

        /// <summary>
        /// Needs both an AEC model data resource and a named top-level folder; if either is
        /// missing, aecModelData stays null.
        /// </summary>
        public static bool TryGetAecModelData(DesignTreeNode manifest, out AecModelData aecModelData)
        {
            aecModelData = null;
            var attrNodes = new List<DesignTreeNode>();
            GetNodesByRole(manifest, "Autodesk.AEC.ModelData", attrNodes);

            if (attrNodes == null || attrNodes.Count < 1)
            {
                return false;
            }

            var attrNode = attrNodes[0] as DesignTreeResourceNode;
            if (attrNode == null)
            {
                return false;
            }

            if (!TryGetDesignFileName(manifest, out var designDisplayName))
            {
                return false;
            }

            aecModelData = new AecModelData
            {
                Urn = attrNode.Urn,
                DisplayName = designDisplayName
            };

            return true;
        }

        /// <summary>
        /// Takes the first top-level folder whose name is not null, empty or whitespace; for
        /// example, folders named "" and "Tower" give Tower.
        /// </summary>
        static bool TryGetDesignFileName(DesignTreeNode manifest, out string designFileName)
        {
            designFileName = null;
            var folders = new List<DesignTreeNode>();
            GetTopLevelFolders(manifest, folders);
            if (folders == null || folders.Count < 1)
            {
                return false;
            }

            var namedFolder = folders.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Name));
            if (namedFolder == null)
            {
                return false;
            }

            designFileName = namedFolder.Name;
            return true;
        }

        /// <summary>
        /// Looks only at direct children of the root, not deeper folders, and, unlike the recursive
        /// searches, does not check Children for null.
        /// </summary>
        static void GetTopLevelFolders(DesignTreeNode manifest, IList<DesignTreeNode> results)
        {
            foreach (var child in manifest.Children)
            {
                if (child.Type == DesignType.Folder)
                {
                    results.Add(child);
                }
            }
        }

        /// <summary>
        /// A geometry node is added without visiting its children, so geometry nested inside
        /// geometry is not collected.
        /// </summary>
        public static void GetGeometryNodes(DesignTreeNode node, IList<DesignTreeGeometryNode> results)
        {
            if (node is DesignTreeGeometryNode geometryNode)
            {
                results.Add(geometryNode);
            }
            else if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    GetGeometryNodes(child, results);
                }
            }
        }

        static void GetNodesByRole(DesignTreeNode node, string role, IList<DesignTreeNode> results)
        {
            if (node.Role == role)
            {
                results.Add(node);
            }
            else if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    GetNodesByRole(child, role, results);
                }
            }
        }
    }
}
