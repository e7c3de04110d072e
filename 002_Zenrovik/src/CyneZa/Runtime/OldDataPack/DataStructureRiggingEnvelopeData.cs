/*
 * A bone envelope as the old JSON data packs stored it (the field "riggingEnvelopes" of the rigging
 * data): the capsule between two points with outer and inner radii, the shape that
 * EnvelopeBoneExtraData keeps today.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.OldDataPack
{
    [Serializable]
    public class DataStructureRiggingEnvelopeData
    {
        public bool IsEnable;
        public Vector3 startPosition;
        public Vector3 endPosition;
        public float startRadius;
        public float endRadius;
        public float startInnerRadius;
        public float endInnerRadius;
    }
}
