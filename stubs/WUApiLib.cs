// Stand-in for the Windows Update Agent interop (WUApiLib, from wuapi.dll), which no registry
// serves: the four interfaces with just the members GetAllUpdates calls, and no implementation.
// Off Windows, Type.GetTypeFromProgID("Microsoft.Update.Session") finds no class to create.
using System;
using System.Collections;

namespace WUApiLib
{
    public interface UpdateSession
    {
        IUpdateSearcher CreateUpdateSearcher();
    }

    public interface IUpdateSearcher
    {
        int GetTotalHistoryCount();
        IUpdateHistoryEntryCollection QueryHistory(int startIndex, int Count);
    }

    public interface IUpdateHistoryEntryCollection : IEnumerable
    {
    }

    public interface IUpdateHistoryEntry
    {
        int HResult { get; }
        DateTime Date { get; }
    }
}
