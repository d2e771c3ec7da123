using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace NahimicAPILib
{
    [ComImport, TypeIdentifier,
    Guid("411E8B80-F37B-4D72-B316-3782A8B4251E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INahimicNotifierClient
    {

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnProfileChanged([In, MarshalAs(UnmanagedType.BStr)] string sName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnGlobalFxChanged([In] bool bFxState);

    }
}
