/*
 * Holds the vertex, edge and face IDs to draw, plus soft vertex IDs with a separate list of
 * weights. The fields are not readonly so the serializer can store and restore them; callers fill
 * or clear the list contents rather than replacing the lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public class RenderableElemIDs
    {
        [SerializeField]
        public List<int> vertexIDs = new List<int>();
        [SerializeField]
        public List<int> edgeIDs = new List<int>();
        [SerializeField]
        public List<int> faceIDs = new List<int>();

        [SerializeField]
        public List<int> softVertexIDs = new List<int>();
        [SerializeField]
        public List<float> softVertexWeights = new List<float>();

        public RenderableElemIDs()
        {
        }

        public RenderableElemIDs(IEnumerable<int> inVertexIDs, IEnumerable<int> inEdgeIDs = null, IEnumerable<int> inFaceIDs = null, IEnumerable<int> inSoftVertexIDs = null, IEnumerable<float> inSoftVertexWeights = null)
        {
            Empty();

            // A null sequence leaves its list empty.
            if (inVertexIDs != null)
            {
                vertexIDs.AddRange(inVertexIDs);
            }

            if (inEdgeIDs != null)
            {
                edgeIDs.AddRange(inEdgeIDs);
            }

            if (inFaceIDs != null)
            {
                faceIDs.AddRange(inFaceIDs);
            }

            // Soft IDs and weights are copied independently. Each weight lines up with its ID only
            // when the caller passes sequences of the same order and length.
            if (inSoftVertexIDs != null)
            {
                softVertexIDs.AddRange(inSoftVertexIDs);
            }
            
            if(inSoftVertexWeights != null)
            {
                softVertexWeights.AddRange(inSoftVertexWeights);
            }


        }

        public void Empty()
        {
            // Clears the contents of all five lists but keeps the same instances, so references
            // held elsewhere see the empty lists.
            vertexIDs.Clear();
            edgeIDs.Clear();
            faceIDs.Clear();
            softVertexIDs.Clear();
            softVertexWeights.Clear();
        }
    }

}
