/*
 * Runs one purchase from the command line: the Linux wrapper is used only when the first argument
 * is exactly "linux", otherwise the Windows one. The program opens TCP, buys AMOUNT, confirms,
 * prints the result fields and receipt, then closes.
 */
using System;
using Mint.Hardware.PosTerminal.Ingenico.Implementations;
using Mint.Hardware.PosTerminal.Ingenico.Interfaces;

// Usage: dotnet run --project examples/Purchase -- linux|windows HOST PORT AMOUNT
using IIngenicoWrapper terminal = args[0] == "linux" ? new IngenicoLinux() : new IngenicoWindows();
terminal.CommOpenTCP(args[1], args[2]);
// int.Parse throws on an AMOUNT that is not a number, before the purchase is sent.
terminal.Purchase(int.Parse(args[3]), 0, 0);
terminal.Confirm();
Console.WriteLine($"LastResult: {terminal.LastResult}");
Console.WriteLine($"ResponseCode: {terminal.ResponseCode}");
Console.WriteLine($"RRN: {terminal.RRN}");
Console.WriteLine($"AuthCode: {terminal.AuthCode}");
Console.WriteLine($"InvoiceNum: {terminal.InvoiceNum}");
Console.WriteLine($"PAN: {terminal.PAN}");
Console.WriteLine($"Receipt:\n{terminal.Receipt}");
terminal.CommClose();
