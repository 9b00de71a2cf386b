/*
 * Four-part version number that code outside the assembly can read but cannot create or change,
 * because the constructor is internal.
 */
namespace WelvoRo.DaqSys.Definitions
{
    public class SwVersion
    {
        internal SwVersion(int major, int minor, int build, int revision)
        {
            _major = major;
            _minor = minor;
            _build = build;
            _revision = revision;
        }

        public int Major => _major;

        public int Minor => _minor;

        public int Build => _build;

        public int Revision => _revision;

        #region ClassData

        /// <summary>
        /// private protected: only subclasses inside this assembly can write these.
        /// </summary>
        private protected int _build;

        private protected int _major;

        private protected int _minor;

        private protected int _revision;

        #endregion
    }
}
