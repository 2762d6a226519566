/*
 * Exposes the native ECR client library to managed code as protected static P/Invoke stubs, and
 * owns one native client object whose pointer every stub except create takes as its first
 * argument. The constructor obtains that object from the library's plain C create export, and
 * Dispose hands it back to destroy. The stubs between them are bound to C++ member functions
 * through their mangled symbol names. Only the constructor and Dispose are public, so a derived
 * class calls the stubs, passing _o each time. Command stubs such as Purchase take input
 * arguments. The get_ stubs take only the handle plus an output slot, so what they return is state
 * held inside the native object between calls.
 */
using System.Text;

namespace Mint.Hardware.PosTerminal.Ingenico.Implementations
{
    /// <summary>
    /// A wrapper for the native ECR client library of the payment terminal
    /// </summary>
    public class IngenicoCppWrapper : System.IDisposable
    {
        /// <summary>
        /// Pointer to the native client object made by create. It is the implicit this for every
        /// ThisCall stub, and it stays IntPtr.Zero once Dispose has run. It is protected so derived
        /// classes can pass it to the stubs. Overwriting it without calling destroy first leaves
        /// the old native object unfreed.
        /// </summary>
        protected System.IntPtr _o;
        /// <summary>
        /// Every DllImport below names this constant, so changing it retargets all stubs at once.
        /// The runtime resolves the name through the platform loader the first time any stub is
        /// called, not when the class loads.
        /// </summary>
        protected const string DllFileName = "libBPOSLib.so";

        /// <summary>
        /// The only unmangled export used here, so the EntryPoint is the plain name. It returns a
        /// pointer to a new native client, and the constructor is its only caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "create")]
        protected extern static System.IntPtr create();

        /// <summary>
        /// Frees an object returned by create. It must run exactly once per object. Dispose is the
        /// only caller, and it zeroes _o afterwards so a second Dispose cannot free the same
        /// pointer twice.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "destroy")]
        protected extern static void destroy(System.IntPtr o);

        /// <summary>
        /// The EntryPoint strings follow the Itanium C++ mangling used on Linux. After _ZN comes
        /// the length-prefixed class name (14 characters), then the length-prefixed method name (8
        /// for CommOpen), then E closes the name and the parameter codes follow. PKc is a const
        /// char pointer and j is an unsigned int. ThisCall makes the marshaller treat the first
        /// IntPtr as the C++ this pointer rather than an ordinary argument. A managed string is
        /// passed as a null-terminated narrow string, which is UTF-8 under .NET on Unix.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient8CommOpenEPKcj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected static extern int CommOpen(System.IntPtr o, string port, int baudRate);

        /// <summary>
        /// In the symbol, S1_ is a mangling back-reference that repeats an earlier type, here the
        /// const char pointer. The two trailing codes therefore mean two string parameters, and
        /// both ip and port are passed as text.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11CommOpenTCPEPKcS1_", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected static extern int CommOpenTCP(System.IntPtr o, string ip, string port);

        /// <summary>
        /// The single j after the method name means one unsigned int, matched here by a C# uint.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient12CommOpenAutoEj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int CommOpenAuto(System.IntPtr o, uint baudRate);

        /// <summary>
        /// A trailing v in the symbol means the member function takes no parameters. The handle is
        /// therefore the only argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient9CommCloseEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int CommClose(System.IntPtr o);

        /// <summary>
        /// jjh in the symbol means two unsigned ints followed by an unsigned char, so the C# side
        /// uses uint, uint, byte. These widths must stay matched, because a wider or narrower C#
        /// type shifts how every later argument is read.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient8PurchaseEjjh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Purchase(System.IntPtr o, uint amount, uint addAmount, byte merchIdx);

        /// <summary>
        /// Pc is a non-const char pointer, so bsRRN is a StringBuilder. The marshaller passes its
        /// buffer to native code and copies the text back into it after the call. A caller should
        /// give it enough capacity for whatever the native side may write.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient6RefundEjjhPc", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Refund(System.IntPtr o, uint amount, uint addAmount, byte merchIdx, System.Text.StringBuilder bsRRN);

        /// <summary>
        /// The C# identifier Void differs only in case from the keyword void, so it is legal. The
        /// binding comes from EntryPoint in any case, not from the C# name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient4VoidEjh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Void(System.IntPtr o, uint invoiceNum, byte merchIdx);

        /// <summary>
        /// h is a single unsigned char, passed from a C# byte.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient10SettlementEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Settlement(System.IntPtr o, byte merchIdx);

        /// <summary>
        /// Same one-byte-argument shape as Settlement. Only the symbol differs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16PrintBatchTotalsEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int PrintBatchTotals(System.IntPtr o, byte merchIdx);

        /// <summary>
        /// Takes no arguments beyond the handle, shown by the v ending of the symbol.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7ConfirmEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Confirm(System.IntPtr o);

        /// <summary>
        /// Takes no arguments beyond the handle, like Confirm.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient6CancelEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Cancel(System.IntPtr o);

        /// <summary>
        /// Bound to a different symbol from get_TxnNum further down. This one takes no out
        /// parameter, so its only result is the int return value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient9GetTxnNumEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int GetTxnNum(System.IntPtr o);

        /// <summary>
        /// The j ending means one unsigned int, the orderNum.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient17GetTxnDataByOrderEj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int GetTxnDataByOrder(System.IntPtr o, uint orderNum);

        /// <summary>
        /// Argument order follows the jh suffix: the unsigned int comes first, then the one-byte
        /// value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15GetTxnDataByInvEjh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int GetTxnDataByInv(System.IntPtr o, uint invoiceNum, byte merchIdx);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14GetBatchTotalsEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int GetBatchTotals(System.IntPtr o, byte merchIdx);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15CheckConnectionEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int CheckConnection(System.IntPtr o, byte merchIdx);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient19PrintLastSettleCopyEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int PrintLastSettleCopy(System.IntPtr o, byte merchIdx);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient17PrintBatchJournalEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int PrintBatchJournal(System.IntPtr o, byte merchIdx);

        /// <summary>
        /// Another no-argument member. Any receipt content has to be read afterwards through an
        /// accessor, since this stub returns nothing but an int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14ReqCurrReceiptEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int ReqCurrReceipt(System.IntPtr o);

        /// <summary>
        /// jh suffix: a uint followed by a byte, in that order.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15ReqReceiptByInvEjh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int ReqReceiptByInv(System.IntPtr o, uint invoiceNum, byte merchIdx);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient12SetErrorLangEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int SetErrorLang(System.IntPtr o, byte errorLanguage);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14SetControlModeEb", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int SetControlMode(System.IntPtr o, bool isCtrlMode);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7ReadKeyEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int ReadKey(System.IntPtr o, byte timeOut);

        /// <summary>
        /// Takes one byte and no text. Any text it shows has to be set on the native object
        /// beforehand, for example through SetLine.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11DisplayTextEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int DisplayText(System.IntPtr o, byte beep);

        /// <summary>
        /// hhPKch means byte, byte, const char pointer, byte. The string sits third, between the
        /// two position bytes and the final byte, and the C# order must keep that sequence.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7SetLineEhhPKch", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int SetLine(System.IntPtr o, byte row, byte col, string text, byte invert);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16ExchangeStatusesEh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int ExchangeStatuses(System.IntPtr o, byte status);

        /// <summary>
        /// The symbol's PKc is const, so bsRRN is a plain string here, unlike Refund where the
        /// buffer is writable.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient10CompletionEhjPKcj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Completion(System.IntPtr o, byte merchIdx, uint amount, string bsRRN, uint invoiceNum);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient8ReadCardEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int ReadCard(System.IntPtr o);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7BalanceEhPKch", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Balance(System.IntPtr o, byte merchIdx, System.Text.StringBuilder currCode, byte accNumber);

        /// <summary>
        /// PKc is const, so currCode goes in as a read-only string. The trailing h is the one-byte
        /// accNumber.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7DepositEhjPKch", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Deposit(System.IntPtr o, byte merchIdx, uint amount, string currCode, byte accNumber);

        /// <summary>
        /// The symbol ends in Pc, a writable char pointer, which is why serviceParams is a
        /// StringBuilder whose contents are copied back after the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15PurchaseServiceEhjPc", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int PurchaseService(System.IntPtr o, byte merchIdx, uint amount, System.Text.StringBuilder serviceParams);

        /// <summary>
        /// Pch in the symbol is a writable char pointer followed by a byte. currCode is therefore a
        /// StringBuilder and needs enough capacity before the call for whatever the native side
        /// writes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient12IdentifyCardEhPch", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int IdentifyCard(System.IntPtr o, byte merchIdx, System.Text.StringBuilder currCode, byte accNumber);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient10POSGetInfoEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int POSGetInfo(System.IntPtr o);

        /// <summary>
        /// Takes only the handle. Its results, if any, stay in the native object for the accessor
        /// stubs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16POSExTransactionEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int POSExTransaction(System.IntPtr o);

        /// <summary>
        /// PKcj: a const string followed by an unsigned int index.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient9SelectAppEPKcj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int SelectApp(System.IntPtr o, string appName, uint appIdx);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient8CloseAppEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int CloseApp(System.IntPtr o);

        /// <summary>
        /// jPKc: an unsigned int id, then a const string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient13StartScenarioEjPKc", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int StartScenario(System.IntPtr o, uint scenarioId, string scenarioData);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient17SetExtraPrintDataEPKc", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int SetExtraPrintData(System.IntPtr o, string extraPrintData);

        /// <summary>
        /// The exported member is spelled useLogging with a lowercase u. Only EntryPoint has to
        /// match that spelling, so the C# name can follow the file's capitalised style.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient10useLoggingEhPKc", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int UseLogging(System.IntPtr o, byte loggingLevel, string filePath);

        /// <summary>
        /// PKchh: one const string path followed by two single-byte values.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient8SendFileEPKchh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int SendFile(System.IntPtr o, string fullPath, byte dataType, byte command);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient9SetScreenEj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int SetScreen(System.IntPtr o, uint screenNumber);

        /// <summary>
        /// jj: two unsigned ints, mirroring the first two parameters of Purchase.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient18CorrectTransactionEjj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int CorrectTransaction(System.IntPtr o, uint amount, uint addAmount);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15SetExtraXmlDataEPKc", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int SetExtraXmlData(System.IntPtr o, string extraXmlData);

        /// <summary>
        /// Same hjPKch shape as Deposit, so its C# signature lines up parameter for parameter with
        /// that stub.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11CashAdvanceEhjPKch", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int CashAdvance(System.IntPtr o, byte merchIdx, uint amount, string currCode, byte accNumber);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient12ReadBankCardEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int ReadBankCard(System.IntPtr o);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11ReqDataFileEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int ReqDataFile(System.IntPtr o);

        /// <summary>
        /// As with UseLogging, the export is lowercase ping, and the C# name differs from it
        /// without effect on the binding.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient4pingEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int Ping(System.IntPtr o);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient13CheckTerminalEv", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int CheckTerminal(System.IntPtr o);

        /// <summary>
        /// hPKc: a byte type followed by a const string, marshalled like the other read-only text
        /// inputs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient6UseMacEhPKc", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int UseMac(System.IntPtr o, byte type, string key);

        /// <summary>
        /// Rh is a C++ reference to unsigned char, which is an address at the ABI level. Declaring
        /// the parameter as out byte makes the marshaller pass the address of the caller's variable
        /// and keep whatever the native side stores there.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14get_LastResultERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_LastResult(System.IntPtr o, out byte val);

        /// <summary>
        /// Same reference-to-byte pattern as get_LastResult, producing a byte through the out
        /// parameter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient17get_LastErrorCodeERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_LastErrorCode(System.IntPtr o, out byte val);

        /// <summary>
        /// Rj is a reference to unsigned int, so the value arrives through an out uint. The int
        /// return stays separate from the value read.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16get_ResponseCodeERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_ResponseCode(System.IntPtr o, out uint val);

        /// <summary>
        /// The Pci accessors take a writable char buffer plus an int size. The caller allocates a
        /// StringBuilder and passes maxSize no larger than its capacity. After the call the
        /// marshaller converts the null-terminated narrow string back into the StringBuilder, and
        /// text beyond the buffer cannot be returned.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient12get_DateTimeEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_DateTime(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Same buffer-and-size pattern as get_DateTime.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7get_RRNEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_RRN(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Single-byte value returned by reference, read through out byte.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11get_TxnTypeERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TxnType(System.IntPtr o, out byte val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14get_TerminalIDEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TerminalID(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14get_MerchantIDEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_MerchantID(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient12get_AuthCodeEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_AuthCode(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient24get_LastErrorDescriptionEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_LastErrorDescription(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient19get_LastStatMsgCodeERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_LastStatMsgCode(System.IntPtr o, out byte val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient26get_LastStatMsgDescriptionEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_LastStatMsgDescription(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Same buffer-and-size pattern. The StringBuilder must be sized before the call, because
        /// its capacity bounds what comes back.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7get_PANEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_PAN(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11get_ExpDateEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_ExpDate(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14get_CardHolderEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_CardHolder(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14get_IssuerNameEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_IssuerName(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Reference to unsigned int, read through out uint.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14get_InvoiceNumERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_InvoiceNum(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient24get_CompletionInvoiceNumERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_CompletionInvoiceNum(System.IntPtr o, out uint val);

        /// <summary>
        /// This and the next five stubs form three amount and count pairs. Each one reads a single
        /// uint by reference and takes no input beyond the handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient18get_TotalsDebitAmtERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TotalsDebitAmt(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient18get_TotalsDebitNumERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TotalsDebitNum(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient19get_TotalsCreditAmtERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TotalsCreditAmt(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient19get_TotalsCreditNumERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TotalsCreditNum(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient22get_TotalsCancelledAmtERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TotalsCancelledAmt(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient22get_TotalsCancelledNumERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TotalsCancelledNum(System.IntPtr o, out uint val);

        /// <summary>
        /// Single-byte accessor like get_TxnType.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient13get_SignVerifERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_SignVerif(System.IntPtr o, out byte val);

        /// <summary>
        /// Unlike the other Pci accessors, this one receives a raw byte array rather than a
        /// StringBuilder. A byte array is blittable, so it is pinned and the native side writes
        /// straight into it, with no text conversion. The caller decodes the bytes itself, for
        /// instance with a System.Text Encoding, and should pass maxSize no larger than the array
        /// length.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11get_ReceiptEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_Receipt(System.IntPtr o, byte[] val, int maxSize);

        /// <summary>
        /// Text accessor using the StringBuilder and maxSize pattern.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient10get_emvAIDEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_emvAID(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient13get_EntryModeERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_EntryMode(System.IntPtr o, out byte val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient10get_TxnNumERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TxnNum(System.IntPtr o, out uint val);

        /// <summary>
        /// get_Amount and get_AddAmount are separate uint reads that pair with the amount and
        /// addAmount inputs of Purchase and CorrectTransaction.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient10get_AmountERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_Amount(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient13get_AddAmountERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_AddAmount(System.IntPtr o, out uint val);

        /// <summary>
        /// One-byte status read through out byte.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient14get_TermStatusERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TermStatus(System.IntPtr o, out byte val);

        /// <summary>
        /// One-byte accessor. The value it returns is whatever state the native object holds after
        /// earlier calls.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7get_KeyERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_Key(System.IntPtr o, out byte val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient10get_Track3EPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_Track3(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient13get_TrnStatusERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TrnStatus(System.IntPtr o, out byte val);

        /// <summary>
        /// EntryPoint here is the same symbol as get_CurrencyCode below. Both C# stubs therefore
        /// call the same native function and return the same text.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16get_CurrencyCodeEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_Currency(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15get_TrnBatchNumERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TrnBatchNum(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient7get_RNKEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_RNK(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Same native function as get_Currency above. Either stub may be used interchangeably.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16get_CurrencyCodeEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_CurrencyCode(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11get_AddDataEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_AddData(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Bound to a symbol spelled TeminalInfo, which is distinct from the TerminalInfo export
        /// used at the end of the class. The two stubs call different native functions.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15get_TeminalInfoEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TeminalInfo(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16get_DiscountNameEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_DiscountName(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Unsigned-int accessor read through out uint.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient21get_DiscountAttributeERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_DiscountAttribute(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient13get_ECRDataTMEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_ECRDataTM(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Text accessor taking only the handle and a sized buffer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient18get_LibraryVersionEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_LibraryVersion(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16get_ScenarioDataEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_ScenarioData(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Unsigned-int accessor with the same out uint shape as the totals readers.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16get_FlagAcquirerERj", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_FlagAcquirer(System.IntPtr o, out uint val);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15get_CryptedDataEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_CryptedData(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient17get_ExtraCardDataEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_ExtraCardData(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Text accessor. The amount of data it can return is limited by the capacity the caller
        /// gives the StringBuilder.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient12get_DataFileEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_DataFile(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient11get_PanHashEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_PanHash(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// One-byte accessor read through out byte.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient15get_SlipPrintedERh", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_SlipPrinted(System.IntPtr o, out byte val);

        /// <summary>
        /// Separate native symbol from get_TeminalInfo, though it uses the same buffer-and-size
        /// shape.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DllFileName, EntryPoint = "_ZN14CBPOSECRClient16get_TerminalInfoEPci", CallingConvention = System.Runtime.InteropServices.CallingConvention.ThisCall)]
        protected extern static int get_TerminalInfo(System.IntPtr o, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder val, int maxSize);

        /// <summary>
        /// Calling create here is the first call into the library, so a missing library file
        /// surfaces as an exception from this constructor. Each mangled entry point is resolved
        /// separately at its own first call, so a missing symbol shows up only when that particular
        /// stub is first used. The returned pointer is stored without checking it.
        /// </summary>
        public IngenicoCppWrapper() { this._o = create(); }

        /// <summary>
        /// Releases the native client. This is the only place destroy is called, so the native
        /// object is freed only if callers dispose the wrapper.
        /// </summary>
        public void Dispose()
        {
            // Guards against calling destroy with a zero pointer, which would otherwise happen on
            // a second Dispose.
            if (this._o != System.IntPtr.Zero)
            {
                destroy(this._o);
                // Zeroing the handle turns any later Dispose into a no-op. Stubs called with _o
                // after this point receive a zero this pointer.
                this._o = System.IntPtr.Zero;
            }
        }
    }
}
