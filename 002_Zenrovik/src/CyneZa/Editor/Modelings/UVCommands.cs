/*
 * RemoveUVParamCommand deletes the UV parameter entry of each listed face that has one, then calls
 * UpdateHint. Boolean2DLoops and Boolean2DLoop only hold data. A loop on a face is a list of
 * vertex IDs with 2D positions stored as Vector2Long, plus a flag marking it as a hole loop.
 */
using System;
using System.Collections.Generic;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    [Serializable]
    public class RemoveUVParamCommand : UVParamCommand
    {
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var pool = GetPool();
            for (int i = 0; i < FaceIDs.Length; i++)
            {
                int id = pool.GetExtraID(FaceIDs[i]);
                // Faces without an entry are skipped.
                if (id != -1)
                {
                    pool.KillExtraID(id);
                }
            }

           
            UpdateHint();
        }
    }
    public class Boolean2DLoops
    {
        public List<Boolean2DLoop> Loops;
        public bool IsHoleLoop;
        public int faceID;
        /// <summary>
        /// Starts with an empty Loops list that callers fill.
        /// </summary>
        public Boolean2DLoops(int faceID,bool isHoleLoop)
        {
            Loops = new List<Boolean2DLoop>();
            this.faceID = faceID;
            IsHoleLoop = isHoleLoop;
        }


    }
    public class Boolean2DLoop
    {
        public int VertexID;
        public Vector2Long Pos2D;
    }
}
