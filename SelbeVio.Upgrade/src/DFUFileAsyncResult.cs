/*
 * Wraps a DFUFileError code and reports success only when that code equals NoError; any other
 * value counts as failure.
 */
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace SelbeVio.Upgrade
{
    public class DFUFileAsyncResult
    {
        public DFUFileAsyncResult(DFUFileError error)
        {
            Error = error;
        }

        public bool Successful => Error == DFUFileError.NoError;
        public bool Failed => Error != DFUFileError.NoError;

        public DFUFileError Error { get; private set; }
    }
}
