/*
 * Declares the contract for driving a card payment terminal. It has methods to open and close a
 * link by serial port, by TCP or by baud rate alone, and methods to run transactions, reports and
 * display control. Read-only properties carry the outcome. Every operation returns void, so a
 * caller reads LastResult, the error and status pairs and the transaction fields after each call.
 * Implementations are disposable.
 */
using System;

namespace Mint.Hardware.PosTerminal.Ingenico.Interfaces
{
    /// <summary>
    /// Being IDisposable, an instance should be disposed, so that an implementation can release the
    /// link it holds.
    /// </summary>
    public interface IIngenicoWrapper : IDisposable
    {
        /// <summary>
        /// Result and error codes are raw bytes, and each code and its description are separate
        /// properties that should be read together.
        /// </summary>
        byte LastResult { get; }

        byte LastErrorCode { get; }

        string LastErrorDescription { get; }

        byte LastStatMsgCode { get; }

        string LastStatMsgDescription { get; }

        #region Transaction Properties

        /// <summary>
        /// Amounts and counts here are plain ints with no currency or scale attached, and currency
        /// appears only as strings further down.
        /// </summary>
        int ResponseCode { get; }

        string PAN { get; }

        string DateTime { get; }

        string TerminalID { get; }

        string MerchantID { get; }

        string AuthCode { get; }

        string ExpDate { get; }

        string CardHolder { get; }

        string IssuerName { get; }

        int InvoiceNum { get; }

        string RRN { get; }

        int TotalsDebitAmt { get; }

        int TotalsDebitNum { get; }

        int TotalsCreditAmt { get; }

        int TotalsCreditNum { get; }

        int TotalsCancelledAmt { get; }

        int TotalsCancelledNum { get; }

        byte SignVerif { get; }

        int TxnNum { get; }

        int Amount { get; }

        int AddAmount { get; }


        #endregion

        #region Secondary Methods

        /// <summary>
        /// This is a method placed among properties, and it returns nothing, so any receipt text
        /// has to come through a property such as Receipt.
        /// </summary>
        void ReqCurrReceipt();

        string Receipt { get; }

        string emvAID { get; }

        byte EntryMode { get; }

        byte TxnType { get; }

        byte TermStatus { get; }

        byte Key { get; }

        string Track3 { get; }

        byte TrnStatus { get; }

        string Currency { get; }

        int TrnBatchNum { get; }

        string RNK { get; }

        string CurrencyCode { get; }

        string AddData { get; }

        string TerminalInfo { get; }

        string DiscountName { get; }

        int DiscountAttribute { get; }

        string ECRDataTM { get; }

        string LibraryVersion { get; }

        string ScenarioData { get; }

        int CompletionInvoiceNum { get; }

        int FlagAcquirer { get; }

        string CryptedData { get; }

        string ExtraCardData { get; }

        /// <summary>
        /// This is the only property typed as object, so callers must cast it.
        /// </summary>
        object DataFile { get; }

        string PanHash { get; }

        byte SlipPrinted { get; }

        #endregion

        #region Communication Methods

        void CommOpen(string port, int baudRate);

        void CommOpenTCP(string ip, string port);

        /// <summary>
        /// Unlike CommOpen, this takes no port, only a baud rate.
        /// </summary>
        void CommOpenAuto(int baudRate);

        void CommClose();

        #endregion

        #region Transaction Methods

        void Purchase(int amount, int addAmount, byte merchIdx);

        /// <summary>
        /// Refund adds a string RRN to Purchase's parameters, while Void below takes an invoice
        /// number instead.
        /// </summary>
        void Refund(int amount, int addAmount, byte merchIdx, string bsRRN);

        void Void(int invoiceNum, byte merchIdx);

        void Settlement(byte merchIdx);

        void PrintBatchTotals(byte merchIdx);

        void Confirm();

        void Cancel();

        void GetTxnNum();

        void GetTxnDataByOrder(int orderNum);

        void GetTxnDataByInv(int invoiceNum, byte merchIdx);

        void GetBatchTotals(byte merchIdx);

        void CheckConnection(byte merchIdx);

        void PrintLastSettleCopy(byte merchIdx);

        void PrintBatchJournal(byte merchIdx);

        void ReqReceiptByInv(int invoiceNum, byte merchIdx);

        #endregion

        #region Display Methods

        void SetErrorLang(byte errLanguage);

        void SetControlMode(bool isCtrlMode);

        void ReadKey(byte timeOut);

        void DisplayText(byte beep);

        /// <summary>
        /// invert is a byte, not a bool like the flag in SetControlMode.
        /// </summary>
        void SetLine(byte row, byte col, string text, byte invert);

        void ExchangeStatuses(byte status);

        #endregion

        #region Bank Card Methods

        /// <summary>
        /// Here merchIdx comes first, while Purchase and Refund take it last, so check the argument
        /// order when changing calls.
        /// </summary>
        void Completion(byte merchIdx, int amount, string bsRRN, int invoiceNum);

        void ReadCard();

        void Balance(byte merchIdx, string currCode, byte accNumber);

        void Deposit(byte merchIdx, int amount, string currCode, byte accNumber);

        void PurchaseService(byte merchIdx, int amount, string serviceParams);

        void IdentifyCard(byte merchIdx, string currCode, byte accNumber);

        void POSGetInfo();

        void POSExTransaction();

        void SelectApp(string appName, int appIdx);

        void CloseApp();

        void StartScenario(int scenarioId, string scenarioData);

        void SetExtraPrintData(string extraPrintData);

        void UseLogging(byte loggingLevel, string filePath);

        void SendFile(string fullPath, byte dataType, byte command);

        void SetScreen(int screenNumber);

        void CorrectTransaction(int amount, int addAmount);

        void SetExtraXmlData(string extraXmlData);

        void CashAdvance(byte merchIdx, int amount, string currCode, byte accNumber);

        void ReadBankCard();

        void ReqDataFile();

        void Ping();

        void CheckTerminal();

        /// <summary>
        /// The MAC key is passed as a string.
        /// </summary>
        void UseMac(byte macType, string key);

        #endregion
    }
}
