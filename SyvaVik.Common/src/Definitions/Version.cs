/*
 * Holds a three-part version number, major, middle and minor, and exposes it read-only through
 * IVersion. Outside code can set the parts only through the constructor.
 */
using System;
using SyvaVik.Common.Interfaces;

namespace SyvaVik.Common.Definitions
{
    public class Version : IVersion
    {
        /// <summary>
        /// Protected, so subclasses can change the parts; public callers can only read them through
        /// the getters.
        /// </summary>
        protected int _major;
        protected int _middle;
        protected int _minor;

        /// <summary>
        /// No range check is made; negative or any other int values are stored as given.
        /// </summary>
        public Version(int major, int middle, int minor)
        {
            _major = major;
            _middle = middle;
            _minor = minor;
        }

        public int Major
        {
            get
            {
                return this._major;
            }
        }

        public int Middle
        {
            get
            {
                return this._middle;
            }
        }

        public int Minor
        {
            get
            {
                return this._minor;
            }
        }
    }
}
