/*
 * Wraps a native registry key opened as a fresh handle to a root key plus a subkey name. It reads
 * DWORD and string values from that key, can delete it, and releases its handles on Dispose. The
 * four static instances carry predefined root handles and serve as the root argument of the public
 * constructor. Value reads and Delete go through rootHandle and subKeyName, not through handle.
 */
namespace IBM.Selnetec.Interop
{

using System;

public class RegKey : IDisposable
{
    public static readonly RegKey ClassesRoot = new RegKey(new RegistryHandle((IntPtr)0x80000000L));
    public static readonly RegKey CurrentUser = new RegKey(new RegistryHandle((IntPtr)0x80000001L));
    public static readonly RegKey LocalMachine = new RegKey(new RegistryHandle((IntPtr)0x80000002L));
    public static readonly RegKey Users = new RegKey(new RegistryHandle((IntPtr)0x80000003L));

    private RegistryHandle    rootHandle;
    private RegistryHandle    handle;
    private string            subKeyName;
    private RegKey            rootKey;
    private bool              disposed = false;

    public RegKey(RegKey _rootKey, string _subKeyName, RegRights _accessMask)
    {
        rootKey = _rootKey;
        subKeyName = _subKeyName;
        int result;
        // Opening the root with a null subkey gives this object its own handle to the root key,
        // separate from the static instance's handle.
        result = Win32.RegOpenKeyExW(rootKey.Handle, null, 0, _accessMask, out rootHandle);
        if (result != 0)
            throw new System.ComponentModel.Win32Exception(result);
        // The subkey is opened with the caller's mask minus the 0x300 bits, while the root open
        // above keeps those bits.
        _accessMask &= ~((RegRights)0x300);
        result = Win32.RegOpenKeyExW(rootHandle, subKeyName, 0, _accessMask, out handle);
        if (result != 0) {
            // The object is never returned when the constructor throws, so Dispose cannot run and
            // the root handle has to be released here.
            rootHandle.Dispose();
            throw new System.ComponentModel.Win32Exception(result);
        }
    }

    private RegKey(RegistryHandle internalHandle)
    {
        handle = internalHandle;
    }

    private RegistryHandle Handle {
        get { return handle; }
    }

    public uint GetDword(string valueName, uint defaultValue = 0)
    {
        RegistryType regType;
        uint regData;
        uint len = 4;
        int result = Win32.RegGetValueW(rootHandle, subKeyName, valueName, RegistryFlag.Dword, out regType, out regData, ref len);
        if (result != 0) {
            // Only error code 2 falls back to defaultValue. Every other nonzero code throws.
            if (result != 2)
                throw new System.ComponentModel.Win32Exception(result);
            else
                regData = defaultValue;
        }
        return regData;
    }

    public string GetSz(string valueName, string defaultValue = null)
    {
        RegistryType regType;
        System.Text.StringBuilder regData = new System.Text.StringBuilder(1024);
        string retVal;
        // Size in bytes for the 1024-character buffer: 1024 UTF-16 chars × 2 bytes = 2048. A
        // longer value makes RegGetValueW fail with a code other than 2, so this method throws.
        uint len = 2048;
        int result = Win32.RegGetValueW(rootHandle, subKeyName, valueName, RegistryFlag.Sz, out regType, regData, ref len);
        if (result != 0) {
            if (result != 2)
                throw new System.ComponentModel.Win32Exception(result);
            else
                retVal = defaultValue;
        }
        else
            retVal = regData.ToString();
        return retVal;
    }

    public void Delete()
    {
        // Deletes the subkey by name relative to the root handle. The handle field stays open
        // until Dispose.
        int result = Win32.RegDeleteKeyW(rootHandle, subKeyName);
        if (result != 0)
            throw new System.ComponentModel.Win32Exception(result);
    }

    public void Close()
    {
        Dispose();
    }

    public void  Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool managed)
    {
        // After the first call, the flag turns repeated Close or Dispose calls into no-ops.
        if (!disposed) {
            if (managed) {
                handle.Dispose();
                rootHandle.Dispose();
            }
            disposed = true;
        }
    }
}

}
