/*
 * Pairs a view name with the model identifiers that define the view.
 */
using System;
using System.Collections.Generic;

namespace Pelvotor.Nwi.Common
{
    [Serializable]
    public class ModelSetViewData
    {
        public string Name { get; set; }

        public List<ModelIdentifier> Definition { get; set; }
    }
}
