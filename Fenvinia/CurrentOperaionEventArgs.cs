/*
 * Event data carrying one CurrentOperaton value, fixed when it is constructed.
 */
using Fenvinia.Enums;
using System;

namespace Fenvinia
{
  public class CurrentOperaionEventArgs : EventArgs
  {
    public readonly CurrentOperaton op;

    public CurrentOperaionEventArgs(CurrentOperaton operation)
    {
      op = operation;
    }
  }
}
