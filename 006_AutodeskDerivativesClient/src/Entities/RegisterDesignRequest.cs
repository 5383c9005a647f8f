/*
 * Groups what one registration call carries: the JSON body, an AcmSession and four optional flags.
 * No member has JSON attributes. The nullable flags let a caller tell an unset option (null) apart
 * from an explicit false or a chosen storage type.
 */
using Autodesk.Http;
using Autodesk.Http.DevPortal;
using Newtonsoft.Json;
using System;
using System.Net.Http.Headers;

namespace Autodesk.Derivatives.Client.Entities
{
    /// <summary>
    /// Object used to hold the Json properties that are directly placed into the RegisterDesign request body. This is distinctly
    /// different than <see cref="RegisterDesignBody"/>.
    /// </summary>
    public class
    RegisterDesignRequest
    {
        /// <summary>
        /// Force re-registration: overwrites existing register key and remove existing derivative files as part of the register job
        /// (default: false)
        /// </summary>
        public bool? Force { get; set; }

        /// <summary>
        /// same as "force", but also force re-registration on downstream child resources if any
        /// </summary>
        public bool? ForceAll { get; set; }

        /// <summary>
        /// Renders preview thumbnails immediately using preview processing channel.
        ///(providing this parameter is synchronous to calling user then we have an upgrade impact as we moved
        ///from synchronous thumbnail generation to asynchronous thumbnail generation)
        /// </summary>
        public bool? Preview { get; set; }

        /// <summary>
        /// Global sets AcmNamespace for the derivative data if acmNamespace is not specified. (default: oss)
        /// valid options are: oss, override, sdt
        /// </summary>
        public StorageType? Storage { get; set; }

        /// <summary>
        /// The part serialized as JSON; RegisterDesignBody decides which of its members are left
        /// out when null.
        /// </summary>
        public RegisterDesignBody Body { get; set; }

        /// <summary>
        /// Session data kept outside the body, so it is never part of the body's JSON.
        /// </summary>
        public AcmSession AcmSession { get; set; }
    }
}
