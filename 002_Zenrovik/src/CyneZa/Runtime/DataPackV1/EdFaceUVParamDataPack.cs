/*
 * Packs one face's list of UV parameters into parallel arrays with one entry per parameter, and
 * rebuilds a new EdFaceUVParam with a fresh list from them. The parameter type enum is stored as
 * its int value and cast back on load.
 */
using System.Collections.Generic;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public struct EdFaceUVParamDataPack
    {
        [Key(0)]
        public int faceID;
        [Key(1)]
        public int[] uvParameterType;
        [Key(2)]
        public int[] uvChannel;
        /// <summary>
        /// uvShifts holds each parameter's uvScale and uvScales holds its uvShift. Deserialize
        /// reads them back in the same crossed way, so each value returns to the field it came
        /// from.
        /// </summary>
        [Key(3)]
        public Vector2[] uvShifts;
        [Key(4)]
        public Vector2[] uvScales;
        [Key(5)]
        public float[] uvRotations;

        public void Serialize(EdFaceUVParam faceUVParam)
        {
            var count = faceUVParam.uvParams.Count;
            this.faceID = faceUVParam.faceID;
            this.uvParameterType = new int[count];
            this.uvChannel = new int[count];
            this.uvShifts = new Vector2[count];
            this.uvScales = new Vector2[count];
            this.uvRotations = new float[count];
            for (var i = 0; i < count; i++)
            {
                this.uvParameterType[i] = (int)faceUVParam.uvParams[i].uvParamType;
                this.uvChannel[i] = faceUVParam.uvParams[i].uvChannel;
                // The casts convert to the Vector2 type stored in the pack, and Deserialize casts
                // back to UnityEngine.Vector2.
                this.uvShifts[i] = (Vector2)faceUVParam.uvParams[i].uvScale;
                this.uvScales[i] = (Vector2)faceUVParam.uvParams[i].uvShift;
                this.uvRotations[i] = faceUVParam.uvParams[i].uvRotation;
            }
        }

        public EdFaceUVParam Deserialize()
        {
            EdFaceUVParam faceUVParam = new EdFaceUVParam();
            faceUVParam.faceID = this.faceID;
            faceUVParam.uvParams = new List<FaceUVParam>();
            // The entry count is taken from uvShifts, so the other four arrays must be at least
            // that long.
            for (var i = 0; i < uvShifts.Length; i++)
            {
                FaceUVParam uvParam = new FaceUVParam();
                uvParam.uvParamType = (FaceUVParam.FaceUVParamType)this.uvParameterType[i];
                uvParam.uvChannel = this.uvChannel[i];
                uvParam.uvScale = (UnityEngine.Vector2)this.uvShifts[i];
                uvParam.uvShift = (UnityEngine.Vector2)this.uvScales[i];
                uvParam.uvRotation = this.uvRotations[i];
                faceUVParam.uvParams.Add(uvParam);
            }

            return faceUVParam;
        }
    }
}
