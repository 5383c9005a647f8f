/*
 * Converts between a viewer camera state and push-pin data, whose positions are stored in a
 * model's own space. CapturePushPinData reads a viewpoint, a picked point and a model item. It
 * derives the camera target and up vector from the viewpoint rotation, maps every position into
 * model space with GetWorldToModelTransform, and stores clip planes as [nx, ny, nz, d] arrays with
 * negated normals. TryTransformPushPinData undoes this: it negates the normals back, finds the
 * model by id and maps the values out with GetModelToWorldTransform. RestorePushPinViewpoint
 * applies the coordinates it is given to a view without transforming them.
 */
namespace Pelvotor.Nwi.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.BIM360.DesktopIssues.DTO;
    using Autodesk.Pelvotor.Api;
    using Autodesk.Pelvotor.Api.DocumentParts;
    using Autodesk.Pelvotor.Api.Interop;
    using Model = Autodesk.Pelvotor.Api.Model;
    using Newtonsoft.Json;

    /// <summary>
    /// Stateless helpers; every member is static and works only on its arguments and the
    /// application's active or main document.
    /// </summary>
    internal static class PushPinDataConvertor
    {
        /// <summary>
        /// Chooses how an item's ids are read in ComputeModelItemInfo; Unknown makes that method
        /// return null.
        /// </summary>
        private enum ModelType
        {
            Pelvotor = 0,
            SVF,
            Unknown
        }

        /// <summary>
        /// Edits a copy of the view's viewpoint and copies it back near the end. data must not be
        /// null, because data.Target is read before any check. When Target is null the camera
        /// fields are ignored and the copy is zoomed to the main document's bounding box. If the
        /// height field needed for the projection is missing, the method logs and returns before
        /// the copy-back, so the view, its pivot and its redraw are left as they were.
        /// </summary>
        public static void RestorePushPinViewpoint(Autodesk.Pelvotor.Api.View view, PushPinData data)
        {
            if (view == null) return;

            var viewpoint = view.CreateViewpointCopy();

            // Restore the camera information,
            // Only when the push pin viewpoint data has camera information
            if (data.Target != null)
            {
                // Eye, Target and Up are used as given, so they must already be in the view's
                // world space.
                viewpoint.Position = LinearUtils.ArrayToPoint3D(data.Eye);
                viewpoint.AspectRatio = data.AspectRatio;

                // Up vector is always (0, 0, 1) in Pelvotor, no matter the rotation.
                // We need to set this up vector as the updated model up vector
                viewpoint.WorldUpVector = new UnitVector3D(Autodesk.Pelvotor.Api.Application.ActiveDocument.UpVector);

                viewpoint.PointAt(LinearUtils.ArrayToPoint3D(data.Target));
                viewpoint.AlignUp(LinearUtils.ArrayToVector3D(data.Up));
                viewpoint.Projection = data.IsOrthographic ? ViewpointProjection.Orthographic : ViewpointProjection.Perspective;
                // The focal distance is the eye-to-target distance; for example eye (0, 0, 10) and
                // target (0, 0, 0) give 10.
                var focalDistance = (LinearUtils.ArrayToPoint3D(data.Target) - LinearUtils.ArrayToPoint3D(data.Eye)).Length;
                viewpoint.FocalDistance = focalDistance;

                if (data.IsOrthographic)
                {
                    if (data.OrthographicHeight.HasValue)
                    {
                        // HasValue was just checked, so the 0 fallback is never used here.
                        viewpoint.HeightField = (data.OrthographicHeight ?? 0);
                    }
                    else
                    {
                        BrowserApplication.Instance.Application.LogLine("Invalid viewpoint. Is orthographic but no orthographicHeight specified.");
                        return;
                    }
                }
                else
                {
                    if (data.FieldOfView.HasValue)
                    {
                        // Field of view is stored in degrees but the viewpoint takes radians; 90
                        // becomes about 1.5708.
                        viewpoint.HeightField = LinearUtils.DegreesToRadians(data.FieldOfView ?? 0);
                    }
                    else
                    {
                        BrowserApplication.Instance.Application.LogLine("Invalid viewpoint. Is persective but no fieldOfView specified.");
                        return;
                    }
                }

                // Stays null when the data carries no clip planes, which makes SetClipPlanes turn
                // clipping off.
                var clipPlanes = data.ClipPlanes?
                  .Select(ConvertClipPlane)
                  .ToList();

                SetClipPlanes(viewpoint, clipPlanes);
            }
            else
            {
                // if there is no camera information zoom to whole scene
                viewpoint.ZoomBox(Autodesk.Pelvotor.Api.Application.MainDocument.GetBoundingBox(true));
            }

            // Required so that the following call to copy the pivot updates the current view
            view.CopyViewpointFrom(viewpoint, ViewChange.None);

            // Copy "camera pivot" data. This needs to be done last since the camera data copy above
            // seems to implicitly invalidate the pivot data. Here we still need to view redraw since nothing
            // appears to get triggered by this copy.
            LcRmAutoCAM.SetPivot(LinearUtils.ArrayToPoint3D(data.Location));

            // Final redraw to update view
            view.RequestDelayedRedraw(ViewRedrawRequests.Final);
        }

        private static ModelType GetModelType(Autodesk.Pelvotor.Api.Model model)
        {
            // SVF is checked before the file extension, so an SVF-created model is never treated
            // as a Pelvotor model whatever its file name.
            if (model.Creator != null && model.Creator.StartsWith("lcodpldsvf"))
                return ModelType.SVF;
            // The extension test ignores case, so "A.NWC" counts as a Pelvotor model; any other
            // name falls to Unknown.
            if (model.FileName.EndsWith(".nwd", StringComparison.OrdinalIgnoreCase) || model.FileName.EndsWith(".nwc", StringComparison.OrdinalIgnoreCase))
                return ModelType.Pelvotor;
            return ModelType.Unknown;
        }

        /// <summary>
        /// Items of Pelvotor models get ObjectId 0 and carry the main document's path id string as
        /// their external id.
        /// </summary>
        private static ModelItemInfo ComputeModelItemInfoForPelvotor(Autodesk.Pelvotor.Api.ModelItem modelItem)
        {
            ModelItemPathId pathid = Autodesk.Pelvotor.Api.Application.MainDocument.Models.CreatePathId(modelItem);

            return new ModelItemInfo
            {
                ObjectId = 0,
                ExternalId = pathid.PathId,
                ObjectName = modelItem.DisplayName
            };
        }

        /// <summary>
        /// Reads both ids from the "LcSvfProperty" category; the object id is taken as an Int32 and
        /// the external id as its display string.
        /// </summary>
        private static ModelItemInfo ComputeModelItemInfoForSVF(Autodesk.Pelvotor.Api.ModelItem modelItem)
        {
            var externalIdProp = modelItem.PropertyCategories.FindPropertyByName("LcSvfProperty", "svf:external_id");
            var objectIdProp = modelItem.PropertyCategories.FindPropertyByName("LcSvfProperty", "svf:object_id");

            return new ModelItemInfo
            {
                ObjectId = objectIdProp.Value.ToInt32(),
                ExternalId = externalIdProp.Value.ToDisplayString(),
                ObjectName = modelItem.DisplayName
            };
        }

        /// <summary>
        /// Plain holder for the three identifiers copied onto a push pin.
        /// </summary>
        public class ModelItemInfo
        {
            public int ObjectId { get; set; }
            public string ExternalId { get; set; }
            public string ObjectName { get; set; }
        }

        /// <summary>
        /// Returns null for models of unknown type, and CapturePushPinData then leaves the pin's
        /// ids empty.
        /// </summary>
        public static ModelItemInfo ComputeModelItemInfo(Autodesk.Pelvotor.Api.ModelItem modelItem, Autodesk.Pelvotor.Api.Model model)
        {
            var modelType = GetModelType(model);

            switch (modelType)
            {
                case ModelType.Unknown:
                    return null;
                case ModelType.Pelvotor:
                    return ComputeModelItemInfoForPelvotor(modelItem);
                case ModelType.SVF:
                    return ComputeModelItemInfoForSVF(modelItem);
            }
            // Reached only by values outside the three named members.
            return null;
        }

        /// <summary>
        /// Factor splits the reference point transform into components. The scale component is
        /// multiplied by the factor from the model's units to the main document's units, and
        /// Combine rebuilds the transform. For a .nwd model the reference transform is identity, so
        /// only the unit scale remains.
        /// </summary>
        public static Autodesk.Pelvotor.Api.Transform3D GetModelToWorldTransform(Autodesk.Pelvotor.Api.Model model)
        {
            var unitsScale = Autodesk.Pelvotor.Api.Interop.LcOaUnit.ScaleFactor(
              model.Units,
              Autodesk.Pelvotor.Api.Application.MainDocument.Units);

            var refPointTransform = GetRefPointTransform(model);
            var components = refPointTransform.Factor();
            components.Scale = components.Scale.Multiply(unitsScale);
            return components.Combine();
        }

        /// <summary>
        /// .nwd models contribute no transform of their own; all other models use model.Transform.
        /// </summary>
        private static Transform3D GetRefPointTransform(Model model)
        {
            return (ModelIsNwd(model) ? Transform3D.CreateIdentity() : model.Transform);
        }

        /// <summary>
        /// Inverse of GetModelToWorldTransform, used when capturing so that stored values are in
        /// model space.
        /// </summary>
        public static Autodesk.Pelvotor.Api.Transform3D GetWorldToModelTransform(Autodesk.Pelvotor.Api.Model model)
        {
            return GetModelToWorldTransform(model).Inverse();
        }

        /// <summary>
        /// Pushes a vector of the given length along x through the linear part and measures the
        /// result. Under a uniform scale of 2 with any rotation, a height of 10 becomes 20.
        /// Translation has no effect.
        /// </summary>
        private static double TransformOrthographicHeight(double height, Autodesk.Pelvotor.Api.Transform3D transform)
        {
            var h = new Autodesk.Pelvotor.Api.Vector3D(height, 0, 0);
            return (h.Multiply(transform.Linear)).Length;
        }

        /// <summary>
        /// Treats the first three elements as a row vector, multiplies by the linear part and adds
        /// the translation; the array needs at least three elements and any extra ones are dropped.
        /// </summary>
        private static double[] TransformPoint(double[] pnt, Autodesk.Pelvotor.Api.Transform3D transform)
        {
            var result = new Autodesk.Pelvotor.Api.Vector3D(pnt[0], pnt[1], pnt[2]).Multiply(transform.Linear).Add(transform.Translation);
            return LinearUtils.Vector3DToArray(result);
        }

        /// <summary>
        /// Directions such as the up vector take only the linear part, because a translation would
        /// move them.
        /// </summary>
        private static double[] TransformVector(double[] pnt, Autodesk.Pelvotor.Api.Transform3D transform)
        {
            var result = new Autodesk.Pelvotor.Api.Vector3D(pnt[0], pnt[1], pnt[2]).Multiply(transform.Linear);
            return LinearUtils.Vector3DToArray(result);
        }

        /// <summary>
        /// model.FileName must parse as an absolute URI, since the Uri constructor throws on a
        /// relative string. Only the local path's extension is compared, ignoring case.
        /// </summary>
        public static bool ModelIsNwd(Model model)
        {
            var uri = new Uri(model.FileName);
            return Path.GetExtension(uri.LocalPath).Equals(".nwd", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// With a null transform the same array instance is returned, not a copy.
        /// </summary>
        public static double[] GetLocation(double[] point, Transform3D transform)
        {
            return transform != null ? TransformPoint(point, transform) : point;
        }
        public static double[] GetLocation(Point3D point, Transform3D transform)
        {
            return GetLocation(LinearUtils.Point3DToArray(point), transform);
        }

        /// <summary>
        /// The item ids, the world target and the up vector are worked out first, then the
        /// world-to-model transform is applied to each position. FieldOfView is set only for
        /// perspective views, in degrees. OrthographicHeight is set only for orthographic views,
        /// scaled into model space. Title always starts empty.
        /// </summary>
        public static PushPinData CapturePushPinData(Autodesk.Pelvotor.Api.Viewpoint viewpoint, Autodesk.Pelvotor.Api.Point3D point, Autodesk.Pelvotor.Api.ModelItem modelItem, Autodesk.Pelvotor.Api.Model model)
        {
            var itemInfo = ComputeModelItemInfo(modelItem, model);

            var vp = viewpoint.CreateCopy();

            // This is the point that the camera is looking at, as per Pelvotor documentation its position
            // is (0, 0, -focalDistance) in the camera's local space. It's multiplied by the current camera
            // rotation matrix to get the target in world space, and then transformed into the model's space.
            var focalDistance = vp.HasFocalDistance ? vp.FocalDistance : 1;
            var worldTarget = vp.Position.Add(new Vector3D(0, 0, -1).Multiply(new Matrix3(vp.Rotation)).Multiply(focalDistance));

            // This is the camera's up vector computed in a similar way (note, the y axis in the camera's local space is
            // considered up, not z)
            var vpUp = new Vector3D(0, 1, 0).Multiply(new Matrix3(vp.Rotation));

            // Up vector is always (0, 0, 1) in Pelvotor, no matter the rotation.
            // We need to set this up vector as the model up vector
            var upVector = vp.HasWorldUpVector ? vp.WorldUpVector : model.UpVector;

            var worldToModelMatrix = GetWorldToModelTransform(model);

            var viewContext = BrowserApplication.Instance.ComputeViewContext();

            var pushPinData = new PushPinData
            {
                // An item of a model of unknown type has no id information, so its pin carries none.
                ExternalId = itemInfo?.ExternalId,
                ObjectId = itemInfo?.ObjectId ?? 0,
                ObjectName = itemInfo?.ObjectName,
                Title = string.Empty,
                WorldUpVector = LinearUtils.Vector3DToArray(upVector),
                IsOrthographic = vp.Projection == ViewpointProjection.Orthographic,
                FieldOfView = vp.Projection == ViewpointProjection.Perspective ? LinearUtils.RadiansToDegrees(vp.HeightField) : (double?)null,
                OrthographicHeight = vp.Projection == ViewpointProjection.Orthographic ? TransformOrthographicHeight(vp.HeightField, worldToModelMatrix) : (double?)null,
                AspectRatio = vp.AspectRatio,
                ModelId = ModelUtils.IdForModel(model),
                ViewContext = viewContext,
                ClipPlanes = GetClipPlanes(vp)?.Select(ConvertClipPlane).ToArray()
            };

            pushPinData.Location  = GetLocation(point, worldToModelMatrix);
            pushPinData.Eye = TransformPoint(LinearUtils.Point3DToArray(vp.Position), worldToModelMatrix);
            pushPinData.Target = TransformPoint(LinearUtils.Point3DToArray(worldTarget), worldToModelMatrix);
            // Like TransformVector, only the linear part is applied, so the up direction is not
            // shifted by the translation.
            pushPinData.Up = LinearUtils.Vector3DToArray(vpUp.Multiply(worldToModelMatrix.Linear));
            pushPinData.ClipPlanes = pushPinData.ClipPlanes?
              .Select(x => TransformClipPlane(x, worldToModelMatrix))
              .ToArray();

            // Negation comes after the transform here, while TryTransformPushPinData negates
            // before transforming, so each order mirrors the other.
            pushPinData.ClipPlanes = pushPinData.ClipPlanes?
              .Select(InvertClipPlaneNormal)
              .ToArray();

            return pushPinData;
        }

        // Transform the push pin data from browser model space into the local model space. This is
        // the transformation inverse to the one performed by CapturePushPinData.
        public static bool TryTransformPushPinData(PushPinData data, out PushPinData transformedData)
        {
            // Eye and Target are required; without them the data is left untouched and false is
            // returned.
            if (data.Eye == null || data.Target == null)
            {
                transformedData = null;
                return false;
            }

            // webviewer inverts the direction of the normal of the clip planes
            // so we need to invert those again before transforming and setting them
            data.ClipPlanes = data.ClipPlanes?.Select(InvertClipPlaneNormal).ToArray();

            // data is changed in place from here on; when ModelId is empty or matches no model,
            // false is returned with the clip plane normals already negated back.
            if (!string.IsNullOrEmpty(data.ModelId))
            {
                // Takes the first model of the main document whose id equals the stored one.
                var model = Autodesk.Pelvotor.Api.Application.MainDocument.Models.FirstOrDefault(m => ModelUtils.IdForModel(m) == data.ModelId);

                if (null != model)
                {
                    var transform = GetModelToWorldTransform(model);
                    data.Location = TransformPoint(data.Location, transform);
                    data.Eye = TransformPoint(data.Eye, transform);
                    data.Target = TransformPoint(data.Target, transform);
                    data.Up = TransformVector(data.Up, transform);
                    data.ClipPlanes = data.ClipPlanes?
                      .Select(x => TransformClipPlane(x, transform))
                      .ToArray();

                    // Only the orthographic height is rescaled; a perspective field of view is an
                    // angle and stays as it is.
                    if (data.IsOrthographic)
                    {
                        if (data.OrthographicHeight.HasValue)
                        {
                            data.OrthographicHeight = TransformOrthographicHeight((double)data.OrthographicHeight, transform);
                        }
                    }

                    // The returned object is the same instance as the input data.
                    transformedData = data;
                    return true;
                }
            }

            transformedData = null;
            return false;
        }

        /// <summary>
        /// Fills the viewpoint's existing plane slots in order. With two planes and six slots,
        /// slots 0 and 1 are enabled and slots 2 to 5 are disabled. Planes beyond the slot count
        /// are dropped. A null or empty list disables the whole set.
        /// </summary>
        private static void SetClipPlanes(Autodesk.Pelvotor.Api.Viewpoint vp, List<LcLPlane3f> clipPlanes)
        {
            var vpClipPlanes = vp.ClipPlanes;

            // we are always using explicit planes mode (user defined planes)
            vpClipPlanes.Mode = ClipPlaneSetMode.ExplicitPlanesMode;

            if (clipPlanes != null && clipPlanes.Any())
            {
                for (int i = 0; i < vpClipPlanes.Size(); i++)
                {
                    ClipPlane planeI = vpClipPlanes.Get(i);

                    if (i < clipPlanes.Count)
                    {
                        // world space explicit planes are supported
                        LcLPlane3f clipPlane = clipPlanes[i];
                        // Custom alignment makes the slot use exactly the given normal and
                        // distance.
                        planeI.Initialize(ClipPlaneAlignment.Custom, clipPlane.GetNormal(), clipPlane.GetDistance());
                        planeI.Enabled = true;
                    }
                    else
                    {
                        planeI.Enabled = false;
                    }
                }
                vpClipPlanes.Enabled = true;
            }
            else
            {
                vpClipPlanes.Enabled = false;
            }
        }

        /// <summary>
        /// Returns null when clipping is disabled or the mode is not handled. Explicit mode yields
        /// the enabled planes in slot order, and crop box mode yields six planes built from the
        /// box.
        /// </summary>
        private static List<LcLPlane3f> GetClipPlanes(Autodesk.Pelvotor.Api.Viewpoint vp)
        {
            var vpClipPlanes = vp.ClipPlanes;

            if (!vpClipPlanes.Enabled)
            {
                return null;
            }

            List<LcLPlane3f> clipPlanes = new List<LcLPlane3f>();

            switch (vpClipPlanes.Mode)
            {
                case ClipPlaneSetMode.ExplicitPlanesMode:
                    {
                        // collect all enabled planes
                        // note that even custom planes (planes with Custom alignment)
                        // are returned relative to the the world origin expressed
                        // in model space coordinates
                        for (int i = 0; i < vpClipPlanes.Size(); i++)
                        {
                            ClipPlane planeI = vpClipPlanes.Get(i);

                            if (planeI.Enabled)
                            {
                                clipPlanes.Add(planeI.Plane);
                            }
                        }
                        break;
                    }
                case ClipPlaneSetMode.CropBoxMode:
                    {
                        // Create six customized planes from the cropbox
                        var bbox = vpClipPlanes.Box;
                        // Each axis gets a pair: a negated normal through Max and a positive
                        // normal through Min, in y, z, x order. The fixed indices 0 to 5 below
                        // depend on this order.
                        clipPlanes.Add(new LcLPlane3f(new UnitVector3D(0.0, -1.0, 0.0), bbox.Max));
                        clipPlanes.Add(new LcLPlane3f(new UnitVector3D(0.0, 1.0, 0.0), bbox.Min));
                        clipPlanes.Add(new LcLPlane3f(new UnitVector3D(0.0, 0.0, -1.0), bbox.Max));
                        clipPlanes.Add(new LcLPlane3f(new UnitVector3D(0.0, 0.0, 1.0), bbox.Min));
                        clipPlanes.Add(new LcLPlane3f(new UnitVector3D(-1.0, 0.0, 0.0), bbox.Max));
                        clipPlanes.Add(new LcLPlane3f(new UnitVector3D(1.0, 0.0, 0.0), bbox.Min));

                        // Transform the planes along with cropbox moving
                        var clipPlaneTransform = vpClipPlanes.BoxTransform;
                        clipPlanes[0].Transform(clipPlaneTransform);
                        clipPlanes[1].Transform(clipPlaneTransform);
                        clipPlanes[2].Transform(clipPlaneTransform);
                        clipPlanes[3].Transform(clipPlaneTransform);
                        clipPlanes[4].Transform(clipPlaneTransform);
                        clipPlanes[5].Transform(clipPlaneTransform);

                        break;
                    }
                default:
                    {
                        var message = $"Unknown clip plane mode: {vpClipPlanes.Mode}";
                        BrowserApplication.Instance.Application.LogLine(message);
                        return null;
                    }
            }

            return clipPlanes;
        }

        /// <summary>
        /// Packs a plane as [nx, ny, nz, d]; a null plane becomes a null entry, so a Select over a
        /// list keeps its length.
        /// </summary>
        private static double[] ConvertClipPlane(LcLPlane3f clipPlane)
        {
            if (clipPlane == null)
            {
                return null;
            }
            var n = clipPlane.GetNormal();
            var d = clipPlane.GetDistance();
            return new double[] { n.X, n.Y, n.Z, d };
        }

        /// <summary>
        /// Expects at least four elements, read as normal x, y, z and distance.
        /// </summary>
        private static LcLPlane3f ConvertClipPlane(double[] clipPlane)
        {
            if (clipPlane == null)
            {
                return null;
            }
            var n = new UnitVector3D(clipPlane[0], clipPlane[1], clipPlane[2]);
            var d = clipPlane[3];
            return new LcLPlane3f(n, d);
        }

        /// <summary>
        /// Negates only the normal and keeps the distance, so [0, 0, 1, 5] becomes [0, 0, -1, 5];
        /// applying it twice gives the original values back.
        /// </summary>
        private static double[] InvertClipPlaneNormal(double[] clipPlane)
        {
            if (clipPlane == null)
            {
                return null;
            }
            var n = new Vector3D(clipPlane[0], clipPlane[1], clipPlane[2]);
            n = n.Negate();
            return new double[] { n[0],n[1], n[2], clipPlane[3] };
        }

        /// <summary>
        /// Rebuilds the plane, transforms it in place and reads back the new normal and distance;
        /// null stays null.
        /// </summary>
        private static double[] TransformClipPlane(double[] clipPlane, Transform3D transform)
        {
            if (clipPlane == null)
            {
                return null;
            }
            var n = new UnitVector3D(clipPlane[0], clipPlane[1], clipPlane[2]);
            var d = clipPlane[3];
            LcLPlane3f cp = new LcLPlane3f(n, d);
            cp.Transform(transform);
            n = cp.GetNormal();
            d = cp.GetDistance();
            return new double[] { n[0], n[1], n[2], d };
        }
    }
}
