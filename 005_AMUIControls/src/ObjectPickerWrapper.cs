/*
 * Wraps the Windows directory object picker COM dialog so callers can pick computers or users and
 * get the choices back as ADObject values. ShowObjectPicker creates and initializes the picker
 * once, through Initialize, which marshals one scope description into unmanaged memory. It then
 * shows the dialog and hands the returned data object to ProcessSelections. ProcessSelections
 * reads the selection list from a locked global memory block and copies each entry's strings into
 * an ADObject array. PInvoke supplies the kernel32 and ole32 calls that lock, unlock and release
 * that memory.
 */
namespace AM.UI.Controls
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using CSI.Core;

    /// <summary>
    /// Value type holding the strings copied from one picker selection.
    /// </summary>
    public struct ADObject
    {
        private string className;
        private string name;
        private string upn; 
        private string adsPath;

        /// <summary>
        /// Always in lower case
        /// </summary>
        public string ClassName
        {
            set { className = value; }
            get { return className; }
        }
        public string Name
        {
            set { name = value; }
            get { return name; }
        }
        public string UPN
        {
            set { upn = value; }
            get { return upn; }
        }
        public string ADsPath
        {
            set { adsPath = value; }
            get { return adsPath; }
        }
    }

    public class ObjectPickerWrapper : IDisposable
    {
        /// <summary>
        /// Created on the first ShowObjectPicker call and reused afterward, so the scope chosen at
        /// that first call stays in effect.
        /// </summary>
        IDsObjectPicker ipicker = null;
        /// <summary>
        /// Unmanaged copy of the scope description given to the picker. Initialize sets it; it is
        /// released after the dialog returns and reset to zero so it is freed only once.
        /// </summary>
        IntPtr refScopeInitInfo = IntPtr.Zero;
        bool disposed = false;

        /// <summary>
        /// Uses the computers scope when the picker is first created. Errors are logged, not
        /// thrown, so a failed or cancelled dialog returns null.
        /// </summary>
        public ADObject[] ShowObjectPicker(IntPtr parentHandle)
        {
            ADObject[] objPath = null;

            try
            {
                IDataObject dataObject = null;
                if (null == ipicker)
                    ipicker = Initialize(ObjectScope.Computers);

                ipicker.InvokeDialog(parentHandle, out dataObject);

                // get object info
                objPath = ProcessSelections(dataObject);

                if (IntPtr.Zero != refScopeInitInfo)
                {
                    Marshal.FreeHGlobal(refScopeInitInfo);
                    refScopeInitInfo = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                CSI.Core.Log.Error(ex);
            }

            return objPath;
        }

        /// <summary>
        /// Same flow with a caller-chosen scope, which only matters if no picker exists yet. Before
        /// freeing the memory, it also runs DestroyStructure on the marshaled scope.
        /// </summary>
        public ADObject[] ShowObjectPicker(IntPtr parentHandle, ObjectScope ObjScope)
        {
            ADObject[] objPath = null;

            try
            {
                IDataObject dataObject = null;
                if (null == ipicker)
                    ipicker = Initialize(ObjScope);

                ipicker.InvokeDialog(parentHandle, out dataObject);

                // get object info
                objPath = ProcessSelections(dataObject);

                if (IntPtr.Zero != refScopeInitInfo)
                {
                    Marshal.DestroyStructure(refScopeInitInfo, typeof(DSOP_SCOPE_INIT_INFO));
                    Marshal.FreeHGlobal(refScopeInitInfo);
                    refScopeInitInfo = IntPtr.Zero;
                }

            }
            catch (Exception ex)
            {
                CSI.Core.Log.Error(ex);
            }
            return objPath;
        }

        /// <summary>
        /// Fills a one-element scope array for the requested scope and copies it into freshly
        /// allocated unmanaged memory. It then points the init structure at that memory with a
        /// scope count of 1 to match.
        /// </summary>
        private IDsObjectPicker Initialize(ObjectScope ObjScope)
        {
            using (CSI.Core.ScopeLogger logger =
                new CSI.Core.ScopeLogger("Initialize DsObjectPicker"))
            {
                DSObjectPicker picker = new DSObjectPicker();
                IDsObjectPicker ipicker = (IDsObjectPicker)picker;

                DSOP_SCOPE_INIT_INFO[] scopes = new DSOP_SCOPE_INIT_INFO[1];
                switch (ObjScope)
                {
                    case ObjectScope.Computers:
                        // cbSize must equal the marshaled structure size for the picker to accept
                        // the structure.
                        scopes[0].cbSize = (uint)Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
                        // Convert.ToInt32 with base 16 parses the hex text into a signed int, and
                        // the cast to uint keeps the bit pattern. So text with the top bit set,
                        // such as the downlevel filter below, arrives unchanged.
                        scopes[0].flType = (uint)Convert.ToInt32("3FE", 16);
                        scopes[0].flScope = (uint)Convert.ToInt32("101", 16);
                        scopes[0].FilterFlags.Uplevel.flBothModes = (uint)Convert.ToInt32("801", 16);
                        scopes[0].FilterFlags.flDownlevel = (uint)Convert.ToInt32("80000008", 16);
                        scopes[0].pwzADsPath = null;
                        scopes[0].pwzDcName = null;
                        scopes[0].hr = 0;
                        break;
                    case ObjectScope.Users:
                        scopes[0].cbSize = (uint)Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
                        scopes[0].flType = (uint)Convert.ToInt32("3FE", 16);
                        scopes[0].flScope = (uint)Convert.ToInt32("41", 16);
                        scopes[0].FilterFlags.Uplevel.flBothModes = 3;
                        scopes[0].FilterFlags.flDownlevel = 2147483649;
                        scopes[0].pwzADsPath = null;
                        scopes[0].pwzDcName = null;
                        scopes[0].hr = 0;
                        break;
                }

                // allocate required memory
                // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/netdir/adsi/dsop_scope_init_info.asp
                refScopeInitInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)));
                // fDeleteOld is false because the block was just allocated and holds nothing to
                // free.
                Marshal.StructureToPtr(scopes[0], refScopeInitInfo, false);

                DSOP_INIT_INFO initInfo = new DSOP_INIT_INFO();
                // must be sizeof(DSOP_INIT_INFO).
                initInfo.cbSize = (uint)Marshal.SizeOf(initInfo);

                // targetComputer  = NULL means the local machine.
                initInfo.pwzTargetComputer = null;
                initInfo.cDsScopeInfos = (uint)1;

                initInfo.flOptions = (uint)Convert.ToInt32("3", 16);
                // No extra attributes are requested; ProcessSelections reads only each selection's
                // name, UPN, path and class.
                initInfo.cAttributesToFetch = 0;
                initInfo.apwzAttributeNames = IntPtr.Zero;
                initInfo.aDsScopeInfos = refScopeInitInfo;

                ipicker.Initialize(ref initInfo);
                return ipicker;
            }
        }

        //
        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            //Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        ~ObjectPickerWrapper()
        {
            Dispose(false);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // Clears the stored pointer field and then sets the flag, so repeated calls do
                // nothing.
                if (IntPtr.Zero != refScopeInitInfo)
                {
                    refScopeInitInfo = IntPtr.Zero;
                }

                // Note that this is not thread safe.
                // Another thread could start disposing the object
                // after the managed resources are disposed,
                // but before the disposed flag is set to true.
                // If thread safety is necessary, it must be
                // implemented by the client.
                disposed = true;
            }
        }


        /// <summary>
        ///  Process selections
        /// </summary>
        /// <param name="dataObj"></param>
        private ADObject[] ProcessSelections(IDataObject dataObj)
        {
            // Stays null for a null data object or for a list whose count is zero or less.
            ADObject[] adObjPath = null;

            using (CSI.Core.ScopeLogger logger = new CSI.Core.ScopeLogger("ProcessSelections"))
            {
                if (dataObj == null)
                    return null;

                STGMEDIUM stg = new STGMEDIUM();
                stg.tymed = (uint)tagTYMED.TYMED_HGLOBAL;
                stg.hGlobal = IntPtr.Zero;
                stg.pUnkForRelease = null;

                FORMATETC fmte = new FORMATETC();
                // Requests the selection list by its registered clipboard format name;
                // DataFormats.GetFormat registers the name if it is not yet known and returns its
                // id.
                fmte.cfFormat = System.Windows.Forms.DataFormats.GetFormat("CFSTR_DSOP_DS_SELECTION_LIST").Id;
                fmte.ptd = (IntPtr)0;
                fmte.dwAspect = (uint)tagDVASPECT.DVASPECT_CONTENT;
                // An lindex of -1 asks for all of the data. TYMED_HGLOBAL makes the result arrive
                // in stg as a global memory handle.
                fmte.lindex = -1;
                fmte.tymed = (uint)tagTYMED.TYMED_HGLOBAL;

                try
                {
                    // A failure here is logged, and processing continues with whatever handle stg
                    // holds.
                    dataObj.GetData(ref fmte, ref stg);
                }
                catch (Exception e1)
                {
                    CSI.Core.Log.Error(e1);
                }

                // get a pointer from the global handle
                IntPtr globalHandle = PInvoke.GlobalLock(stg.hGlobal);
                try
                {
                    try
                    {
                        IntPtr dataHandle = globalHandle;

                        // get count of items in list
                        int nItemCount = Marshal.ReadInt32(dataHandle);
                        // The locked block begins with the item count read just above.
                        if (nItemCount > 0)
                        {
                            adObjPath = new ADObject[nItemCount];

                            // Skips the list header of two uints, the item count and the
                            // fetched-attribute count, that is 4 << 1 = 8 bytes, to reach the
                            // first DS_SELECTION.
                            dataHandle = new IntPtr(dataHandle.ToInt64() + (Marshal.SizeOf(typeof(uint)) << 1));
                            // loop
                            for (int i = 0; i < nItemCount; i++)
                            {
                                // get structure into memory
                                DS_SELECTION selection = (DS_SELECTION)Marshal.PtrToStructure(dataHandle, typeof(DS_SELECTION));

                                // Qualified
                                adObjPath[i] = new ADObject();
                                adObjPath[i].Name = selection.pwzName;
                                adObjPath[i].UPN = selection.pwzUPN;
                                adObjPath[i].ADsPath = selection.pwzADsPath;
                                // Lowercased here, which is what the ClassName property's note
                                // describes.
                                adObjPath[i].ClassName = selection.pwzClass.ToLower();
                                // Move on to the next DS_SELECTION in the list.
                                dataHandle = new IntPtr(dataHandle.ToInt64() + Marshal.SizeOf(typeof(DS_SELECTION)));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs even when reading fails: the block is unlocked and ReleaseStgMedium
                    // frees the medium that GetData filled.
                    PInvoke.GlobalUnlock(globalHandle);
                    PInvoke.ReleaseStgMedium(ref stg);
                }
            }
            return adObjPath;
        }
    }

    /// <summary>
    /// P/Invoke declarations for locking and unlocking a global memory handle and for releasing a
    /// storage medium returned by IDataObject.GetData.
    /// </summary>
    public class PInvoke
    {
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GlobalLock(IntPtr hMem);
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool GlobalUnlock(IntPtr hMem);
        [DllImport("ole32.dll", CharSet = CharSet.Auto)]
        public static extern void ReleaseStgMedium(ref STGMEDIUM medium);
    }
}
