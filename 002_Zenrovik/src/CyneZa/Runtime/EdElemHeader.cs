using System;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public struct EdElemHeader
    {
        public int id;
        public bool alive; //True:using or false:dead
        public int deadElemStackIndex; //Stack index in deadElemIDs

        public override string ToString()
        {
            return $"[{id} : {alive}, {deadElemStackIndex}]";
        }
    }
}
