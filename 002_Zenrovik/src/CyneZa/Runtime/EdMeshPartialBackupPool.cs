/*
 * Stores copies of selected mesh elements in two parallel arrays, headers and values, indexed by
 * slot, with a dictionary from element ID to slot. SetCapacity sizes the arrays, Add fills slots
 * in order, and Get or GetValueID find a slot by element ID. Unity serializes the arrays and the
 * pool but not the dictionary, so after loading UpdateIDHash must rebuild it; the deserialization
 * callbacks do nothing.
 */
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    // Partial mesh cloning for easier backups. 
    [Serializable]
    public class EdMeshPartialBackupPool<T> : IExtraPoolBackup, ISerializationCallbackReceiver
        where T : struct
    {
        // Dictionary does not support unity's serialization system, so we need to create a 2-size array. 
        [SerializeField]
        public T[] BackupDatas = null;

        [SerializeField]
        public EdElemHeader[] BackupHeaders = null;

        [SerializeField]
        public EdElemPool BackupPool = null;
        
        public Dictionary<int, int> BackupDataIndices = new Dictionary<int, int>();

        public EdMeshPartialBackupPool()
        { }

        public EdMeshPartialBackupPool(EdElemPool backupPool)
        {
            this.BackupPool = backupPool;
        }

        public void Clear()
        {
            this.BackupDataIndices.Clear();
            this.BackupDatas = null;
            this.BackupHeaders = null;
        }

        public void SetCapacity(int capacity)
        {
            // Replaces both arrays, dropping any stored entries, but leaves the ID dictionary as
            // it was.
            this.BackupHeaders = new EdElemHeader[capacity];
            this.BackupDatas = new T[capacity];
        }

        /// <summary>Add Backup Data with Header.</summary>
        /// <returns>Added Backup Index(Not equal ElementID)</returns>
        public int Add(EdElemHeader header, T backupData)
        {
            // The next slot is the number of IDs already mapped, so slots fill 0, 1, 2 in call
            // order. Dictionary.Add throws on an ID already present, and the arrays must have room
            // from SetCapacity.
            var dataIndex = this.BackupDataIndices.Count;

            this.BackupDataIndices.Add(header.id, dataIndex);
            this.BackupHeaders[dataIndex] = header;
            this.BackupDatas[dataIndex] = backupData;
            return dataIndex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T Get(int elementID)
        {
            var valueID = GetValueID(elementID);
            if (valueID != -1)
            {
                return this.BackupDatas[valueID];
            }
            else
            {
                // An unknown ID returns default(T), which looks the same as a stored default
                // value. GetValueID's -1 tells the two cases apart.
                return default(T);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetValueID(int elementID)
        {
            if (this.BackupDataIndices.TryGetValue(elementID, out int valueIndex))
            {
                return valueIndex;
            }
            else
            {
                return -1;
            }
        }

        public void UpdateIDHash()
        {
            if (this.BackupHeaders != null)
            {
                this.BackupDataIndices.Clear();
                for (int i = 0; i < this.BackupHeaders.Length; i++)
                {
                    // Maps each header's id to its slot across every array slot, not only the
                    // slots filled by Add.
                    this.BackupDataIndices.Add(this.BackupHeaders[i].id, i);
                }
            }
        }

        public void Backup(EdMesh edMesh, EdExtraPool extraPool, int id)
        { }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        { }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        { }

        void IExtraPoolBackup.SetPool(EdElemPool backupPool)
        {
            this.BackupPool = backupPool;
        }

        EdElemPool IExtraPoolBackup.GetPool()
        {
            return this.BackupPool;
        }
    }
}
