/*
 * Tracks whether an object has changed since it was last marked clean. Derived classes send
 * property writes through the protected sv* setters. Each setter stores the new value and raises
 * the dirty flag only when the value differs from the old one, and its return value says whether
 * anything changed. The flag stays set until SetIsClean is called.
 */
namespace valleNia
{
    using ILVSLib;
    using ILStandardLIB;

    public class BaseObject
    {
        #region Properties *********************************************
        public virtual bool IsDirty { get { return m_IsDirty; } }
        #endregion

        #region Class Members ******************************************
        /// <summary>
        /// Starts false, so a new object counts as clean until a setter changes a value or
        /// SetIsDirty is called.
        /// </summary>
        private bool m_IsDirty = false;

        public BaseObject()
        {
        }

        #region Class Methods ======================================
        public virtual void SetIsClean()
        {
            m_IsDirty = false;
        }
        public virtual void SetIsDirty()
        {
            m_IsDirty = true;
        }
        protected bool svStr ( ref string oldVal, string newVal )
        {
            // Null-aware comparison: two nulls are equal, a null against a string counts as a
            // change, and non-null strings are compared case-sensitively by string.Compare.
            if ( oldVal != null ? string.Compare ( oldVal, newVal ) != 0 : newVal != null )
            {
                SetIsDirty ( );
                oldVal = newVal;
                return true;
            }
            else
                return false;
        }
        protected bool svInt ( ref int oldVal, int newVal )
        {
            if ( oldVal != newVal )
            {
                SetIsDirty ( );
                oldVal = newVal;
                return true;
            }
            else
                return false;
        }
        protected bool svDouble ( ref double oldVal, double newVal )
        {
            // The values count as equal when ilLIB.IsZero reports their difference as zero, so
            // differences it treats as zero leave both the field and the flag unchanged.
            if ( !ilLIB.IsZero ( oldVal - newVal ) )
            {
                SetIsDirty ( );
                oldVal = newVal;
                return true;
            }
            else
                return false;
        }
        protected bool svByteArr ( ref byte [] oldVal, byte [] newVal )
        {
            // Arrays are compared by content, not by reference; two nulls are equal and null
            // against non-null is a change. The new array reference itself is stored.
            if ( oldVal != null ? ( newVal == null || !System.Linq.Enumerable.SequenceEqual ( oldVal, newVal ) ) : newVal != null )
            {
                SetIsDirty ( );
                oldVal = newVal;
                return true;
            }
            else
                return false;
        }
        protected bool svGuid ( ref System.Guid oldVal, System.Guid newVal )
        {
            if ( oldVal != newVal )
            {
                SetIsDirty ( );
                oldVal = newVal;
                return true;
            }
            else
                return false;
        }
        protected bool svObject ( ref object oldVal, object newVal )
        {
            // No comparison is made here, so every call marks the object dirty and returns true.
            SetIsDirty ( );
            oldVal = newVal;
            return true;
        }
        #endregion
        #endregion
    }
}
