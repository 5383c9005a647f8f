using System.Numerics;

namespace Autodesk.Otg.Client.Entities.Stream
{
    public struct OtgFragment
    {
        /// <summary>
        /// The ID of the mesh that this fragment is referring to.
        /// </summary>
        public uint MeshId;

        /// <summary>
        /// The ID of the material that this fragment is referring to.
        /// </summary>
        public uint MaterialId;

        /// <summary>
        /// The ID of the element in the revit database that this fragment shows.
        /// </summary>
        public uint DatabaseId;

        /// <summary>
        /// The fragment flags.
        /// </summary>
        public OtgFragmentOptions Flags;

        /// <summary>
        /// The fragments location in a z-up, X-fwd,right-handed coordinate frame.
        /// </summary>
        public Vector3 Location;

        /// <summary>
        /// The fragments rotation in a z-up, X-fwd,right-handed coordinate frame.
        /// </summary>
        public Quaternion Rotation;

        /// <summary>
        /// The fragments scale in a z-up, X-fwd,right-handed coordinate frame.
        /// </summary>
        public Vector3 Scale;

        /// <summary>
        /// The transformation matrix for this fragment defined relative to the scene origin.
        /// </summary>
        public Matrix4x4 FragmentTransform => Matrix4x4.CreateScale(Scale)
            * Matrix4x4.CreateFromQuaternion(Rotation)
            * Matrix4x4.CreateTranslation(Location);
    }
}
