/*
 * Serializable PartialPool subclass holding a list of EdCustomNormal entries, empty by default.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public class PartialEdFaceNormalPool : PartialPool
    {
        public List<EdCustomNormal> customNormal =new List<EdCustomNormal>();
    }
}
