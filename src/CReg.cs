/*
 * Reads, writes and deletes Windows CE registry values through P/Invoke calls into CoreDLL,
 * offered as static helpers on the nested UtilRegistry class. Every helper works under the key
 * held in hkeyHive, which starts as HKEY_LOCAL_MACHINE. Each get or set opens the named subkey
 * with RegCreateKeyEx, creating it if absent, and stores the handle in the shared static
 * hkeyCurrent. It then queries or sets one value and closes that handle, returning false at the
 * first nonzero result code. The boolean overloads go through the integer ones, and RegSave
 * flushes the hive to storage.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Wrapper for the Windows CE Registry API
/// </summary>
public class CReg
{
	#region Windows CE Reg API

	[DllImport("CoreDLL.DLL")]
    private static extern int RegCloseKey(IntPtr hKey);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegOverridePredefKey(IntPtr hKey, IntPtr hNewHKey);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegOpenUserClassesRoot(IntPtr hToken, int dwOptions,
		int samDesired, IntPtr phkResult);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegOpenCurrentUser(int samDesired, IntPtr phkResult);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegDisablePredefinedCache();

	[DllImport("CoreDLL.DLL")]
	private static extern int RegConnectRegistry(String lpMachineName, IntPtr hKey,
		IntPtr phkResult);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegCreateKey(IntPtr hKey, String lpSubKey,
		IntPtr phkResult);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegCreateKeyEx(IntPtr hKey, String lpSubKey, int Reserved,
		String lpClass, int dwOptions, int samDesired, IntPtr lpSecurityAttributes,
		ref IntPtr phkResult, ref REGDISP lpdwDisposition);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegDeleteKey(IntPtr hKey, String lpSubKey);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegDeleteValue(IntPtr hKey, String lpValueName);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegEnumKey(IntPtr hKey, int dwIndex, String lpName, int cbName);

	[DllImport("CoreDll.DLL")]
    private static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, string lpName,
		ref int lpcbName, int lpReserved, string lpClass, ref int lpcbClass, int lpftLastWriteTime);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegEnumValue(IntPtr hKey, int dwIndex, String lpValueName,
		ref int lpcbValueName, ref int lpReserved, ref int lpType, ref byte lpData,
		ref int lpcbData);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegLoadKey(IntPtr hKey, String lpSubKey, String lpFile);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegNotifyChangeKeyValue(IntPtr hKey, int bWatchSubtree,
		int dwNotifyFilter, IntPtr hEvent, int fAsynchronus);

	[DllImport("CoreDLL.DLL")]
    private static extern int RegOpenKey(IntPtr hKey, String lpSubKey, IntPtr phkResult);

	[DllImport("CoreDll.DLL")]
	private static extern int RegOpenKeyEx(IntPtr hKey, String lpSubKey,
		int ulOptions, int samDesired, ref IntPtr phkResult);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegQueryValue(IntPtr hKey, String lpSubKey,
		String lpValue, ref int lpcbValue);

	/// <summary>
	/// The three RegQueryValueEx overloads differ only in the data parameter. The marshaller passes
	/// either a raw pointer, a StringBuilder buffer that receives the string, or the address of one
	/// int.
	/// </summary>
	[DllImport("CoreDLL.DLL")]
	private static extern int RegQueryValueEx(IntPtr hKey, String lpValueName, int Res1,
		ref REGTYPE lpType, IntPtr iptrData, ref int lpcbData);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegQueryValueEx(IntPtr hKey, String lpValueName, int Res1,
		ref REGTYPE lpType, StringBuilder strData, ref int lpcbData);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegQueryValueEx(IntPtr hKey, String lpValueName, int Res1,
		ref REGTYPE lpType, ref int piData, ref int lpcbData);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegReplaceKey(IntPtr hKey, String lpSubKey,
		String lpNewFile, String lpOldFile);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegRestoreKey(IntPtr hKey, String lpFile, int dwFlags);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegSaveKey(IntPtr hKey, String lpFile,
		IntPtr lpSecurityAttributes);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegSetValue(IntPtr hKey, String lpSubKey, int dwType,
		String lpData, int cbData);

	/// <summary>
	/// Like the query overloads, RegSetValueEx is declared three times so an IntPtr, an int or a
	/// string can be passed as the data; cbData gives the data size in bytes.
	/// </summary>
	[DllImport("CoreDLL.DLL")]
	private static extern int RegSetValueEx(IntPtr hKey, String lpValueName, int Res1,
		REGTYPE dwType, ref IntPtr lpData, int cbData);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegSetValueEx(IntPtr hKey, String lpValueName, int Res1,
		REGTYPE dwType, ref int piData, int cbData);

	[DllImport("CoreDLL.DLL")]
    private static extern int RegSetValueEx(IntPtr hKey, String lpValueName, int Res1,
		REGTYPE dwType, String strData, int cbData);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegUnLoadKey(IntPtr hKey, String lpSubKey);

	[DllImport("CoreDLL.DLL")]
	private static extern int RegSaveKeyEx(IntPtr hKey, String lpFile,
		IntPtr lpSecurityAttributes, int Flags);

	/// <summary>
	/// Public, unlike the other imports; RegSave uses it to write the hive's pending changes to
	/// storage.
	/// </summary>
	[DllImport("coredll.dll")]
	public static extern int RegFlushKey(IntPtr hKey);

	#endregion

    // Registry Disposition
	private enum REGDISP 
	{
		REG_CREATED_NEW_KEY = 1,
		REG_OPENED_EXISTING_KEY = 2,
	}

    // Registry value type
    private enum REGTYPE 
	{
		REG_NONE = 0,
		REG_SZ = 1,
		REG_EXPAND_SZ = 2,
		REG_BINARY = 3,
		REG_DWORD = 4,
		/// <summary>
		/// REG_DWORD and REG_DWORD_LITTLE_ENDIAN share the value 4, so both names compare equal.
		/// </summary>
		REG_DWORD_LITTLE_ENDIAN = 4,
		REG_DWORD_BIG_ENDIAN = 5,
		REG_LINK = 6,
		REG_MULTI_SZ = 7,
		REG_RESOURCE_LIST = 8,
	}

    // Registry hive values
    private enum HKEY : uint 
	{
		/// <summary>
		/// Predefined hive handles; hkeyHive turns one into an IntPtr by an unchecked cast to int,
		/// since these values exceed int.MaxValue.
		/// </summary>
		HKEY_CLASSES_ROOT = 0x80000000,
		HKEY_CURRENT_USER = 0x80000001,
		HKEY_LOCAL_MACHINE = 0x80000002,
		HKEY_USERS = 0x80000003,
		HKEY_PERFORMANCE_DATA = 0x80000004,
		HKEY_PERFORMANCE_TEXT = 0x80000050,
		HKEY_PERFORMANCE_NLSTEXT = 0x80000060,
		HKEY_CURRENT_CONFIG = 0x80000005,
	}	

    // ------ Helper class ------

	public class UtilRegistry 
	{
		/// <summary>
		/// The result of RegFlushKey is not checked; the method returns true in every case.
		/// </summary>
		public static bool RegSave()
		{
			RegFlushKey(UtilRegistry.hkeyHive);
			return true;
		}

		/// <summary>
		/// Deletes the named subkey directly under hkeyHive; any nonzero code from RegDeleteKey
		/// yields false.
		/// </summary>
		public static bool DeleteKey(string strKeyName)
		{
			int rc=CReg.RegDeleteKey(hkeyHive, strKeyName);
			if(rc!=0)
				return false;

			return true;
		}
		/// <summary>
		/// Opening with RegCreateKeyEx means a missing key is created rather than reported, so a
		/// missing key shows up only as a failed query of the value.
		/// </summary>
		public static bool GetValue(string strKeyName, string strValueName,ref string strValue)
		{
			int rc;

			const int MAX_LENGTH = 255;

			rc = CReg.RegCreateKeyEx(UtilRegistry.hkeyHive, strKeyName, 0,
				string.Empty,
				0, 0,
				IntPtr.Zero,
				ref UtilRegistry.hkeyCurrent,
				ref UtilRegistry.regdispResult);

			if (rc != 0)
				return false;

            // The buffer and cbData are both set to 255. A stored value needing more than the
            // given size makes the query return a nonzero code, so the method returns false and
            // leaves strValue unchanged.
            StringBuilder strbData = new StringBuilder(MAX_LENGTH);
            int cbData = MAX_LENGTH;
            REGTYPE regtype = REGTYPE.REG_NONE;
            rc = CReg.RegQueryValueEx(UtilRegistry.hkeyCurrent, strValueName, 0,
                                     ref regtype, strbData, ref cbData);
            // The key is closed on the failure path too, so the handle in hkeyCurrent is not left
            // open.
            if (rc != 0)
            {
                CReg.RegCloseKey(UtilRegistry.hkeyCurrent);
                return false;
            }

            rc = CReg.RegCloseKey(UtilRegistry.hkeyCurrent);
			if (rc != 0)
				return false;

            // strValue is assigned only after both the query and the close succeed.
            strValue = strbData.ToString();
            return true;
        }

        /// <summary>
        /// cbData starts at Marshal.SizeOf(intValue), 4 bytes for an int, and the native call
        /// writes straight into the caller's variable through the ref.
        /// </summary>
        public static bool GetValue(string strKeyName, string strValueName, ref int intValue)
        {
            int rc;
            rc = CReg.RegCreateKeyEx(UtilRegistry.hkeyHive, strKeyName, 0,
                string.Empty,
                0, 0,
                IntPtr.Zero,
                ref UtilRegistry.hkeyCurrent,
                ref UtilRegistry.regdispResult);

            if (rc != 0)
                return false;

            int cbData = Marshal.SizeOf(intValue);

            REGTYPE regtype = REGTYPE.REG_NONE;
            rc = CReg.RegQueryValueEx(UtilRegistry.hkeyCurrent, strValueName, 0,
                                     ref regtype, ref intValue, ref cbData);
            if (rc != 0)
            {
                CReg.RegCloseKey(UtilRegistry.hkeyCurrent);
                return false;
            }

            rc = CReg.RegCloseKey(UtilRegistry.hkeyCurrent);
            if (rc != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Any nonzero stored integer becomes true and zero becomes false, so for example 2 yields
        /// true; boolValue keeps its old value when the read fails.
        /// </summary>
        public static bool GetValue(string strKeyName, string strValueName, ref bool boolValue)
        {
            int iBoolValue = 0;
            bool b = GetValue(strKeyName, strValueName, ref iBoolValue);
            if (b == true)
                boolValue = Convert.ToBoolean(iBoolValue);
            return (b);
        }

        /// <summary>
        /// Writes strValue as REG_SZ. The byte count is two bytes per UTF-16 character plus two for
        /// the terminating null, so "COM3:" (5 characters) gives (5 + 1) * 2 = 12 bytes.
        /// </summary>
        public static bool SetValue(string strKeyName, string strValueName, string strValue)
        {
            int rc;
            rc = CReg.RegCreateKeyEx(UtilRegistry.hkeyHive, strKeyName, 0,
                string.Empty,
                0, 0,
                IntPtr.Zero,
                ref UtilRegistry.hkeyCurrent,
                ref UtilRegistry.regdispResult);

            if (rc != 0)
                return false;

            rc = CReg.RegSetValueEx(UtilRegistry.hkeyCurrent, strValueName, 0,
                                          REGTYPE.REG_SZ, strValue, (strValue.Length + 1) * 2);
            if (rc != 0)
            {
                CReg.RegCloseKey(UtilRegistry.hkeyCurrent);
                return false;
            }

            rc = CReg.RegCloseKey(UtilRegistry.hkeyCurrent);
            if (rc != 0)
                return false;

            return true;
        }
        /// <summary>
        /// Writes intValue as REG_DWORD with a size of Marshal.SizeOf(intValue), 4 bytes.
        /// </summary>
        public static bool SetValue(string strKeyName, string strValueName, int intValue)
        {
            int rc;
            rc = CReg.RegCreateKeyEx(UtilRegistry.hkeyHive, strKeyName, 0,
                string.Empty,
                0, 0,
                IntPtr.Zero,
                ref UtilRegistry.hkeyCurrent,
                ref UtilRegistry.regdispResult);

            if (rc != 0)
                return false;

            rc = CReg.RegSetValueEx(UtilRegistry.hkeyCurrent, strValueName, 0,
                                          REGTYPE.REG_DWORD, ref intValue, Marshal.SizeOf(intValue));
            if (rc != 0)
            {
                CReg.RegCloseKey(UtilRegistry.hkeyCurrent);
                return false;
            }

            rc = CReg.RegCloseKey(UtilRegistry.hkeyCurrent);
            if (rc != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Convert.ToInt16 turns true into 1 and false into 0; the short widens to int, so the int
        /// overload stores it as a DWORD.
        /// </summary>
        public static bool SetValue(string strKeyName, string strValueName, bool boolValue)
        {
            return (SetValue(strKeyName, strValueName, Convert.ToInt16(boolValue)));
        }

        /// <summary>
        /// Public and static, so assigning another handle here redirects every later call of every
        /// helper.
        /// </summary>
        public static IntPtr hkeyHive = new IntPtr(unchecked((int)HKEY.HKEY_LOCAL_MACHINE));
        /// <summary>
        /// Shared by all helpers: each get or set overwrites it with the handle it opens and closes
        /// that handle before returning, so one call has to finish before the next one starts.
        /// </summary>
        private static IntPtr hkeyCurrent;
        /// <summary>
        /// Receives whether RegCreateKeyEx created or opened the key; no helper reads it
        /// afterwards.
        /// </summary>
        private static REGDISP regdispResult;
    }
}
