using System;
using System.Runtime.InteropServices;

namespace ExcelBandage
{
    /// <summary>
    /// Releases the COM objects that the add-in gets from Excel; a managed object needs no release.
    /// </summary>
    public abstract class ExcelBandageBase
    {
        /// <summary>
        /// Resolve and Unwrap return the object they are given.
        /// </summary>
        public static object Resolve(object o)
        {
            return o;
        }

        public static object Unwrap(object o)
        {
            return o;
        }

        /// <summary>
        /// Null and managed objects are ignored. With final set, every reference count is dropped
        /// at once instead of one. Any exception is swallowed, so callers cannot tell whether the
        /// release happened.
        /// </summary>
        public static void Release(object o, bool final = false)
        {
            try
            {
                if (o != null && Marshal.IsComObject(o))
                {
                    if (final)
                        Marshal.FinalReleaseComObject(o);
                    else
                        Marshal.ReleaseComObject(o);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public static class ExcelBandageExtensions
    {
        /// <summary>
        /// Lets any object call .Release() with the same rules.
        /// </summary>
        public static void Release(this object o, bool final = false)
        {
            ExcelBandageBase.Release(o, final);
        }
    }
}
