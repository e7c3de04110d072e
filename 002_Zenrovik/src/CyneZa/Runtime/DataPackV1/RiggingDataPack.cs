/*
 * Packs a rig's bone data: world and local pose TRS per bone, bone names, per-bone extra data, the
 * root bone name, the skinned mesh renderer's root bone name and avatar data. Serialize sizes each
 * pack array from its source, or to zero when the source is null, then fills it element by
 * element. Deserialize allocates the rig's arrays from the pack's lengths and fills them back.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public struct RiggingDataPack
    {
        [Key(0)] public UMXTRSDataPack[] allBonesPoseTRS;
        [Key(1)] public PathDataPack[] allBonesPoseName;
        [Key(2)] public PathDataPack rootBoneName;
        [Key(3)] public RiggingExtraDataPack[] allRiggingExtraData;
        [Key(4)] public PathDataPack skinnedMeshRendererRootBoneName;
        [Key(5)] public RiggingAvatarDataPack riggingAvatarData;
        [Key(6)] public UMXTRSDataPack[] allBonesPoseLocalTRS;

        public void Serialize(RiggingData riggingData)
        {
            // A null source array becomes a zero-length pack array, so the loops below just skip
            // it.
            this.allBonesPoseTRS = new UMXTRSDataPack[riggingData.AllBonesPoseTRS?.Length ?? 0]; //массив значений
            this.allBonesPoseLocalTRS = new UMXTRSDataPack[riggingData.AllBonesPoseLocalTRS?.Length ?? 0];
            this.allBonesPoseName = new PathDataPack[riggingData.AllTransformNames.allBonesPoseName?.Length ?? 0]; //массив имен
            this.allRiggingExtraData = new RiggingExtraDataPack[riggingData.RiggingExtraDataCollection?.Length ?? 0];
            for (int i = 0; i < this.allBonesPoseTRS.Length; i++)
            {
                // Serialize is called on the array element itself, so the struct in the array is
                // filled in place rather than a copy.
                this.allBonesPoseTRS[i].Serialize(riggingData.AllBonesPoseTRS[i]); //массив значений
            }
            for (int i = 0; i < this.allBonesPoseLocalTRS.Length; i++)
            {
                this.allBonesPoseLocalTRS[i].Serialize(riggingData.AllBonesPoseLocalTRS[i]);
            }
            for (int i = 0; i < this.allBonesPoseName.Length; i++)
            {
                this.allBonesPoseName[i].Serialize(riggingData.AllTransformNames.allBonesPoseName[i]); //массив имен
            }
            for (int i = 0; i < this.allRiggingExtraData.Length; i++)
            {
                this.allRiggingExtraData[i].Serialize(riggingData.RiggingExtraDataCollection[i]);
            }
            this.rootBoneName.Serialize(riggingData.AllTransformNames.rootBoneName);

            this.skinnedMeshRendererRootBoneName.Serialize(riggingData.AllTransformNames.skinnedMeshRendererRootBoneName);
        }

        internal void Deserialize(RiggingData riggingData)
        {
            // The arrays are allocated before the loops, so each element can be passed by ref or
            // out and filled in place.
            riggingData.AllBonesPoseTRS = new UMXTRS[this.allBonesPoseTRS?.Length ?? 0];
            // The local TRS buffer is allocated by the rig itself rather than sized from the pack.
            riggingData.AllocAllBonesPoseLocalTRS();
            riggingData.AllTransformNames.allBonesPoseName = new PathData[this.allBonesPoseName?.Length ?? 0];
            riggingData.InitExtraData(this.allRiggingExtraData?.Length ?? 0);
            for (int i = 0; i < this.allBonesPoseTRS.Length; i++)
            {
                this.allBonesPoseTRS[i].Deserialize(ref riggingData.AllBonesPoseTRS[i]);
            }
            // Data without local TRS gets a buffer from AllocAllBonesPoseLocalTRS instead of
            // stored values. When local TRS data is present, each stored entry is copied into the
            // allocated buffer by index.
            if(this.allBonesPoseLocalTRS != null)
            {
                for (int i = 0; i < this.allBonesPoseLocalTRS.Length; i++)
                {
                    this.allBonesPoseLocalTRS[i].Deserialize(ref riggingData.AllBonesPoseLocalTRS[i]);
                }
            }
            else
            {
                riggingData.AllocAllBonesPoseLocalTRS();
            }
            for (int i = 0; i < this.allBonesPoseName.Length; i++)
            {
                this.allBonesPoseName[i].Deserialize(ref riggingData.AllTransformNames.allBonesPoseName[i]);
            }
            for (int i = 0; i < this.allRiggingExtraData.Length; i++)
            {
                this.allRiggingExtraData[i].Deserialize(out riggingData.RiggingExtraDataCollection[i]);
            }
            this.rootBoneName.Deserialize(ref riggingData.AllTransformNames.rootBoneName);
            // When no separate renderer root bone name was stored, the root bone name is used for
            // it too. For example, an empty stored name with root bone Hips gives Hips for both
            // names.
            if (this.skinnedMeshRendererRootBoneName.IsEmpty())
            {
                this.rootBoneName.Deserialize(ref riggingData.AllTransformNames.skinnedMeshRendererRootBoneName);
            }
            else
            {
                this.skinnedMeshRendererRootBoneName.Deserialize(ref riggingData.AllTransformNames.skinnedMeshRendererRootBoneName);
            }
        }
    }

}
