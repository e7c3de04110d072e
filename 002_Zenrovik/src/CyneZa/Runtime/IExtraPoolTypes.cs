/*
 * Contracts for extra element pools: backing a pool up, naming its primary pool and element types,
 * and reading or updating struct elements by ID.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    public interface IExtraPoolBackup
    {
        void Clear();
        void SetPool(EdElemPool backupPool);
        EdElemPool GetPool();
    }

    public interface IExtraPoolType
    {
        Type GetPrimaryElemPoolType();
        Type GetElemType();
    }

    public interface IExtraPool<T> where T : struct
    {
        T Get(int id);
        void UpdateElement(EdElemHeader header, T data);
    }
}
