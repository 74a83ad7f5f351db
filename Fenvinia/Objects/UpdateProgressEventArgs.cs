/*
 * Event data holding a progress percentage from 0 to 100.
 */
using System;

namespace Fenvinia.Objects
{
  public class UpdateProgressEventArgs : EventArgs
  {
    public readonly int progress;

    public UpdateProgressEventArgs(int progress)
    {
      this.progress = progress;
    }
  }
}
