/*
 * Tells DocumentChecked handlers whether the check ended in an error.
 */
using System;

namespace Fenvinia.Entities
{
    public class CheckFinishedEventArgs : EventArgs
    {
        public readonly bool IsWithErrors;

        public CheckFinishedEventArgs(bool IsWithErrors)
        {
            this.IsWithErrors = IsWithErrors;
        }
    }
}
