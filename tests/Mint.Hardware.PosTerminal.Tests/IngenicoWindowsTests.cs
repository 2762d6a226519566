/*
 * Runs the shared wrapper tests against the Windows implementation, mapping port names to paths
 * through environment variables, and adds a receipt check under two cultures.
 */
using System;
using System.Globalization;
using Mint.Hardware.PosTerminal.Ingenico.Implementations;
using Mint.Hardware.PosTerminal.Ingenico.Interfaces;
using Xunit;

namespace Mint.Hardware.PosTerminal.Tests
{
    public class IngenicoWindowsTests : IngenicoWrapperTests
    {
        protected override IIngenicoWrapper Create() => new IngenicoWindows();

        protected override void OpenSerial(string path)
        {
            // The path is stored under COM7, and the port is then opened by that name.
            Environment.SetEnvironmentVariable("COM7", path);
            Pos.CommOpen("COM7", 115200);
        }

        protected override void SetCandidates(params string[] paths)
        {
            // Paths fill COM1 to COM9 in order, and the rest are cleared; two paths set COM1 and
            // COM2 and clear COM3 to COM9.
            for (int port = 1; port <= 9; port++)
                Environment.SetEnvironmentVariable("COM" + port, port <= paths.Length ? paths[port - 1] : null);
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("uk-UA")]
        public void ReceiptReadsAsUkrainianUnderEitherCodePage(string culture)
        {
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            Assert.Null(Pos.Receipt);
            Assert.Null(Pos.CardHolder);
            Pos.Purchase(1550, 0, 0);
            Assert.StartsWith("ОПЛАТА\nПродавець: M00000000001", Pos.Receipt);
        }
    }
}
