/*
 * Generic undo support for commands that edit a per-element extra pool T holding U structs.
 * BackupExtraPoolData records, for each key in KeyIDs, whether an entry exists and, if so, its
 * header and data. UndoExtraPoolData writes saved entries back and deletes entries created since.
 * The three backup arrays are parallel and indexed like KeyIDs.
 */
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public abstract class ExtraPoolCommand<T, U> : UMXModelerCommandBase
        where T : EdExtraPool, IExtraPool<U>
        where U : struct
    {
        [SerializeField]
        public U[] BackupDatas;
        [SerializeField]
        public EdElemHeader[] BackupHeaders;
        [SerializeField]
        public bool[] BackupEnabled;

        protected abstract int[] KeyIDs
        {
            get;
        }


        protected T GetPool()
        {
            return GetEdMesh().GetExtraPool<T>(true);
        }

        protected void BackupExtraPoolData()
        {
            // Backs up only once: when BackupDatas is already set, later calls keep the first
            // snapshot, so undo always returns to the state before the first run.
            if (BackupDatas == null)
            {
                T pool = GetPool();
                BackupDatas = new U[KeyIDs.Length];
                BackupHeaders = new EdElemHeader[KeyIDs.Length];
                BackupEnabled = new bool[KeyIDs.Length];

                for (int i = 0; i < BackupDatas.Length; i++)
                {
                    int extraID = pool.GetExtraID(KeyIDs[i]);
                    // -1 means the key had no entry; only the enabled flag is kept, and the header
                    // and data slots stay default.
                    if (extraID != -1)
                    {
                        BackupEnabled[i] = true;
                        BackupHeaders[i] = pool.GetElemHeaderRef(extraID);
                        BackupDatas[i] = pool.Get(extraID);
                    }
                    else
                    {
                        BackupEnabled[i] = false;
                    }

                }

            }
        }

        protected void UndoExtraPoolData()
        {
            if (BackupDatas != null)
            {             
                T pool = GetPool();
                for (int i = 0; i < BackupDatas.Length; i++)
                {
                    if (BackupEnabled[i])
                    {
                        // Restores the entry from its saved header and data.
                        pool.UpdateElement(BackupHeaders[i], BackupDatas[i]);
                    }
                    else
                    {
                        // The key had no entry at backup time, so any entry made since is deleted.
                        // For example, if edge 4 had none and the command created one, undo kills
                        // it.
                        int extraID = pool.GetExtraID(KeyIDs[i]);
                        if (extraID != -1)
                            pool.KillExtraID(extraID);
                    }

                }
            }
        }
    }
}
