/*
 * Sets the WPF wait cursor as an override for the lifetime of a using block and restores the prior
 * override, possibly null, on Dispose.
 */
using System.Windows.Input;

namespace Infrastructure.DialogServices
{
    public class WaitCursorWpf : System.IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursorWpf()
        {
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        public virtual void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}
