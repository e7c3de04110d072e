/*
 * Stores pose transforms for numbered slots in two parallel serialized lists. Slot i in `slot`
 * owns entries 3i, 3i+1 and 3i+2 of `transform`, holding translate, rotation and scale. For
 * example, with slots [5, 9], slot 9's rotation is transform[4]. Set overwrites those three
 * entries in place or appends a new slot. Clear removes a slot and its triple and returns how many
 * slots remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class PoseBoneExtraData : IRiggingBoneExtraData
    {

        [SerializeField]
        public List<int> slot = new List<int>();

        [SerializeField]
        public List<Vector3> transform = new List<Vector3>();

		public void Init()
		{
			slot.Clear();
			transform.Clear();
		}

		private int FindSlot( int slot )
		{
			return this.slot.IndexOf(slot);
		}
		
		public bool IsEmpty( int slot )
		{
			if( FindSlot(slot) != -1 )
				return false;
			else
				return true;
		}

		public void Get(int slot, out Vector3 translate,out Vector3 rotation,out Vector3 scale)
		{
			var SlotIndex = FindSlot(slot);

            // The triple position comes from the slot's index in `slot`, not from the slot number
            // itself.
            translate = transform[SlotIndex * 3];
            rotation = transform[SlotIndex * 3 + 1];
            scale = transform[SlotIndex * 3 + 2];
		}

		public void Set(int slot, Vector3 translate,Vector3 rotation,Vector3 scale)
		{
			var iSlot = FindSlot(slot);
			if (iSlot != -1)
			{
				transform[iSlot *3] = translate;
				transform[iSlot *3 + 1] = rotation;
				transform[iSlot *3 + 2] = scale;
			}
			else
			{
				this.slot.Add(slot);
				transform.Add(translate);
				transform.Add(rotation);
				transform.Add(scale);
			}
		}

		public int Clear(int slot)
		{
			var iSlot = FindSlot(slot);
			if (iSlot != -1)
			{
				this.slot.RemoveAt(iSlot);
				// The same index is removed three times because each RemoveAt shifts the following
				// entries down by one.
				transform.RemoveAt(iSlot * 3);
				transform.RemoveAt(iSlot * 3);
				transform.RemoveAt(iSlot * 3);
			}
			return this.slot.Count;
		}
		internal PoseBoneExtraData Clone()
		{
			var clone = new PoseBoneExtraData();
			clone.slot = new List<int>(slot);
			clone.transform = new List<Vector3>(transform);

			return clone;
		}
    }
}
