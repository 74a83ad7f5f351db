/*
 * Event data holding a list of shingle scan results. The field keeps the caller's list reference.
 */
using System;
using System.Collections.Generic;

namespace Fenvinia.Objects
{
  public class DuplicateFoundEventArgs : EventArgs
  {
    public readonly List<ShingleScanResult> ResultShinglesCollection;

    public DuplicateFoundEventArgs(List<ShingleScanResult> ResultShinglesCollection)
    {
      this.ResultShinglesCollection = ResultShinglesCollection;
    }

  }
}
