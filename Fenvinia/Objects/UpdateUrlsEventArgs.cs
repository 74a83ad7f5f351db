/*
 * Event data carrying one result URL that a processor has found.
 */
using System;

namespace Fenvinia.Objects
{
  public class UpdateUrlsEventArgs : EventArgs
  {
    public readonly string url;

    public UpdateUrlsEventArgs(string url)
    {
      this.url = url;
    }
  }
}
