// Does what a native host does with the library: open the port named by the arguments, take an
// inventory, read each tag, set the EAS flag of the first one, read the journal, close the port.
using System;
using Lanrovo.RPan.Native;

string port = args.Length > 0 ? args[0] : "0";
int number = args.Length > 1 ? int.Parse(args[1]) : 0;
Console.WriteLine($"IDOpenPort({port}, {number}): {RPan.IDOpenPort(port, number)}");

string inventory = "";
Console.WriteLine($"IDInventoryGet: {RPan.IDInventoryGet(ref inventory)} [{inventory}]");
string[] uids = inventory.Split(',', StringSplitOptions.RemoveEmptyEntries);
foreach (string uid in uids)
{
    string typeUsage = "", primaryId = "", blocks = "";
    byte eas = 0;
    Console.WriteLine($"{uid} IDDMRead: {RPan.IDDMRead(uid, ref typeUsage, ref primaryId)} type of usage {typeUsage}, id {primaryId}");
    Console.WriteLine($"{uid} IDDataBlockRead(0, 9): {RPan.IDDataBlockRead(uid, 0, 9, ref blocks)} {blocks}");
    Console.WriteLine($"{uid} IDGetEas: {RPan.IDGetEas(uid, ref eas)} {eas}");
}
if (uids.Length > 0)
{
    byte eas = 0;
    Console.WriteLine($"{uids[0]} IDSetEas(1): {RPan.IDSetEas(uids[0], 1)}");
    Console.WriteLine($"{uids[0]} IDGetEas: {RPan.IDGetEas(uids[0], ref eas)} {eas}");
}
string journal = "";
Console.WriteLine($"IDJournalInventoryGet: {RPan.IDJournalInventoryGet(ref journal)} [{journal}]");
Console.WriteLine($"IDClosePort: {RPan.IDClosePort()}");
