/*
 * Event data a processor raises when it finishes, carrying its collected results. The list is null
 * when nothing matched.
 */
using System;
using System.Collections.Generic;

namespace Fenvinia.Objects
{
  public class SearchFinishEventArgs : EventArgs
  {
    public readonly List<ShingleScanResult> ResultShinglesCollection;

    public SearchFinishEventArgs(List<ShingleScanResult> ResultShinglesCollection)
    {
      this.ResultShinglesCollection = ResultShinglesCollection;
    }
  }
}
