// Stand-in helper for the XNA stand-ins in this folder: an IAsyncResult that is already complete,
// for the Begin/End pairs of Storage and GamerServices, which finish at once on this machine.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    internal class CompletedAsyncResult : IAsyncResult
    {
        public readonly object Result;

        public CompletedAsyncResult(object result, AsyncCallback callback, object state)
        {
            Result = result;
            AsyncState = state;
            if (callback != null)
                callback(this);
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
