/*
 * Event data with one read-only flag, Backup, fixed at construction.
 */
using System;

namespace Zenrovik.CyneZa.Runtime {
  public class UMXCommandReleasedEventArgs : EventArgs
  {
    public UMXCommandReleasedEventArgs(bool backup)
    {
      Backup = backup;
    }

    public bool Backup { get; }
  }
}
