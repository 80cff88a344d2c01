namespace PeldaDex.Common.Storage { 
using System;

  /// <summary>
  /// An exception to be thrown when a IPersistentTable.SetRecords() is called but the shard being overwritten has
  /// been updated since a corresponding GetRecords() call.
  /// </summary>
  public class InconsistentPersistenceException : Exception {
  }
}
