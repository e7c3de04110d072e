using System;
using UnityEngine;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public class BrushData
    {
        /// <summary>
        /// 화면상 픽셀 기준과 미터기준을 선택해서 사용합니다. 
        /// </summary>
        public enum BrushSizeType
        {
            Pixel,

            Distance,
            DistanceCentimeter,

        }

        [Min(3)]
        public BrushSizeType sizeType;

        //////////////////////////////////////////////////////////////////////////
        // Distance

        /// <summary>
        /// 두 위치 사이의 화면상 픽셀 거리 계산
        /// </summary>
        /// <param name="pos0"></param>
        /// <param name="pos1"></param>
        /// <returns></returns>
        public static float DistanceOnPixel(Vector3 pos0, Vector3 pos1)
        {
            return DistanceOnPixel(Camera.current, pos0, pos1);
        }

        private static float DistanceOnPixel(Camera camera, Vector3 pos0, Vector3 pos1)
        {
            if (camera == null)
                return 0;

            Matrix4x4 from = CyneZaEditableMeshEvents.ActiveCurrent == null ? Matrix4x4.identity : CyneZaEditableMeshEvents.ActiveCurrent.transform.localToWorldMatrix;
            Vector3 screenPos0 = camera.WorldToScreenPoint(from.MultiplyPoint(pos0));
            Vector3 screenPos1 = camera.WorldToScreenPoint(from.MultiplyPoint(pos1));
            screenPos0.z = screenPos1.z = 0;
            return Vector3.Distance(screenPos0, screenPos1);
        }
        public float brushRadiusDistance = 1f;

        public int brushRadiusPixel = 100;

        /// <summary>
        /// Brush 의 영향을 계산할 때 현재 브러시 위치에서 영향을 받는 정도
        /// </summary>
        [Range(0, 1)]
        public float brushStrength = 1;

        /// <summary>
        /// 영향도 설정 ,0~1 구간에서 영향도에 영향을 받는 0~brushSize 구간
        /// 예) 브러시 반경이 100 이면 브러시 위치에서 50만큼 떨어진 곳은 0.5 의 영향도에 fallOf 가 적용됨
        /// </summary>
        public AnimationCurve fallOff = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0), new Keyframe(1, 1) });



        /// <summary>
        /// 최종 브러시 반경 계산
        /// </summary>
        /// <param name="matrix">Handle 행렬</param>
        /// <param name="pickCenterPos">브러시 위치</param>
        /// <returns></returns>
        public float GetBrushSize(Matrix4x4 matrix, Vector3 pickCenterPos)
        {

            switch (sizeType)
            {
                case BrushSizeType.Distance:
                    return brushRadiusDistance;
                case BrushSizeType.DistanceCentimeter:
                    return brushRadiusDistance / 100;
                case BrushSizeType.Pixel:
                    return IHandles.GetHandleSize(matrix, pickCenterPos, brushRadiusPixel);
            }
            return brushRadiusDistance;

        }
        /// <summary>
        /// sizeType 설정에 따른 Pixel 반경 계산
        /// </summary>
        /// <param name="camera">카메라</param>
        /// <param name="pickCenterPos">브러시 위치</param>
        public float GetBrushPixelSize(Camera camera, Vector3 pickCenterPos)
        {
            Camera sceneCamera = camera;

            switch (sizeType)
            {
                case BrushSizeType.Distance:
                    return DistanceOnPixel(sceneCamera, pickCenterPos, pickCenterPos + sceneCamera.transform.right * brushRadiusDistance);
                case BrushSizeType.DistanceCentimeter:
                    return DistanceOnPixel(sceneCamera, pickCenterPos, pickCenterPos + sceneCamera.transform.right * brushRadiusDistance / 100f);
                case BrushSizeType.Pixel:
                    return brushRadiusPixel;
            }



            return brushRadiusDistance;
        }

        public BrushSizeType SizeType
        {
            get => sizeType;
            set => sizeType = value;
        }

        public float BrushRadiusDistance
        {
            get => brushRadiusDistance;
            set => brushRadiusDistance = System.Math.Max(0, value);
        }
        public int BrushRadiusPixel
        {
            get => brushRadiusPixel;
            set => brushRadiusPixel = System.Math.Max(0, value);
        }

        [ValidationRange(0f,1f)]
        public float BrushStrength { get => brushStrength; set => brushStrength = value; }
        public AnimationCurve FallOff { get => fallOff; set => fallOff = value; }
    }

}
