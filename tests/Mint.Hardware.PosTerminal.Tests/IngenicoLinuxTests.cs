/*
 * Runs the shared wrapper tests against the Linux implementation, supplying how it opens a serial
 * port and lists candidate ports, and adds a check of the terminal info.
 */
using System.Runtime.InteropServices;
using Mint.Hardware.PosTerminal.Ingenico.Implementations;
using Mint.Hardware.PosTerminal.Ingenico.Interfaces;
using Xunit;

namespace Mint.Hardware.PosTerminal.Tests
{
    public class IngenicoLinuxTests : IngenicoWrapperTests
    {
        /// <summary>
        /// Calls the C library directly, so the variable is set in the native process environment.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        protected override IIngenicoWrapper Create() => new IngenicoLinux();

        protected override void OpenSerial(string path) => Pos.CommOpen(path, 115200);

        /// <summary>
        /// Paths are joined with spaces; "/dev/a" and "/dev/b" become "/dev/a /dev/b".
        /// </summary>
        protected override void SetCandidates(params string[] paths) => setenv("BPOSLIB_PORTS", string.Join(" ", paths), 1);

        [Fact]
        public void TerminalInfoFallsBackToTheOldEntryPointWhileEmpty()
        {
            Assert.Equal("", Pos.TerminalInfo);
            Pos.POSGetInfo();
            Assert.Equal("7.4.2;PROFILE-0042", Pos.TerminalInfo);
        }
    }
}
