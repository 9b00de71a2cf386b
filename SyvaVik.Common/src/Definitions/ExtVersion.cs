/*
 * Stores a four-part version number given once to the constructor; the public properties are
 * read-only, while the protected fields let a derived class change the parts.
 */
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    public class ExtVersion : IExtVersion
    {
        protected int _major;
        protected int _minor;
        protected int _build;
        protected int _revision;

        /// <summary>
        /// No range checks are made, so negative or out-of-order parts are stored as given.
        /// </summary>
        public ExtVersion(int major, int minor, int build, int revision)
        {
            _major = major;
            _minor = minor;
            _build = build;
            _revision = revision;
        }

        public int Major
        {
            get
            {
                return _major;
            }
        }

        public int Minor
        {
            get
            {
                return _minor;
            }
        }

        public int Build
        {
            get
            {
                return _build;
            }
        }

        public int Revision
        {
            get
            {
                return _revision;
            }
        }        
    }
}
