/*
 * These tests run CReg.UtilRegistry against the per-test registry file. They check that string,
 * int and bool values round-trip, that reads of unset values fail, and that deleting a key removes
 * its subkeys. CloseLastKeyAgain reaches the private handle and close method through reflection to
 * show whether a failed read left its key open.
 */
using System.Reflection;
using Xunit;

namespace SetCOM.Tests
{
    public class RegistryTests : RegistryFile
    {
        /// <summary>
        /// Closes once more the key that CReg last opened: 0 only when CReg left it open.
        /// </summary>
        private static int CloseLastKeyAgain()
        {
            // Both hkeyCurrent and RegCloseKey are private static members, so public lookup would
            // not find them.
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Static;
            object key = typeof(CReg.UtilRegistry).GetField("hkeyCurrent", hidden).GetValue(null);
            return (int)typeof(CReg).GetMethod("RegCloseKey", hidden).Invoke(null, new[] { key });
        }

        [Fact]
        public void StringSetIsReadBack()
        {
            string port = "";
            Assert.True(CReg.UtilRegistry.SetValue(Key, "ComPort", "COM3:"));
            Assert.True(CReg.UtilRegistry.GetValue(Key, "ComPort", ref port));
            Assert.Equal("COM3:", port);
        }

        [Fact]
        public void IntAndBoolSetAreReadBack()
        {
            int number = 0;
            bool flag = false;
            // Int and bool values use their own overloads, and each must read back through the
            // matching GetValue.
            Assert.True(CReg.UtilRegistry.SetValue(Key, "Number", 1234));
            Assert.True(CReg.UtilRegistry.SetValue(Key, "Flag", true));
            Assert.True(CReg.UtilRegistry.GetValue(Key, "Number", ref number));
            Assert.True(CReg.UtilRegistry.GetValue(Key, "Flag", ref flag));
            Assert.Equal(1234, number);
            Assert.True(flag);
        }

        [Fact]
        public void ValueNeverSetReadsFalseKeepsCallersValueAndClosesTheKey()
        {
            string port = "kept";
            int number = 7;
            Assert.False(CReg.UtilRegistry.GetValue(Key, "ComPort", ref port));
            // A nonzero result means the failed GetValue had already closed its key.
            Assert.NotEqual(0, CloseLastKeyAgain());
            Assert.False(CReg.UtilRegistry.GetValue(Key, "Number", ref number));
            Assert.NotEqual(0, CloseLastKeyAgain());
            // Failed reads leave the callers' ref variables unchanged.
            Assert.Equal("kept", port);
            Assert.Equal(7, number);
        }

        [Fact]
        public void DeleteKeyRemovesItsValuesAndFailsForAMissingKey()
        {
            string port = "";
            CReg.UtilRegistry.SetValue(Key, "ComPort", "COM3:");
            // Deleting the parent key also removes the SER subkey and its ComPort value.
            Assert.True(CReg.UtilRegistry.DeleteKey(@"HARDWARE\Devicemap\TOUCH"));
            Assert.False(CReg.UtilRegistry.GetValue(Key, "ComPort", ref port));
            Assert.False(CReg.UtilRegistry.DeleteKey(@"HARDWARE\Nothing"));
        }
    }
}
