// Stand-in for the COM release calls on this machine (no COM here): the project's plain
// Marshal.ReleaseComObject calls bind to this class. A real COM object is handed on to
// System.Runtime.InteropServices.Marshal; a managed stand-in object has nothing to release.
namespace SelteTra
{
    static class Marshal
    {
        public static int ReleaseComObject(object o)
        {
            if (o != null && System.Runtime.InteropServices.Marshal.IsComObject(o))
                return System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
            return 0;
        }
    }
}
