// Stand-in helper for the Begin/End calls of XNA 4.0's Microsoft.Xna.Framework.Net and .Storage,
// compiled into both: every operation has already finished, the callback runs at once and End
// reads the stored result.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    sealed class CompletedAsyncResult : IAsyncResult
    {
        ManualResetEvent waitHandle;

        CompletedAsyncResult(object result, object state)
        {
            Result = result;
            AsyncState = state;
        }

        internal object Result { get; }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle => waitHandle ??= new ManualResetEvent(true);

        public bool CompletedSynchronously => true;

        public bool IsCompleted => true;

        internal static IAsyncResult Complete(object result, AsyncCallback callback, object state)
        {
            CompletedAsyncResult asyncResult = new CompletedAsyncResult(result, state);
            callback?.Invoke(asyncResult);
            return asyncResult;
        }
    }
}
