/*
 * Carries one connection flag fixed by the constructor and exposed read-only; it does not derive
 * from EventArgs.
 */
namespace SyvaVik.Common.Definitions
{
    public class ConnectionStateChangedEventArgs
    {
        private readonly bool _connected;

        public bool Connected
        {
            get { return _connected; }
        }

        public ConnectionStateChangedEventArgs(bool connected)
        {
            this._connected = connected;
        }
    }
}
