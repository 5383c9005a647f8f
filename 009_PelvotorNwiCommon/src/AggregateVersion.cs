/*
 * Records one numbered version of an aggregate, with its model set and the identifiers of its
 * models.
 */
using System;
using System.Collections.Generic;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class AggregateVersion
    {
        public int Version { get; set; }

        public Guid AggregateId { get; set; }

        public Guid ModelSetId { get; set; }

        public List<ModelIdentifier> ModelIds { get; set; }
    }
}
