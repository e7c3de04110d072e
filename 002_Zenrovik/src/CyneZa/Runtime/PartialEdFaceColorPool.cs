/*
 * A serializable pool part that holds a list of face colors.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable()]
    public class PartialEdFaceColorPool : PartialPool {
        public List<EdFaceColor> faceColors = new List<EdFaceColor>();
    }
}
